/// <summary>
/// Item kinds allowed inside a group: every ConfigAssetItemType value except Group.
/// </summary>
public enum ConfigAssetItemTypeInGroup
{
    String,
    Decimal,
    Integer,
    Check,
    Radio
}
