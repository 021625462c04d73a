/*
 * Per-player battle state: deck and trash card lists, life starting at 20, and mana counters.
 */
using System.Collections.Generic;

public class PlayerData
{
    public List<string> deck = new List<string>();
    public List<string> trash = new List<string>();
    public int health = 20; //ライフ
    public int maxCost; //最大マナ
    public int cost; //今使えるマナ
    public bool deckOut; //デッキ切れかどうか
}
