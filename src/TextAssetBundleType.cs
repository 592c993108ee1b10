/// <summary>
/// Text asset bundle kinds; its only member, language, is 0.
/// </summary>
public enum TextAssetBundleType
{
    language
}
