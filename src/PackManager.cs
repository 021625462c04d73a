/*
 * Runs the pack-opening screen and builds one button per pack in the database. OpenPack spends an
 * owned pack or the pack's price, draws five cards by weighted random choice, and saves them
 * through GameManager. It then starts a coroutine that fades in the card panel and lays the cards
 * out face down. After a click made when every card has been turned face up, the panel fades out
 * again. OpenEpicCard only triggers the flash effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PackManager : MonoBehaviour
{
    //インスタンス化
    public static PackManager instance;

    //参照
    [SerializeField] private CardController cardObject;
    [SerializeField] private PackController packButton;
    [SerializeField] private Transform packList;
    [SerializeField] private GameObject cardPanel;
    [SerializeField] private AlphaFlash alphaFlash;

    private void Awake()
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

    private void Start()
    {
        ShowPackList();
    }

    //パックのリストを表示する
    private void ShowPackList()
    {
        //子要素を削除する
        foreach (Transform child in packList)
        {
            // Destroy takes effect at the end of the frame, so the old buttons remain children
            // until then and the new buttons are placed after them.
            Destroy(child.gameObject);
        }

        foreach (KeyValuePair<string, PackEntiy> pair in DatabaseManager.instance.GetPackDatabase())
        {
            PackController packController = Instantiate(packButton, packList, false);
            packController.Init(pair.Key);
        }
    }

    //パックを開ける
    public void OpenPack(string packName)
    {
        // The indexer throws if packName is missing from the pack database. packNumber is also
        // read with its indexer, so the name must exist there as well.
        PackEntiy packEntiy = DatabaseManager.instance.GetPackDatabase()[packName];
        
        //所持数があるなら減らす
        //所持数がないなら、所持金が足りているか判定
        if (GameManager.instance.packNumber[packName] > 0)
        {
            // An owned pack is used first, and money is spent only when none are left. With too
            // little money the method returns before anything is drawn or saved.
            GameManager.instance.packNumber[packName]--;
        }
        else
        {
            if (GameManager.instance.money >= packEntiy.price)
            {
                GameManager.instance.money -= packEntiy.price;
                AudioManager.instance.PlaySE("chipShow");
            }
            else
            {
                return;
            }
        }

        //所持金が足りるなら、outGetCardsにカードを5枚入れる
        List<string> outGetCards = new List<string>();

        //pack.csに記載のカード排出数の総和を求める
        int sum = 0;
        foreach (PackContents packContents in packEntiy.packContents)
        {
            // Each entry's number is its weight, and sum is the total weight of the pack.
            sum += packContents.number;
        }

        //outGetCardsに5枚追加する
        for (int i=0; i<5; i++)
        {
            //sum内の乱数を作成
            int rand = Random.Range(1, sum + 1);

            //一周回して、当たったところのカードを追加
            foreach (PackContents packContents in packEntiy.packContents)
            {
                // Each entry's weight is subtracted until rand fits. For example, with weights 3
                // and 1 the sum is 4: a rand of 1–3 picks the first card, and a rand of 4 becomes
                // 1 after subtracting 3 and picks the second.
                if (rand <= packContents.number)
                {
                    outGetCards.Add(packContents.card.name);
                    break;
                }

                rand -= packContents.number;
            }
        }

        //カードをセーブデータに保存する
        foreach (string card in outGetCards)
        {
            GameManager.instance.AddCard(card);
        }

        // The cards are saved before the reveal starts, so they are kept even if the reveal is
        // never finished.
        StartCoroutine(ShowCard(outGetCards));
    }

    private IEnumerator ShowCard(List<string> cards)
    {
        CanvasGroup canvasGroup = cardPanel.GetComponent<CanvasGroup>();
        Transform panel = cardPanel.transform;
        
        foreach (Transform child in panel)
        {
            Destroy(child.gameObject);
        }

        // The panel takes pointer input from the start of the fade-in.
        canvasGroup.blocksRaycasts = true;
        while (canvasGroup.alpha < 0.99f)
        {
            // Lerping toward 1 at a rate of deltaTime*15 only approaches the target, so the loop
            // stops at 0.99 and the alpha is then set to exactly 1.
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1, Time.deltaTime * 15);
            yield return null;
        }
        canvasGroup.alpha = 1;

        //パックを開けた時のカードを出現させる
        foreach (string card in cards)
        {
            CardController cardController = Instantiate(cardObject, panel, false);
            cardController.Init(card, CardPlayer._1P);
            // Cards start face down. The loop below ends only on a click made when no child of the
            // panel is still face down.
            cardController.isBack = true;
        }

        while (true)
        {
            yield return null;
            
            if (Input.GetMouseButtonDown(0))
            {
                bool isEnd = true;
                foreach (Transform panelTransform in panel)
                {
                    if (panelTransform.GetComponent<CardController>().isBack)
                    {
                        isEnd = false;
                        break;
                    }
                }

                if (isEnd) break;
            }
        }

        while (canvasGroup.alpha > 0.01f)
        {
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0, Time.deltaTime * 15);
            yield return null;
        }
        canvasGroup.alpha = 0;
        // Raycasts are switched off only after the fade, so the panel keeps taking input until it
        // is fully hidden.
        canvasGroup.blocksRaycasts = false;

        yield return null;
    }

    public void backButton()
    {
        TransitionManager.instance.TransitionScene("MenuScene");
    }

    public void OpenEpicCard()
    {
        alphaFlash.Flash(0.2f);
    }
}
