/*
 * ScriptableObject asset holding a card's fixed definition. CardModel copies these values at
 * runtime and clones the parameter block, so battle changes to health, attack or keywords stay off
 * the asset; the chainAbilities list is shared, not copied.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CardEntry", menuName = "Create Card Entry")]
public class CardEntiy : ScriptableObject
{
    public Rarity rarity;       //レアリティ
    public string name;         //カード名
    public string tags;         //タグ
    public string text;         //テキスト
    public Sprite icon;         //立ち絵
    public int health;          //体力
    public int attack;          //攻撃力
    public int cost;            //カードを使うために必要なコスト
    public Sacrifice sacrifice; //カードを使うために必要な行動可能権利
    public Parameter parameter; //そのクリーチャーの特性
    public CardType cardType;   //カードの種類（アバター、クリーチャー、オーラetc...)
    public UseAbility useAbility;   //フィールドで使用可能になった際の効果
    public Ability ability;     //この条件で、使うことのできる能力
    public List<ChainAbility> chainAbilities; //他のカード効果で割り込める効果

}
