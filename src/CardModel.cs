/*
 * Runtime state of one card, built from a CardEntiy. Plain values are copied, the parameter block
 * is cloned, and the ability fields and the chain list keep the asset's references.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardModel
{
    public Rarity rarity;   //レアリティ
    public string name;         //カード名
    public string tags;         //タグ
    public int health;          //体力
    public int attack;          //攻撃力
    public int cost;            //カードを使うために必要なコスト
    public Sacrifice sacrifice; //カードを使うために必要な行動可能権利
    /// <summary>
    /// The constructor never sets this, so every new model starts with 0 acts.
    /// </summary>
    public int act;             //行動可能回数
    public string text;         //テキスト
    public Parameter parameter; //そのクリーチャーの特性
    public CardType cardType;   //カードの種類（アバター、クリーチャー、オーラetc...)
    public UseAbility useAbility;   //フィールドで使用可能になった際の効果
    public Ability ability;     //この条件で、使うことのできる能力
    public List<ChainAbility> chainAbilities; //他のカード効果で割り込める効果

    public Sprite icon;         //立ち絵，画像

    public CardModel(CardEntiy cardEntiy)
    {
        this.rarity = cardEntiy.rarity;
        this.name = cardEntiy.name;
        this.tags = cardEntiy.tags;
        this.health = cardEntiy.health;
        this.attack = cardEntiy.attack;
        this.cost = cardEntiy.cost;
        this.sacrifice = cardEntiy.sacrifice;
        this.text = cardEntiy.text;

        this.parameter = cardEntiy.parameter.Copy();
        this.cardType = cardEntiy.cardType;
        this.useAbility = cardEntiy.useAbility;
        this.ability = cardEntiy.ability;
        // This list is shared with the asset, so changing it changes it for every model of that
        // card.
        this.chainAbilities = cardEntiy.chainAbilities;

        this.icon = cardEntiy.icon;
    }

    /// <summary>
    /// Shallow clone: the copy shares parameter and the ability references with this model, while
    /// health, attack, act and the other plain values are separate.
    /// </summary>
    public CardModel Copy()
    {
        return (CardModel)this.MemberwiseClone();
    }
}
