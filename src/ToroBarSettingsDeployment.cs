/// <summary>
/// Whether the toolbar's settings panel is open. The capitalized names are the same values under
/// the spelling some callers use.
/// </summary>
public enum ToroBarSettingsDeployment {
	undeployed,
	deployed,
	UNDEPLOYED = undeployed,
	DEPLOYED = deployed
}
