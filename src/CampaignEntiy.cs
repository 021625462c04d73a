/*
 * ScriptableObject asset for one campaign map entry, holding its name, icon, a deck of card
 * assets, a money amount and a pack.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PackEntry", menuName = "Create Campaign Entry")]
public class CampaignEntiy : ScriptableObject
{
    public string name;                     //キャンペーン内の名前
    public Sprite icon;                     //アイコン
    public List<CardEntiy> deck;            //何らかのイベント時するデッキ
    public int money;                       //入手項目
    public PackEntiy pack;
}
