/*
 * Drives the deck-editing panel. DeckEditStart seeds the per-card counts in useNumber from
 * GameManager's deck_1P, then builds the filtered, paged collection grid and the list of cards in
 * use. ShowCardList rebuilds the collection from SortManager's toggles and text fields, and
 * UpdatePage cuts it into pages of constraintCount cards. SelectCard sets the current card that
 * AddCard and SubCard raise or lower; each change refreshes the card buttons, the statistics
 * meters and the order of the used cards. SaveDeck writes the counts back into deck_1P before
 * BackEdit hands control to DeckListManager, so edits persist only when SaveDeck runs.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using TMPro;

public class DeckEditManager : MonoBehaviour
{
    /// <summary>
    /// Shared handle to the single manager, assigned in Awake and used by DeckListManager to start
    /// editing.
    /// </summary>
    public static DeckEditManager instance;

    [SerializeField]
    CanvasGroup deckEditPanel;

    [SerializeField]
    Transform pagePanel;
    [SerializeField]
    Sprite pageSprite;
    [SerializeField]
    GameObject pageImage;

    [SerializeField]
    Text nameText;
    [SerializeField]
    Text healthText;
    [SerializeField]
    Text attackText;

    [SerializeField]
    Text costText;
    [SerializeField]
    TextMeshProUGUI textText;

    [SerializeField]
    Text tagsText;

    [SerializeField]
    Image iconImage;
    [SerializeField]
    Text useNumberText;

    [SerializeField]
    Image[] deckCostMeter;
    [SerializeField]
    Image deckTotalMeter;
    [SerializeField]
    Image deckOverMeter;
    [SerializeField]
    Text deckTotalNumber;
    [SerializeField]
    Image deckSamonMeter;
    [SerializeField]
    Image deckMagicMeter;
    [SerializeField]
    Image deckArtifactMeter;

    public CardButton cardButton;
    public Transform cardList;
    public Transform useCard;

    /// <summary>
    /// Zero-based index of the page shown; it is reset to 0 whenever the filter is rebuilt.
    /// </summary>
    int page;
    /// <summary>
    /// Card keys that pass the current filter, in database order; each page is a slice of this
    /// list.
    /// </summary>
    List<string> matchCards = new List<string>();
    /// <summary>
    /// With 21, page 1 shows entries 21 to 41 of matchCards.
    /// </summary>
    int constraintCount = 21;//ページ当たりのカードの上限

    //デッキリストの管理用
    public Dictionary<string, int> useNumber { get; set; } = new Dictionary<string, int>();
    /// <summary>
    /// Stays null until SelectCard runs, and AddCard and SubCard do nothing while it is null.
    /// </summary>
    string selectName;

    SortManager sortManager;

    void Awake()
    {
        // A second copy destroys its own object, so instance keeps pointing at the first.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        // Read in Start rather than Awake because SortManager sets its own instance in its Awake,
        // and every Awake runs before any Start.
        sortManager = SortManager.instance;
        // The panel stays invisible and ignores clicks until DeckEditStart opens it.
        deckEditPanel.alpha = 0;
        deckEditPanel.blocksRaycasts = false;
    }

    public void DeckEditStart()
    {
        deckEditPanel.alpha = 1;
        deckEditPanel.blocksRaycasts = true;

        // Every database key gets 0 first, so later lookups by any card key succeed. Each
        // occurrence in deck_1P then adds one: three copies give 3. deck_1P must therefore hold
        // only database keys.
        useNumber = new Dictionary<string, int>();
        foreach (var card in DatabaseManager.instance.GetCardDatabase())
        {
            useNumber.Add(card.Key, 0);
        }
        foreach (var name in GameManager.instance.deck_1P)
        {
            useNumber[name] += 1;
        }

        ShowCardList();
        ShowUseCard();
        DeckOverview();
    }

    public void ShowCardList()
    {
        // A new filter always starts again on the first page.
        page = 0;

        matchCards = new List<string>();
        foreach (var card_1p in DatabaseManager.instance.GetCardDatabase())
        {

            // Cards with no owned count are recorded as 0 so the lookup below cannot fail, and
            // then they are skipped as unowned.
            if (!GameManager.instance.cardNumber.ContainsKey(card_1p.Key))
            {
                GameManager.instance.cardNumber.Add(card_1p.Key, 0);
            }
            if (GameManager.instance.cardNumber[card_1p.Key] < 1)
            {
                continue;
            }

            var card = DatabaseManager.instance.GetCardDatabase()[card_1p.Key];
            // Each check drops the card when the toggle for one of its traits is off.
            if (!sortManager.typeSamon.isOn && card.cardType == CardType.Summon) continue;
            if (!sortManager.typeMagic.isOn && card.cardType == CardType.Magic) continue;
            if (!sortManager.typeArtifact.isOn && card.cardType == CardType.Artifact) continue;
            // The cost toggle is indexed by the card's cost, so every cost must fall inside the
            // toggle array.
            if (!sortManager.cost[card.cost].isOn) continue;
            // An empty field disables the filter; otherwise the text must appear as a substring of
            // the name or tags.
            if (!(sortManager.nameText.text == "" || card.name.Contains(sortManager.nameText.text))) continue;
            if (!(sortManager.tagText.text == "" || card.tags.Contains(sortManager.tagText.text))) continue;

            // A card that has an ability is dropped when that ability's toggle is off. A card with
            // none of the eight abilities passes all of these checks.
            if (!sortManager.parameter[0].isOn && card.parameter.armor > 0) continue;
            if (!sortManager.parameter[1].isOn && card.parameter.lifeSteal) continue;
            if (!sortManager.parameter[2].isOn && card.parameter.deathtouch) continue;
            if (!sortManager.parameter[3].isOn && card.parameter.trample) continue;
            if (!sortManager.parameter[4].isOn && card.parameter.haste) continue;
            if (!sortManager.parameter[5].isOn && card.parameter.guardian) continue;
            if (!sortManager.parameter[6].isOn && card.parameter.hexproof) continue;
            if (!sortManager.parameter[7].isOn && card.parameter.bind) continue;
            matchCards.Add(card_1p.Key);
        }
        UpdatePage();
    }

    void UpdatePage()
    {
        foreach (Transform n in pagePanel)
        {
            Destroy(n.gameObject);
        }
        // Ceiling division: 45 matches / 21 = 2.14, giving 3 page markers. With 0 matches no
        // marker is made.
        int pageMax = (int)System.Math.Ceiling((float)matchCards.Count / constraintCount);
        for (int n = 0; n < pageMax; n++)
        {
            var i = Instantiate(pageImage, pagePanel, false).GetComponent<Image>();
            // Only the marker of the current page gets pageSprite; the others keep the prefab's
            // own image.
            if (page == n) i.sprite = pageSprite;
        }

        foreach (Transform n in cardList)
        {
            Destroy(n.gameObject);
        }

        // On page 2 the indices are 42 to 62. With 45 matches the loop builds 42, 43 and 44 and
        // then stops.
        for (int n = 0; n < constraintCount; n++)
        {
            var i = page * constraintCount + n;

            if (i >= matchCards.Count) break;

            var cardName = matchCards[i];
            Instantiate(cardButton, cardList, false).Init(DatabaseManager.instance.GetCardDatabase()[cardName]);
        }
    }

    public void NextPage()
    {
        int nowPage = page;
        // Index of the last page. With no matches this is -1, so Min yields -1 and the next line
        // lifts it back to 0.
        int max = (int)System.Math.Ceiling((float)matchCards.Count / constraintCount) - 1;
        page = System.Math.Min(max, page + 1);
        if (page < 0) page = 0;
        // The grid is rebuilt only when the page actually moved, so pressing at either end does
        // nothing.
        if (nowPage != page) UpdatePage();
    }

    public void BackPage()
    {
        int nowPage = page;
        page = System.Math.Max(0, page - 1);
        if (nowPage != page) UpdatePage();
    }

    private void ShowUseCard()
    {
        // Rebuilds the in-use list with one button per card whose count is at least 1.
        // SortGameObject then reorders the buttons.
        foreach (Transform n in useCard)
        {
            Destroy(n.gameObject);
        }

        foreach (var card in DatabaseManager.instance.GetCardDatabase())
        {
            if (useNumber[card.Key] < 1) continue;

            Instantiate(cardButton, useCard, false).Init(DatabaseManager.instance.GetCardDatabase()[card.Key]);
        }

        GameManager.instance.SortGameObject(useCard);
    }

    public void AddCard()
    {
        if (selectName == null) return;

        var i = useNumber[selectName] + 1;
        // The upper bound is the smaller of 4 and the owned count. With 2 owned and 2 in use, i
        // becomes 3, is clamped back to 2, equals the current count and returns silently.
        i = System.Math.Clamp(i, 0, System.Math.Min(4, GameManager.instance.cardNumber[selectName]));

        if (useNumber[selectName] == i) return;
        useNumber[selectName] = i;

        // A button is made only on the step from 0 to 1; higher counts reuse it.
        if (i == 1)
        {
            Instantiate(cardButton, useCard, false).Init(DatabaseManager.instance.GetCardDatabase()[selectName]);
        }
        useNumberText.text = useNumber[selectName].ToString();
        AudioManager.instance.PlaySE("paper");

        // Both lists are refreshed because the same card can show its count in each.
        UpdateCardNumber(cardList);
        UpdateCardNumber(useCard);
        DeckOverview();

        GameManager.instance.SortGameObject(useCard);
    }

    public void SubCard()
    {
        if (selectName == null) return;

        var i = useNumber[selectName] - 1;
        // Clamping at 0 keeps counts from going negative; at 0 the method returns early.
        i = System.Math.Clamp(i, 0, System.Math.Min(4, GameManager.instance.cardNumber[selectName]));

        if (useNumber[selectName] == i) return;
        useNumber[selectName] = i;

        if (i == 0)
        {
            // The button to remove is found by its child object name, which must equal the card
            // key.
            Destroy(useCard.Find(selectName).gameObject);
        }
        useNumberText.text = useNumber[selectName].ToString();
        AudioManager.instance.PlaySE("paper");

        UpdateCardNumber(cardList);
        UpdateCardNumber(useCard);
        DeckOverview();

        GameManager.instance.SortGameObject(useCard);
    }

    /// <summary>
    /// Every child of target must carry a CardButton component.
    /// </summary>
    void UpdateCardNumber(Transform target)
    {
        foreach (Transform card in target)
        {
            card.GetComponent<CardButton>().UpdateNumber();
        }
    }

    public void SelectCard(string cardName)
    {
        selectName = cardName;

        var card = new CardModel(DatabaseManager.instance.GetCardDatabase()[selectName]);
        if (card == null) return;
        nameText.text = card.name;
        string type = "";
        // Summons show attack and health, spells show neither, and artifacts show only health.
        if (card.cardType == CardType.Summon)
        {
            type = "召喚";
            healthText.text = card.health.ToString();
            attackText.text = card.attack.ToString();
        }
        else if (card.cardType == CardType.Magic)
        {
            type = "呪文";
            healthText.text = "";
            attackText.text = "";
        }
        else if (card.cardType == CardType.Artifact)
        {
            type = "建造物";
            healthText.text = card.health.ToString();
            attackText.text = "";
        }
        costText.text = card.cost.ToString();
        textText.text = card.text;
        tagsText.text = type + "   -   " + card.tags;

        iconImage.sprite = card.icon;

        // Shows the in-use count that AddCard and SubCard later overwrite.
        useNumberText.text = useNumber[selectName].ToString();
    }

    public void SaveDeck()
    {
        // The deck is rebuilt from the counts, so each card's copies end up grouped together
        // rather than keeping their earlier order.
        GameManager.instance.deck_1P = new List<string>();
        foreach (var number in useNumber)
        {
            for (int n = 0; n < number.Value; n++)
            {
                GameManager.instance.deck_1P.Add(number.Key);
            }
        }
        BackEdit();
    }

    public void BackEdit()
    {
        // BackEdit writes nothing itself, so leaving without SaveDeck discards the changes held in
        // useNumber.
        deckEditPanel.alpha = 0;
        deckEditPanel.blocksRaycasts = false;
        DeckListManager.instance.DeckListStart();

        //メモリ解放
        foreach (Transform card in cardList)
        {
            Destroy(card.gameObject);
        }
        foreach (Transform card in useCard)
        {
            Destroy(card.gameObject);
        }
    }

    //現在のデッキのステータスを表示する機能
    public void DeckOverview()
    {
        // One slot for each cost from 0 to 10, so card costs must stay in that range.
        int[] costCount = new int[11];
        int deckCount = 0;
        int samonCount = 0;
        int magicCount = 0;
        int artifactCount = 0;

        foreach (var un in useNumber)
        {
            if (un.Value <= 0) continue;
            var card = DatabaseManager.instance.GetCardDatabase()[un.Key];
            costCount[card.cost] += un.Value;
            deckCount += un.Value;
            if (card.cardType == CardType.Summon)
            {
                samonCount += un.Value;
            }
            else if (card.cardType == CardType.Magic)
            {
                magicCount += un.Value;
            }
            else if (card.cardType == CardType.Artifact)
            {
                artifactCount += un.Value;
            }
        }
        // Bars are scaled to the tallest cost. Counts of 2 and 8 fill 0.25 and 1. The floor of 1
        // avoids dividing by zero for an empty deck.
        int max = Mathf.Max(1, costCount.Max());
        for (int n = 0; n < 11; n++)
        {
            deckCostMeter[n].fillAmount = (float)costCount[n] / max;
        }
        // The total bar fills at 40 cards. The over bar starts at 60 and fills at 100, so 70 cards
        // give 0.25.
        deckTotalMeter.fillAmount = Mathf.Clamp(deckCount / 40.0f, 0, 1);
        deckOverMeter.fillAmount = Mathf.Clamp((deckCount - 60) / 40.0f, 0, 1);
        deckTotalNumber.text = deckCount.ToString();
        // Each type bar is scaled so that 60 cards of that type fill it.
        deckSamonMeter.fillAmount = Mathf.Clamp(samonCount / 60.0f, 0, 1);
        deckMagicMeter.fillAmount = Mathf.Clamp(magicCount / 60.0f, 0, 1);
        deckArtifactMeter.fillAmount = Mathf.Clamp(artifactCount / 60.0f, 0, 1);
    }

}
