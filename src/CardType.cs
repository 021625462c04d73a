//カードの種類 (召喚カードは Samon / Monster / Common とも呼ばれる)
public enum CardType
{
    Summon,
    Samon = Summon,
    Monster = Summon,
    Common = Summon,
    Magic,
    Artifact,
    Token,
}
