/// <summary>
/// Build variants a config asset can describe: release, beta or debug.
/// </summary>
public enum ConfigAssetVersion
{
    release,
    beta,
    debug
}
