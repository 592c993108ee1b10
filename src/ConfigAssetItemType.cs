/// <summary>
/// Item kinds for config assets: the values of ConfigAssetItemTypeInGroup plus Group.
/// </summary>
public enum ConfigAssetItemType
{
    String,
    Decimal,
    Integer,
    Check,
    Radio,
    Group
}
