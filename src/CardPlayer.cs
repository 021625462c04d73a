//カードの所持プレイヤー
public enum CardPlayer
{
    /// <summary>
    /// _1P is 0, so an unset CardPlayer field reads as _1P.
    /// </summary>
    _1P,
    _2P,
}
