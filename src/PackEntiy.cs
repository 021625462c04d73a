/*
 * Pack definitions are created as assets from the Create menu, and each entry pairs a card with an
 * int number.
 */
using UnityEngine;

[System.Serializable]
public class PackContents
{
    public CardEntiy card;
    public int number;
}

[CreateAssetMenu(fileName="PackEntry",menuName="Create Pack Entry")]
public class PackEntiy : ScriptableObject
{
    public string name;
    public Sprite icon;
    public int price;

    //中身
    public PackContents[] packContents;
}
