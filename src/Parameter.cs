/*
 * Serializable set of combat keywords for a card. Copy is a shallow MemberwiseClone, which still
 * gives a fully separate copy because every field is an int or a bool.
 */
using UnityEngine;

[System.Serializable]
public class Parameter
{
    public int armor;           //装甲値
    public bool lifeSteal;      //戦闘ダメージ分回復
    public bool deathtouch;     //戦闘ダメージ１以上で即死
    public bool trample;       //貫通戦闘を与えられる
    public bool haste;          //生贄召喚時、戦闘可能
    public bool guardian;       //相手は、戦闘時にこの以外を選択できない
    public bool hexproof;      //相手の影響を受けない
    public bool bind;           //効果での行動を受け付けない

    public Parameter Copy()
    {
        return (Parameter)this.MemberwiseClone();
    }
}
