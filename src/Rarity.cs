//レアリティ
public enum Rarity
{
    COMMON,
    EPIC,
}
