/*
 * Holds the card, pack and campaign catalogue in a single instance that survives scene loads.
 * Cards and packs are set in the inspector as lists, and Awake turns them into dictionaries keyed
 * by asset name. Other managers read those dictionaries through the getters.
 */
using System.Collections.Generic;
using UnityEngine;

public class DatabaseManager : MonoBehaviour
{
    public static DatabaseManager instance;

    // データベース
    Dictionary<string,CardEntiy> cardDatabase = new Dictionary<string, CardEntiy>();
    Dictionary<string,PackEntiy> packDatabase = new Dictionary<string, PackEntiy>();

    [SerializeField]
    List<CardEntiy> cards;

    [SerializeField]
    List<PackEntiy> packs;

    [SerializeField]
    List<CampaignEntiy> campaigns;

    /// <summary>
    /// Every card and pack name must be unique, because Dictionary.Add throws on a duplicate key.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }

        foreach (CardEntiy card in cards)
        {
            cardDatabase.Add(card.name, card);
        }

        foreach (PackEntiy pack in packs)
        {
            packDatabase.Add(pack.name, pack);
        }
    }

    /// <summary>
    /// Returns the live dictionary, not a copy, so a caller's changes also change the catalogue.
    /// </summary>
    public Dictionary<string,CardEntiy> GetCardDatabase()
    {
        return cardDatabase;
    }
    public Dictionary<string,PackEntiy> GetPackDatabase()
    {
        return packDatabase;
    }
    /// <summary>
    /// Campaigns stay a list, so the order set in the inspector is kept.
    /// </summary>
    public List<CampaignEntiy> GetCampaignDatabase()
    {
        return campaigns;
    }
}
