/*
 * Lists one saved deck. Clicking makes it the deck in use and rebuilds the label list, and Update
 * turns the selection mark on each frame by comparing names.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DeckButton : MonoBehaviour,IPointerClickHandler
{
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private GameObject select;
    [SerializeField]
    private GameObject error;

    string deckName;

    public void OnPointerClick(PointerEventData eventData)
    {
        GameManager.instance.useDeckName = deckName;
        DeckListManager.instance.ShowLabelList();
    }

    public void Init(string newName){
        deckName = newName;
        nameText.text = deckName;

        int sum = GameManager.instance.deckPreset[deckName].Count;

        // The error mark shows when the deck has fewer than 40 or more than 60 cards. Exactly 40
        // or 60 is allowed.
        error.SetActive(sum>60 || sum < 40);

    }

    void Update()
    {
        select.SetActive(deckName == GameManager.instance.useDeckName);
    }
}
