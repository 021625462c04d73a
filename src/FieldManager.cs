/*
 * Mirrors battle state onto the field every frame. It reads the deck and trash counts for both
 * players from BattleManager, shows those numbers, and hides a pile's card image when that pile is
 * empty. A trash pile's top card is redrawn only when its last entry changes. The hand panel
 * slides up and widens when the pointer nears the bottom of the screen, and returns after a click
 * higher up. Awake looks up children named Number and Card under each pile, so those names must
 * exist.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class FieldManager : MonoBehaviour
{
    public static FieldManager instance;

    [SerializeField]
    Transform deck1P_object;
    Text deck1p_text;
    GameObject deck1p_card;

    [SerializeField]
    Transform deck2P_object;
    Text deck2p_text;
    GameObject deck2p_card;

    [SerializeField]
    Transform trash1P_object;
    Text trash1p_text;
    GameObject trash1p_card;

    [SerializeField]
    Transform trash2P_object;
    Text trash2p_text;
    GameObject trash2p_card;

    [SerializeField]
    RectTransform handRect;
    /// <summary>
    /// Whether the hand panel is heading for its enlarged layout; Update both sets it and reads it.
    /// </summary>
    public bool handZoom { get; set; }

    Transform canvasTransform;

    BattleManager battleManager;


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

        canvasTransform = GameObject.Find("Canvas").transform;

        deck1p_text = deck1P_object.Find("Number").GetComponent<Text>();
        deck2p_text = deck2P_object.Find("Number").GetComponent<Text>();

        trash1p_text = trash1P_object.Find("Number").GetComponent<Text>();
        trash2p_text = trash2P_object.Find("Number").GetComponent<Text>();

        deck1p_card = deck1P_object.Find("Card").gameObject;
        deck2p_card = deck2P_object.Find("Card").gameObject;
        trash1p_card = trash1P_object.Find("Card").gameObject;
        trash2p_card = trash2P_object.Find("Card").gameObject;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Taken in Start so BattleManager's Awake has already set its instance.
        battleManager = BattleManager.instance;
    }

    // Update is called once per frame
    string trash1p_top = "";
    string trash2p_top = "";
    void Update()
    {
        deck1p_text.text = battleManager.playerData_1P.deck.Count.ToString();
        deck2p_text.text = battleManager.playerData_2P.deck.Count.ToString();
        trash1p_text.text = battleManager.playerData_1P.trash.Count.ToString();
        trash2p_text.text = battleManager.playerData_2P.trash.Count.ToString();

        deck1p_card.SetActive(battleManager.playerData_1P.deck.Count > 0);
        deck2p_card.SetActive(battleManager.playerData_2P.deck.Count > 0);
        trash1p_card.SetActive(battleManager.playerData_1P.trash.Count > 0);
        trash2p_card.SetActive(battleManager.playerData_2P.trash.Count > 0);


        // The view is rebuilt only when the last trash entry differs from the cached key, not on
        // every frame.
        if (battleManager.playerData_1P.trash.Count > 0 && trash1p_top != battleManager.playerData_1P.trash.LastOrDefault())
        {
            trash1p_top = battleManager.playerData_1P.trash.LastOrDefault();
            trash1p_card.transform.GetComponent<CardView>()
                .Show(new CardModel(DatabaseManager.instance.GetCardDatabase()[trash1p_top]));
        }

        if (battleManager.playerData_2P.trash.Count > 0 && trash2p_top != battleManager.playerData_2P.trash.LastOrDefault())
        {
            trash2p_top = battleManager.playerData_2P.trash.LastOrDefault();
            trash2p_card.transform.GetComponent<CardView>()
                .Show(new CardModel(DatabaseManager.instance.GetCardDatabase()[trash2p_top]));
        }

        // Viewport y runs from 0 at the bottom to 1 at the top. Below 0.15 the hand zooms, and
        // above 0.3 a left or right click shrinks it. Between the two the state is kept, so small
        // moves near the edge do not flicker.
        Vector3 mousePos = Input.mousePosition;
        Vector3 mouseViewPos = Camera.main.ScreenToViewportPoint(mousePos);
        if (mouseViewPos.y < 0.15)
        {
            handZoom = true;
        }
        else if (mouseViewPos.y > 0.3)
        {
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                handZoom = false;
            }
        }

        Vector3 pos = handRect.anchoredPosition;
        Vector2 rect = handRect.rect.size;
        if (handZoom)
        {
            // Each frame moves a fraction deltaTime × 15 of the remaining distance, easing toward
            // y -402 and width 1980.
            pos.y = Mathf.Lerp(pos.y, -402, Time.deltaTime * 15);
            rect.x = Mathf.Lerp(rect.x, 1980, Time.deltaTime * 15);//右下アンカーのため
        }
        else
        {
            // The return is slower vertically (factor 10), easing toward y -600 and half width
            // 990.
            pos.y = Mathf.Lerp(pos.y, -600, Time.deltaTime * 10);
            rect.x = Mathf.Lerp(rect.x, 990, Time.deltaTime * 15);
        }
        handRect.anchoredPosition = pos;
        handRect.sizeDelta = rect;
    }
}
