/*
 * Pays sacrifice costs during a battle. For the local player, Sacrifice_1P shows a button and
 * prompts, then lets the player toggle eligible cards in their own field and hand until the
 * selected counts exactly match the requirement. It sends that choice over the network and
 * destroys the selected cards. Sacrifice_2P reads the opponent's choice from the network receive
 * buffer, marks the same cards, and then runs the same destruction. SelectSacrifice and
 * SacrificeButton only set fields that the running coroutine polls each frame. CheckCanSacrifice
 * reports in advance whether enough eligible cards exist.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SacrificeManager : MonoBehaviour
{
    //インスタンス化
    public static SacrificeManager instance;

    [SerializeField] private GameObject sacrificeButton;
    [SerializeField] private MessagePanel messagePanel;

    //キャッシュ化
    private BattleManager battleManager;
    private AbilityManager abilityManager;
    private NetworkManager networkManager;
    private GameManager gameManager;
    private AudioManager audioManager;

    /// <summary>
    /// Set by the sacrifice button. The coroutine clears it when the selected counts do not match,
    /// so each press is checked once.
    /// </summary>
    private bool isSacrificeSelected = false;
    /// <summary>
    /// Holds the card clicked since the last frame. The coroutine consumes it and resets it to
    /// null.
    /// </summary>
    private CardController nowSelectCardController = null;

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
        sacrificeButton.SetActive(false);

        // These references are read in Start, after the other managers have set their instance in
        // Awake.
        battleManager = BattleManager.instance;
        abilityManager = AbilityManager.instance;
        networkManager = NetworkManager.instance;
        gameManager = GameManager.instance;
        audioManager = AudioManager.instance;
    }

    //生贄に捧げるカード選択処理 => 生贄系 => 生贄処理
    public IEnumerator Sacrifice_1P(Sacrifice sacrifice)
    {
        // With no field or hand requirement nothing is shown, sent or destroyed. Sacrifice_2P
        // returns on the same condition, so the opponent expects no message.
        if (sacrifice.fieldNumber == 0 && sacrifice.handNumber == 0)
        {
            yield break;
        }

        //生贄ボタンを表示させる
        sacrificeButton.SetActive(true);

        if (sacrifice.fieldNumber > 0)
        {
            string text = "";

            text += "自分のフィールドから";

            // An empty tags string means any tag is accepted, the same rule MatchSacrifice
            // applies.
            if (sacrifice.tags != "")
            {
                text += "「" + sacrifice.tags + "」を持つ";
            }

            List<string> types = new List<string>();
            if (sacrifice.isSamonType) types.Add("召喚");
            if (sacrifice.isArtifactType) types.Add("建造物");
            if (sacrifice.isTokenType) types.Add("トークン");

            // The allowed types are joined with slashes and followed by the count. The field
            // prompt goes to the footer and the hand prompt to the header, so both can be shown at
            // once.
            text += "「" + string.Join("/", types) + "」カード" + sacrifice.fieldNumber.ToString() + "枚を生贄に選択";
            messagePanel.SetFooter(text);
        }

        if (sacrifice.handNumber > 0)
        {
            string text = "";

            text += "自分の手札から";

            if (sacrifice.tags != "")
            {
                text += "「" + sacrifice.tags + "」を持つ";
            }

            List<string> types = new List<string>();
            if (sacrifice.isSamonType) types.Add("召喚");
            if (sacrifice.isArtifactType) types.Add("建造物");
            if (sacrifice.isMagicType) types.Add("呪文");

            text += "「" + string.Join("/", types) + "」カード" + sacrifice.handNumber.ToString() + "枚を生贄に選択";
            messagePanel.SetHeader(text);
        }

        //返還するカードを、フィールド、手札のそれぞれの枚数分取得
        nowSelectCardController = null;
        while (true)
        {
            yield return null;

            if (nowSelectCardController != null)
            {
                // A click toggles selection only for an eligible card in the local field or hand
                // whose requirement is nonzero, so a second click on the same card deselects it.
                if (nowSelectCardController.transform.parent == battleManager.transform_1P_Field && sacrifice.fieldNumber > 0 && MatchSacrifice(sacrifice, nowSelectCardController.model))
                {
                    nowSelectCardController.isSelected = !nowSelectCardController.isSelected;
                }

                if (nowSelectCardController.transform.parent == battleManager.transform_1P_Hand && sacrifice.handNumber > 0 && MatchSacrifice(sacrifice, nowSelectCardController.model))
                {
                    nowSelectCardController.isSelected = !nowSelectCardController.isSelected;
                }
                nowSelectCardController = null;
            }

            // Counts are checked only when the button is pressed. An exact match is required, so
            // too many selections block confirmation just as too few do.
            if (isSacrificeSelected)
            {
                bool isEnoughSacrifice = true;

                if (sacrifice.fieldNumber > 0)
                {
                    int nowSelectFieldNumber = 0;
                    foreach (Transform child in battleManager.transform_1P_Field)
                    {
                        CardController cardController = child.GetComponent<CardController>();
                        if (cardController.isSelected)
                        {
                            nowSelectFieldNumber += 1;
                        }
                    }

                    if (nowSelectFieldNumber != sacrifice.fieldNumber) 
                    {
                        isEnoughSacrifice = false;
                    }
                }

                if (sacrifice.handNumber > 0)
                {
                    int nowSelectHandNumber = 0;
                    foreach (Transform child in battleManager.transform_1P_Hand)
                    {
                        CardController cardController = child.GetComponent<CardController>();
                        if (cardController.isSelected)
                        {
                            nowSelectHandNumber += 1;
                        }
                    }

                    if (nowSelectHandNumber != sacrifice.handNumber)
                    {
                        isEnoughSacrifice = false;
                    }
                }

                if (isEnoughSacrifice)
                {
                    break;
                }
                else
                {
                    // Resetting the flag makes the player press the button again after changing
                    // the selection.
                    isSacrificeSelected = false;
                }
            }
        }

        //生贄ボタンを非表示にさせる
        sacrificeButton.SetActive(false);
        messagePanel.SetFooter("");
        messagePanel.SetHeader("");

        Debug.Log("生贄通信前");
        //選ばれたカードを hand or field の列から、所得する
        if (sacrifice.fieldNumber > 0)
        {
            // Field cards are sent as child positions, and the receiving Sacrifice_2P looks up the
            // same positions in its 2P field.
            List<int> sacrifices = new List<int>();
            for (int i = 0; i < battleManager.transform_1P_Field.childCount; i++)
            {
                if (battleManager.transform_1P_Field.GetChild(i).GetComponent<CardController>().isSelected)
                {
                    sacrifices.Add(i);
                }
            }

            // The field and hand choices go as separate messages, field first, which is the order
            // in which Sacrifice_2P reads its buffer.
            networkManager.Send("Sacrifice:" + string.Join(",", sacrifices));
        }

        if (sacrifice.handNumber > 0)
        {
            // Hand cards are sent by card name. The receiver marks the first unselected card that
            // has each name.
            List<string> sacrifices = new List<string>();
            foreach (Transform child in battleManager.transform_1P_Hand)
            {
                if (child.GetComponent<CardController>().isSelected)
                {
                    sacrifices.Add(child.GetComponent<CardController>().model.name);
                }
            }

            networkManager.Send("Sacrifice:" + string.Join(",", sacrifices));
        }
        Debug.Log("生贄通信終わり => 生贄処理");
        //対象のカードを生贄して、召喚する
        yield return Sacrifice();
    }

    //マッチングを行う
    public bool MatchSacrifice(Sacrifice sacrifice, CardModel model)
    {
        // With a nonempty tag requirement, the model's tags must contain it before the type is
        // checked.
        if (sacrifice.tags != "" && !model.tags.Contains(sacrifice.tags))
        {
            return false;
        }

        //条件を満たしているかを、種族 => 情報の順で合わせる
        bool isMatch = false;
        // The type flags are combined with OR. For example, a requirement allowing summon and
        // artifact accepts either type, and with no flag set every card fails.
        if (sacrifice.isSamonType && model.cardType == CardType.Summon)
        {
            isMatch = true;
        }
        if (sacrifice.isMagicType && model.cardType == CardType.Magic)
        {
            isMatch = true;
        }
        if (sacrifice.isArtifactType && model.cardType == CardType.Artifact)
        {
            isMatch = true;
        }
        if (sacrifice.isTokenType && model.cardType == CardType.Token)
        {
            isMatch = true;
        }

        //if そもそも合わなかったら false;
        if (!isMatch)
        {
            return false;
        }

        //上記をすべて満たした場合、trueを返す
        return true;
    }

    //生贄ボタンが押されたときの呼び出し処理
    public void SacrificeButton()
    {
        // Only sets a flag, which the running Sacrifice_1P loop picks up on its next frame.
        isSacrificeSelected = true;
    }

    //生贄を選択した時呼ばれる処理
    public void SelectSacrifice(CardController controller)
    {
        // This field holds a single card, so the loop sees only the last card selected within a
        // frame.
        nowSelectCardController = controller;
    }

    //2Pの生贄通信
    public IEnumerator Sacrifice_2P(Sacrifice sacrifice)
    {
        //生贄条件がなかったら return
        if (sacrifice.fieldNumber == 0 && sacrifice.handNumber == 0)
        {
            yield break;
        }

        //Field
        if (sacrifice.fieldNumber > 0)
        {
            //cost を受け取るまで、待機
            while (networkManager.receiveBuffer.Count == 0)
            {
                yield return null;
            }
            // The values are copied into a new list before the message is removed from the buffer.
            List<string> fieldSacrifices = new List<string>(networkManager.receiveBuffer[0].value);

            for (int i = 0; i < fieldSacrifices.Count; i++)
            {
                int fieldIndex;
                // Entries that do not parse as an integer, or that fall outside the 2P field, are
                // skipped.
                if (!int.TryParse(fieldSacrifices[i], out fieldIndex)) continue;
                if (fieldIndex < 0 || fieldIndex >= battleManager.transform_2P_Field.childCount) continue;

                battleManager.transform_2P_Field.GetChild(fieldIndex).GetComponent<CardController>().isSelected = true;
            }
            networkManager.receiveBuffer.RemoveAt(0);
        }

        //Hand
        if (sacrifice.handNumber > 0)
        {
            while (networkManager.receiveBuffer.Count == 0)
            {
                yield return null;
            }
            List<string> handSacrifices =new List<string>(networkManager.receiveBuffer[0].value);

            foreach (string child in handSacrifices)
            {
                foreach (Transform handChild in battleManager.transform_2P_Hand)
                {
                    // Each received name marks at most one card, so two entries with the same name
                    // mark two different cards.
                    if (child == handChild.GetComponent<CardController>().model.name && !handChild.GetComponent<CardController>().isSelected)
                    {
                        handChild.GetComponent<CardController>().isSelected = true;
                        break;
                    }
                }
            }
            networkManager.receiveBuffer.RemoveAt(0);
        }

        // Destruction runs only after both the field and the hand messages have been consumed.
        yield return Sacrifice();
    }

    //選択した生贄に捧げるカードを実行
    public IEnumerator Sacrifice()
    {
        // Covers both hands and both fields, so every card marked isSelected in any of the four
        // areas is destroyed, whichever side called it.
        Debug.Log("生贄処理コルーチン");
        yield return SacrificeDestroy(battleManager.transform_1P_Hand);
        yield return SacrificeDestroy(battleManager.transform_2P_Hand);
        yield return SacrificeDestroy(battleManager.transform_1P_Field);
        yield return SacrificeDestroy(battleManager.transform_2P_Field);
    }

    //生贄処理の削除
    private IEnumerator SacrificeDestroy(Transform sacrificeTransform)
    {
        Debug.Log("生贄処理削除 " + sacrificeTransform);
        // Walking from the last child down means the indices still to visit do not shift if a card
        // leaves the parent.
        for (int i = sacrificeTransform.childCount - 1; i >= 0; i--)
        {
            CardController card = sacrificeTransform.GetChild(i).GetComponent<CardController>();
            if (card.isSelected)
            {
                //生贄に捧げたカードをトラッシュ
                if (sacrificeTransform == battleManager.transform_1P_Hand)
                {
                    // Only hand sacrifices are added to a trash list here, while field sacrifices
                    // are only destroyed.
                    battleManager.playerData_1P.trash.Add(card.model.name);
                }
                if (sacrificeTransform == battleManager.transform_2P_Hand)
                {
                    battleManager.playerData_2P.trash.Add(card.model.name);
                }
                // These values are overwritten for every card. After several sacrifices they hold
                // the stats of the last one processed: the first selected child of the last area
                // with selections, in the order 1P hand, 2P hand, 1P field, 2P field.
                abilityManager.calc_sacrifice_cost = card.model.cost;
                abilityManager.calc_sacrifice_attack = card.model.attack;
                abilityManager.calc_sacrifice_health = card.model.health;
                card.Destroy();
                AudioManager.instance.PlaySE("cancel");
                // A 0.2 second pause follows each destroyed card.
                yield return new WaitForSeconds(0.2f);
            }
        }
    }

    //生贄を選択可能かを判定
    public bool CheckCanSacrifice(Sacrifice sacrifice, CardModel thisModel, CardPlayer cardPlayer)
    {
        //フィールド
        if (sacrifice.fieldNumber > 0) 
        {
            //配置されているスロットを取得
            Transform fieldTransform = null;
            if (cardPlayer == CardPlayer._1P) fieldTransform = battleManager.transform_1P_Field;
            if (cardPlayer == CardPlayer._2P) fieldTransform = battleManager.transform_2P_Field;

            //配置から、選択した生贄に捧げるカードを取得
            int matchCount = 0;
            foreach (Transform child in fieldTransform)
            {
                CardController card = child.GetComponent<CardController>();
                // Cards being destroyed or in battle are not counted, and neither is the card that
                // is paying the cost (compared by model reference).
                if (card.isDestroyed || card.isBattleNow) continue;

                CardModel model = card.model;
                if (model == thisModel) continue;

                if (MatchSacrifice(sacrifice, model))
                {
                    matchCount++;
                }
            }

            // Only availability is checked here, not selection; for example, a requirement of 2
            // with one eligible card returns false.
            if (matchCount < sacrifice.fieldNumber)
            {
                return false;
            }
        }

        //手札
        if (sacrifice.handNumber > 0)
        {
            //配置されているスロットを取得
            Transform handTransform = null;
            if (cardPlayer == CardPlayer._1P) handTransform = battleManager.transform_1P_Hand;
            if (cardPlayer == CardPlayer._2P) handTransform = battleManager.transform_2P_Hand;

            //配置から、選択した生贄に捧げるカードを取得
            int matchCount = 0;
            foreach (Transform child in handTransform)
            {
                CardController card = child.GetComponent<CardController>();
                if (card.isDestroyed || card.isBattleNow) continue;

                CardModel model = card.model;
                if (model == thisModel) continue;

                if (MatchSacrifice(sacrifice, model))
                {
                    matchCount++;
                }
            }

            if (matchCount < sacrifice.handNumber)
            {
                return false;
            }
        }

        // Also returns true when there is no requirement at all.
        return true;
    }
}
