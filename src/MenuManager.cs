/*
 * Menu buttons that set GameManager's AI flag and switch scenes. The AI match shuffles the
 * player's deck and gives the computer a card-by-card copy of it.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    public static MenuManager instance;

    void Awake()
    {
        // A later copy destroys itself so instance keeps the first manager.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void LobbyButton()
    {
        GameManager.instance.isUseAI = false;
        TransitionManager.instance.TransitionScene("LobbyScene");
    }

    public void AIButton()
    {
        GameManager.instance.isUseAI = true;
        GameManager.instance.DeckShuffle();
        GameManager.instance.deck_2P = new List<string>();
        // A new list is filled so that later changes to deck_1P do not alter deck_2P.
        foreach (var card in GameManager.instance.deck_1P)
        {
            GameManager.instance.deck_2P.Add(card);
        }
        TransitionManager.instance.TransitionScene("BattleScene");
    }

    public void DeckButton()
    {
        TransitionManager.instance.TransitionScene("DeckScene");
    }

    public void PackButton()
    {
        TransitionManager.instance.TransitionScene("PackScene");
    }
    public void CampaignButton()
    {
        TransitionManager.instance.TransitionScene("CampaignScene");
    }
}
