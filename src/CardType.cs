//カードの種類
public enum CardType
{
    /// <summary>
    /// Summon is 0, so an unset CardType field reads as Summon.
    /// </summary>
    Summon,
    Magic,
    Artifact,
    Token,
}
