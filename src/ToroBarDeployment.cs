/// <summary>
/// Whether the toolbar is out. The capitalized DEPLOYED is the same value under the spelling some
/// callers use.
/// </summary>
public enum ToroBarDeployment {
	undeployed,
	deployed,
	DEPLOYED = deployed
}
