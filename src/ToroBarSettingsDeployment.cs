/// <summary>
/// Whether the toolbar's settings panel is open. The capitalized DEPLOYED is the same value under
/// the spelling some callers use.
/// </summary>
public enum ToroBarSettingsDeployment {
	undeployed,
	deployed,
	DEPLOYED = deployed
}
