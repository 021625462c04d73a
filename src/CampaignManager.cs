/*
 * Drives the campaign selection screen. Each time the deck is checked or a battle is entered, it
 * confirms that the chosen deck holds 40 to 60 cards, lists the campaign entries unlocked so far,
 * and shows the money and pack reward of the clicked entry. BattleButton then prepares GameManager
 * for an AI battle against that entry's deck and loads the battle scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class CampaignManager : MonoBehaviour
{
    // シングルトンパターン
    public static CampaignManager instance;
    //インスペクターで割り当てるオブジェクト
    [SerializeField] private CampaigButton campaignButton;
    [SerializeField] private Transform campaignList;
    [SerializeField] private Text nameText;
    [SerializeField] private CanvasGroup moneyCanvas;
    [SerializeField] private Text moneyText;
    [SerializeField] private CanvasGroup packCanvas;
    [SerializeField] private Image packImage;
    [SerializeField] private Text deckNameText;
    [SerializeField] private GameObject errorIcon;

    //キャンペーンモード選択番号
    private int setNumber = -1;
    //エントリー可能であるかどうかのフラグ
    private bool isCanEntry = false;

    void Awake()
    {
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
        DeckUpdate();
        ShowCampaignList();
    }

    void DeckUpdate(){
        var deckName = GameManager.instance.useDeckName;
        deckNameText.text = deckName;
        var deckCount = GameManager.instance.deckPreset[deckName].Count;
        // Decks are valid only with 40 to 60 cards inclusive; the error icon and isCanEntry follow
        // the same bounds.
        errorIcon.SetActive(deckCount > 60 || deckCount < 40);
        isCanEntry = deckCount <= 60 && deckCount >= 40;
    }
    private void ShowCampaignList()
    {
        foreach (Transform child in campaignList) {Destroy(child.gameObject);}
        // Shows entries up to one past clearCampaign, so with clearCampaign at 2, entries 0 to 3
        // are listed, limited by the database size. Each entry is preceded by three buttons that
        // are never initialised and serve as spacing.
        for(var i = 0; i < DatabaseManager.instance.GetCampaignDatabase().Count && i <= GameManager.instance.clearCampaign + 1; i++){
            for(var j = 0; j < 3; j ++){
                Instantiate(campaignButton, campaignList);//スペーサー
            }
            var temp = Instantiate(campaignButton, campaignList);//セット
            temp.Init(i);
        }
    }
    public void ClickMap(int number){
        setNumber = number;
        var entry = DatabaseManager.instance.GetCampaignDatabase()[setNumber];
        nameText.text = entry.name;
        if(entry.money > 0){
            moneyCanvas.alpha = 1;
            moneyText.text = entry.money.ToString();
        }else{
            moneyCanvas.alpha = 0;
            moneyText.text = "";
        }
        if(entry.pack != null){
            packCanvas.alpha = 1;
            packImage.sprite = entry.pack.icon;
        }else{
            packCanvas.alpha = 0;
        }
    }

    //エントリーした時の動作
    public void BattleButton(){
        // The deck is rechecked here, so a preset changed since Start is validated again before
        // entry, and nothing happens until a map has been clicked.
        DeckUpdate();
        if(!isCanEntry){return;}
        if(setNumber < 0){return;}
        GameManager.instance.isUseAI = true;
        GameManager.instance.entryCampaignNum = setNumber;

        //デッキシャフルする
        GameManager.instance.DeckShuffle();

        //デッキ生成
        GameManager.instance.deck_2P = new List<string>();
        foreach(var card in DatabaseManager.instance.GetCampaignDatabase()[setNumber].deck){
            GameManager.instance.deck_2P.Add(card.name);
        }
        // The opponent's deck is built from the entry's card names and put in random order by
        // sorting on a fresh Guid for each card.
        GameManager.instance.deck_2P = GameManager.instance.deck_2P.OrderBy(a => System.Guid.NewGuid()).ToList();

        TransitionManager.instance.TransitionScene("BattleScene");
    }

    //戻る
    public void BackButton(){
        TransitionManager.instance.TransitionScene("MenuScene");
    }
}
