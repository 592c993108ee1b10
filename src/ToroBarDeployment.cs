/// <summary>
/// Whether the toolbar is out. The capitalized names are the same values under the spelling some
/// callers use.
/// </summary>
public enum ToroBarDeployment {
	undeployed,
	deployed,
	UNDEPLOYED = undeployed,
	DEPLOYED = deployed
}
