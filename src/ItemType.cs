/// <summary>
/// Slot Items counts the planks a player delivered to the ark; Wood to Max are the items.
/// </summary>
public enum ItemType
{
    Items,
    Wood,
    Silver,
    Gold,
    Diamond,
    Max
}
