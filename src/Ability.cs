/*
 * Serializable description of card effects, split into optional parts: drawing cards, searching
 * cards between deck, hand and trash, picking field cards to buff, damage, add parameters to,
 * bounce or destroy, changing an avatar's life and mana, and summoning a token. Counts and amounts
 * are kept as strings, not numbers, and a part is filled only when the effect uses it.
 */
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class Ability
{
    public DrawDeck drawDeck;
    public SearchCard searchCard;
    public FieldSelect fieldSelect;
    public AvatarBuff avatarBuff;
    public SamonToken samonToken;//召喚

    [System.Serializable]
    public class DrawDeck
    {
        public string number;
    }

    [System.Serializable]
    public class SearchCard
    {
        public string number;
        public bool isSamonType;
        public bool isMagicType;
        public bool isArtifactType;
        public SearchLocation sourceLocation;
        public SearchLocation destinationLocation;
        public string searchTags;

        /// <summary>
        /// The same enum types both sourceLocation and destinationLocation, so either end of a
        /// search can be any of the three zones.
        /// </summary>
        public enum SearchLocation { Deck, Hand, Trash }
    }

    [System.Serializable]
    public class FieldSelect
    {
        public bool isMyField;
        public bool isEnemyField;
        public bool isAll;
        public bool isThis;
        public string number;
        public bool isSamonType;
        public bool isArtifactType;
        public bool isTokenType;
        public string selectTags;
        public string attackBuff;
        public string healthBuff;
        public string damage;//ダメージ
        /// <summary>
        /// Unlike the other FieldSelect values, this holds a whole Parameter object rather than a
        /// string or flag.
        /// </summary>
        public Parameter addParameter;//パラメータを追加
        public bool bounce;
        public bool destroy;
    }

    [System.Serializable]
    public class AvatarBuff
    {
        public string healing;//回復
        public string damage;//ダメージ
        public string addMana;//マナ増減
    }

    [System.Serializable]
    public class SamonToken
    {
        public string number;
        public CardEntiy tokenCard;
    }
}
