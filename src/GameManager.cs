/*
 * Holds the player's state across scenes: deck presets, card and pack counts, money, campaign
 * progress and flags for AI and debug use. Start builds zeroed counts for every catalogue card and
 * pack, one empty deck and an empty friend list, and AddCard and AddPack increase them later.
 * Update handles global keys, and the scene and
 * cheat keys work only when isDebug is set. The class also opens and closes a single card-detail
 * panel, saves on quit outside the title scene, and sorts a transform's children by name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;

    [SerializeField]
    CardInformation cardInformation;

    CardInformation cardInformationObj;

    public string useDeckName;
    public Dictionary<string, List<string>> deckPreset;

    // プレイヤーの名前
    public string playerName {get;set;}

    // フレンドリスト
    public Dictionary<string,string> friendList {get;set;}

    // デッキ1P
    public List<string> deck_1P
    {
        // Looks up the preset named by useDeckName, so that name must be a key in deckPreset or
        // the access throws KeyNotFoundException.
        get { return deckPreset[useDeckName]; }
        set{ deckPreset[useDeckName] = value; }
    }

    // デッキシャッフル
    public void DeckShuffle()
    {
        deck_1P = deck_1P.OrderBy(a => System.Guid.NewGuid()).ToList();
    }

    // デッキ2P
    public List<string> deck_2P {get;set;}

    // カードの所持数
    public Dictionary<string, int> cardNumber {get;set;}

    // パックの所持数
    public Dictionary<string, int> packNumber {get;set;}

    // 所持金
    public long money {get;set;}

    // クリアしたキャンペーン
    public int clearCampaign;

    // AI使用フラグ
    public bool isUseAI {get;set;}

    // 出撃キャンペーン番号
    public int entryCampaignNum {get;set;} = -1;

    // デバッグ機能使用
    public bool isDebug {get;set;}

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
    }

    /// <summary>
    /// Runs after the Awake calls of the loaded objects, so DatabaseManager's dictionaries are
    /// already filled when it reads them here.
    /// </summary>
    void Start()
    {
        // カードデータベースの登録
        cardNumber = new Dictionary<string, int>();
        foreach(KeyValuePair<string, CardEntiy> card in DatabaseManager.instance.GetCardDatabase())
        {
            cardNumber.Add(card.Key, 0);
        }

        // パックデータベースの登録
        packNumber = new Dictionary<string, int>();
        foreach(KeyValuePair<string, PackEntiy> pack in DatabaseManager.instance.GetPackDatabase())
        {
            packNumber.Add(pack.Key, 0);
        }

        // デッキとフレンドリストは空で始める（セーブデータがあれば読み込みで置き換わる）
        deckPreset = new Dictionary<string, List<string>> { { useDeckName, new List<string>() } };
        friendList = new Dictionary<string, string>();
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.D))
        {
            DebugManager.instance.DebugCall();
        }

        if (Input.GetKeyDown(KeyCode.F11))
        {
            Debug.Log("全画面切り替え");
            Screen.fullScreen = !Screen.fullScreen;
        }

        // Keys checked above always work; those below run only in debug mode.
        if (isDebug == false)
        {
            return;
        }
        
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            TransitionManager.instance.TransitionScene("TitleScene");
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            TransitionManager.instance.TransitionScene("MenuScene");
        }

        if (Input.GetKeyDown(KeyCode.G))
        {
            money += 10000;
        }

        // Sets every card to 4, the same cap that AddCard enforces.
        if (Input.GetKeyDown(KeyCode.C))
        {
            foreach(KeyValuePair<string, CardEntiy> card in DatabaseManager.instance.GetCardDatabase())
            {
                cardNumber[card.Key] = 4;
            }
        }

        if (Input.GetKeyDown(KeyCode.P))
        {
            foreach(KeyValuePair<string, PackEntiy> pack in DatabaseManager.instance.GetPackDatabase())
            {
                packNumber[pack.Key] += 1;
            }
        }
    }

    // 所持カードリストに追加
    public void AddCard(string cardName)
    {
        if (!cardNumber.ContainsKey(cardName))
        {
            cardNumber.Add(cardName, 0);
        }
        cardNumber[cardName] = System.Math.Clamp(cardNumber[cardName] + 1, 0, 4);
    }

    // 所持パックリストに追加
    public void AddPack(string packName)
    {
        if (!packNumber.ContainsKey(packName))
        {
            packNumber.Add(packName, 0);
        }
        packNumber[packName] += 1;
    }

    // ゲーム終了時
    void OnApplicationQuit()
    {
        if (SceneManager.GetActiveScene().name != "TitleScene")
        {
            SaveManager.Save();
        }
    }

    // カード情報を開く
    public void CardInformationOpen(CardModel model)
    {
        if (cardInformationObj != null)
        {
            Destroy(cardInformationObj.gameObject);
        }
        cardInformationObj = Instantiate(cardInformation, GameObject.Find("Canvas").transform, false);
        cardInformationObj.Init(model);
    }

    // カード情報を閉じる
    public void CardInformationClose()
    {
        if (cardInformationObj != null)
        {
            Destroy(cardInformationObj.gameObject);
        }
    }

    // ソート
    public void SortGameObject(Transform target)
    {
        List<Transform> children = new List<Transform>();

        for (int i = 0; i < target.childCount; i++)
        {
            children.Add(target.transform.GetChild(i));
        }

        children.Sort((obj1, obj2) => string.Compare(obj1.name, obj2.name));

        foreach (var child in children)
        {
            child.SetSiblingIndex(target.childCount - 1);
        }
    }
}
