/*
 * Shows one card in the deck editor with four slot icons for how many copies are owned and how
 * many are in the deck, and sends clicks to DeckEditManager. Init must run first, because it
 * stores the card name that the click handler and UpdateNumber use as the dictionary key.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CardButton : MonoBehaviour,IPointerClickHandler
{
    [SerializeField]
    private CardView view;
    [SerializeField]
    private Image[] useIcons;
    [SerializeField]
    private Sprite[] icons;

    string cardName;
    /// <summary>
    /// Any click selects the card. A right click then adds the card when the button sits under the
    /// object named EditCardList, or removes it when it sits under EditUseCard. Both objects are
    /// looked up by name on every click.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        DeckEditManager.instance.SelectCard(cardName);

        //右クリックだったら
        if(eventData.button == PointerEventData.InputButton.Right){
            //マイリストだった
            if(transform.parent == GameObject.Find("EditCardList").transform){
                DeckEditManager.instance.AddCard();
            }
            //編集リストだった
            else if(transform.parent == GameObject.Find("EditUseCard").transform){
                DeckEditManager.instance.SubCard();
            }
        }
    }

    /// <summary>
    /// カードを初期化
    /// </summary>
    /// <param name="cardEntiy"></param>
    public void Init(CardEntiy cardEntiy){
        gameObject.name = cardEntiy.name;
        CardModel card = new CardModel(cardEntiy);
        cardName = cardEntiy.name;
        view.Show(card);
        UpdateNumber();
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// 枚数を更新する
    /// </summary>
    public void UpdateNumber(){
        // Skips the dictionary lookups until Init has set the name.
        if(cardName == null)return;
        int useNum = DeckEditManager.instance.useNumber[cardName];
        int haveNum = GameManager.instance.cardNumber[cardName];

        // Four slots are drawn, and a later check overrides an earlier one, so "in use" wins over
        // "owned", which wins over "empty". Example: own 3 and use 2 gives in use, in use, owned,
        // empty.
        for(int i = 0; i < 4; i++){
            Sprite icon = icons[0];
            if(i < haveNum){
                icon = icons[1];
            }
            if(i < useNum){
                icon = icons[2];
            }
            useIcons[i].sprite = icon;
        }
    }

}
