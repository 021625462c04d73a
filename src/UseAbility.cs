/*
 * Serializable activated-ability settings: whether usable, cost, action count, and sacrifice.
 */
using Newtonsoft.Json;

[System.Serializable]
public class UseAbility
{
    public bool isCanUse; //使えるかどうか
    public int cost; //コスト
    public int act; //何回行動権を消費するか
    public Sacrifice sacrifice;
}
