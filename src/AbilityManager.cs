/*
 * Runs card abilities for both players in a networked card battle: selecting field cards and
 * changing their stats, drawing, searching cards between deck, hand and trash, healing, damaging
 * or adding mana to a player, creating tokens, and putting chain abilities on the stack.
 * CheckAbility_1P and CheckAbility_2P run the same steps in the same order. The local side (1P)
 * takes the player's choices and sends them over NetworkManager, and the remote side (2P) waits on
 * receiveBuffer and reads those messages in the order they were sent. Numbers in abilities are
 * formula strings, and Calculation resolves them against the calc_* properties. FieldSelectAbility
 * fills the SELECT values from each selected card before its effects run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene-wide singleton. Most methods are coroutines, and a caller has to run them through
/// StartCoroutine or yield them from another coroutine.
/// </summary>
public class AbilityManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake. Other code reaches this class through it.
    /// </summary>
    public static AbilityManager instance;
    /// <summary>
    /// Holds the card most recently passed to FieldSelect_Card. The FieldSelect_1P loop reads it
    /// once per frame and then clears it, so each click is handled once.
    /// </summary>
    CardController nowSelectCardController;
    BattleManager battleManager;
    NetworkManager networkManager;
    Transform canvas;

    /// <summary>
    /// Set by FieldSelectEndButton. FieldSelect_1P resets it before its wait loop and after each
    /// check, so an old press cannot end a later selection.
    /// </summary>
    bool isFieldSelectEnd = false;

    [SerializeField] GameObject fieldSelectEndButton;
    [SerializeField] MessagePanel messagePanel;

    /// <summary>
    /// Placeholder values for Calculation. Only the SELECT group is assigned in this class, in
    /// FieldSelectAbility. The THIS, CHAIN and SACRIFICE groups are only read here.
    /// </summary>
    public int calc_select_cost { get; set; }
    public int calc_select_attack { get; set; }
    public int calc_select_health { get; set; }
    public int calc_this_cost { get; set; }
    public int calc_this_attack { get; set; }
    public int calc_this_health { get; set; }
    public int calc_chain_cost { get; set; }
    public int calc_chain_attack { get; set; }
    public int calc_chain_health { get; set; }
    public int calc_sacrifice_cost { get; set; }
    public int calc_sacrifice_attack { get; set; }
    public int calc_sacrifice_health { get; set; }
    /// <summary>
    /// Keeps the first instance. Any later copy destroys its whole GameObject, so instance keeps
    /// pointing at the first one.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
    /// <summary>
    /// The other managers are cached in Start rather than Awake, because Start runs after every
    /// Awake and their singleton fields are set by then.
    /// </summary>
    void Start()
    {
        battleManager = BattleManager.instance;
        networkManager = NetworkManager.instance;
        // The canvas is found by the object name "Canvas". StackChainAbility uses it as the parent
        // for stacked chain copies.
        canvas = GameObject.Find("Canvas").transform;
        fieldSelectEndButton.SetActive(false);
    }

    /// <summary>
    /// Set from outside when the search panel's selection is confirmed. SearchCard_1P clears it
    /// whenever the number of chosen cards is too large.
    /// </summary>
    public bool selectEndFlag { get; set; }
    /// <summary>
    /// Runs the steps of one ability for the local player in a fixed order: field select, draw,
    /// search, avatar effects, token creation. Each step is skipped once IsGameEnd reports the game
    /// is over. FieldSelect_1P and SearchCard_1P send their network messages in this same order,
    /// which is the order CheckAbility_2P reads them on the other client. thisCard must be given
    /// when fieldSelect.isThis is set, because that branch marks it selected.
    /// </summary>
    public IEnumerator CheckAbility_1P(Ability ability, CardController thisCard = null)
    {
        // フィールドセレクト
        if (!battleManager.IsGameEnd() && (ability.fieldSelect.isAll || ability.fieldSelect.isThis || ability.fieldSelect.number != ""))
        {
            // A field-select step runs if it targets this card, targets all matches, or asks the
            // player to pick a number of cards.
            yield return FieldSelect_1P(ability.fieldSelect, thisCard);
        }
        // ドロー
        if (!battleManager.IsGameEnd() && ability.drawDeck.number != "")
        {
            yield return battleManager.DrawCard_1P(Calculation(ability.drawDeck.number));
        }
        // サーチ
        if (!battleManager.IsGameEnd() && ability.searchCard.number != "")
        {
            yield return SearchCard_1P(ability.searchCard);
        }
        // アバター強化
        if (!battleManager.IsGameEnd())
        {
            // Runs with no check on the ability's data. AvatarBuff itself skips each part whose
            // string is empty.
            yield return AvatarBuff(ability.avatarBuff, CardPlayer._1P);
        }
        // 召喚
        if (!battleManager.IsGameEnd() && ability.samonToken.number != "")
        {
            yield return SamonToken(ability.samonToken, CardPlayer._1P);
        }
        battleManager.IsGameEnd();
        yield break;
    }
    /// <summary>
    /// Creates tokens on the given player's field, with a 0.2 second pause between tokens. For
    /// example, number "2" creates two tokens.
    /// </summary>
    public IEnumerator SamonToken(Ability.SamonToken samonToken, CardPlayer cardPlayer)
    {
        Transform field = null;
        if (cardPlayer == CardPlayer._1P)
        {
            field = battleManager.transform_1P_Field;
        }
        else if (cardPlayer == CardPlayer._2P)
        {
            field = battleManager.transform_2P_Field;
        }
        // The count comes from Calculation and is evaluated again on every pass of the loop
        // condition.
        for (int i = 0; i < Calculation(samonToken.number); i++)
        {
            battleManager.CreateToken(field, samonToken.tokenCard, cardPlayer);
            yield return new WaitForSeconds(0.2f);
        }
        yield break;
    }
    /// <summary>
    /// Applies the avatar effects of an ability for cardPlayer: healing and mana go to that player,
    /// and damage goes to the opponent. Each part runs only when its formula string is not empty,
    /// and each is followed by a 0.2 second pause.
    /// </summary>
    public IEnumerator AvatarBuff(Ability.AvatarBuff avatarBuff, CardPlayer cardPlayer)
    {
        PlayerData my = null;
        if (cardPlayer == CardPlayer._1P)
        {
            my = battleManager.playerData_1P;
        }
        else if (cardPlayer == CardPlayer._2P)
        {
            my = battleManager.playerData_2P;
        }
        // 回復
        if (avatarBuff.healing != "")
        {
            // Healing is added with no upper limit.
            my.health += Calculation(avatarBuff.healing);
            AudioManager.instance.PlaySE("equipment");
            yield return new WaitForSeconds(0.2f);
        }
        // ダメージ
        if (avatarBuff.damage != "")
        {
            // Damage always goes to the other side. If 1P casts it, AvatarDamage_2P runs.
            if (cardPlayer == CardPlayer._1P)
            {
                yield return BattleManager.instance.AvatarDamage_2P(Calculation(avatarBuff.damage));
            }
            else if (cardPlayer == CardPlayer._2P)
            {
                yield return BattleManager.instance.AvatarDamage_1P(Calculation(avatarBuff.damage));
            }
            yield return new WaitForSeconds(0.2f);
        }
        // 魔力増加
        if (avatarBuff.addMana != "")
        {
            // Mana is clamped to the range 0 to maxCost. For example, cost 3, maxCost 5 and
            // addMana "4" give 7, which is clamped to 5. A negative formula can lower mana, but
            // never below 0.
            my.cost = System.Math.Clamp(my.cost + Calculation(avatarBuff.addMana), 0, my.maxCost);
            AudioManager.instance.PlaySE("equipment");
            yield return new WaitForSeconds(0.2f);
        }
    }
    /// <summary>
    /// Decides whether card may be selected by player under fieldSelect. Every check runs, and any
    /// failed check makes the result false. The card's side must be allowed by isMyField or
    /// isEnemyField, relative to player. It must sit directly under the object named "1P_Field" or
    /// "2P_Field". It must carry selectTags when that string is not empty. Its type must be one of
    /// the enabled Summon, Artifact or Token types. It must not be a hexproof card owned by the
    /// opponent.
    /// </summary>
    public bool FieldSelectMatch(Ability.FieldSelect fieldSelect, CardController card, CardPlayer player)
    {
        bool flag = true;
        if (!fieldSelect.isMyField && card.cardPlayer == player)
        {
            flag = false;
        }
        if (!fieldSelect.isEnemyField && card.cardPlayer != player)
        {
            flag = false;
        }
        // Cards in a hand, on the stack or in a panel fail here, because their parent is not one
        // of the two field objects.
        if (card.transform.parent != GameObject.Find("1P_Field").transform && card.transform.parent != GameObject.Find("2P_Field").transform)
        {
            flag = false;
        }
        if (!card.model.tags.Contains(fieldSelect.selectTags) && fieldSelect.selectTags != "")
        {
            flag = false;
        }

        // The type checks are ORed together. If no type flag is set, no card passes. Magic cards
        // never pass this selection.
        bool isSelectFlag = false;
        if (fieldSelect.isSamonType && card.model.cardType == CardType.Summon)
        {
            isSelectFlag = true;
        }
        if (fieldSelect.isArtifactType && card.model.cardType == CardType.Artifact)
        {
            isSelectFlag = true;
        }
        if (fieldSelect.isTokenType && card.model.cardType == CardType.Token)
        {
            isSelectFlag = true;
        }
        if (!isSelectFlag)
        {
            flag = false;
        }
        // Hexproof only blocks selection by the opposing player. The owner can still target their
        // own hexproof card. For example, a hexproof summon owned by 2P fails for player 1P.
        if (card.model.parameter.hexproof && card.cardPlayer != player)
        {
            flag = false;
        }
        return flag;
    }
    /// <summary>
    /// Marks targets on the local side and then applies the effects. isThis marks thisCard. isAll
    /// marks every matching card on the allowed fields. A number lets the player pick up to that
    /// many cards and sends the choice to the other client. After that, FieldSelectAbility runs on
    /// both fields, so effects land on every card left marked selected.
    /// </summary>
    public IEnumerator FieldSelect_1P(Ability.FieldSelect fieldSelect, CardController thisCard)
    {
        // This
        if (fieldSelect.isThis)
        {
            thisCard.isSelected = true;
        }
        //All
        else if (fieldSelect.isAll)
        {
            if (fieldSelect.isMyField)
            {
                foreach (Transform child in battleManager.transform_1P_Field)
                {
                    // Both loops pass CardPlayer._1P, so "my" and "enemy" are judged from the
                    // local player's side.
                    if (FieldSelectMatch(fieldSelect, child.GetComponent<CardController>(), CardPlayer._1P))
                    {
                        child.GetComponent<CardController>().isSelected = true;
                    }
                }
            }
            if (fieldSelect.isEnemyField)
            {
                foreach (Transform child in battleManager.transform_2P_Field)
                {
                    if (FieldSelectMatch(fieldSelect, child.GetComponent<CardController>(), CardPlayer._1P))
                    {
                        child.GetComponent<CardController>().isSelected = true;
                    }
                }
            }
            yield return new WaitForSeconds(0.2f);
        }
        else if (fieldSelect.number != "")
        {
            int number = Calculation(fieldSelect.number);
            // Shows the confirm button and sets handZoom to false on FieldManager for as long as
            // the player is picking.
            fieldSelectEndButton.SetActive(true);
            FieldManager.instance.handZoom = false;
            // Builds the footer prompt from parts: which side, the optional tag, the allowed types
            // joined by "/", and the count.
            string s = "";
            if (fieldSelect.isMyField && fieldSelect.isEnemyField)
            {
                s += "お互い";
            }
            else if (fieldSelect.isMyField)
            {
                s += "自分";
            }
            else if (fieldSelect.isEnemyField)
            {
                s += "相手";
            }
            s += "のフィールドから";
            if (fieldSelect.selectTags != "")
            {
                s += "「" + fieldSelect.selectTags + "」を持つ";
            }
            List<string> types = new List<string>();
            if(fieldSelect.isSamonType){
                types.Add("召喚");
            }
            if(fieldSelect.isArtifactType){
                types.Add("建造物");
            }
            if(fieldSelect.isTokenType){
                types.Add("トークン");
            }
            s += "「" + string.Join("/", types) + "」カード" + number + "枚を選択";
            messagePanel.SetFooter(s);

            fieldSelectEndButton.transform.Find("Text").GetComponent<Text>().text = "SELECT (" + number + ")";
            // Clears any pending click and any pending end request before waiting, so input from
            // before this selection is ignored.
            isFieldSelectEnd = false;
            nowSelectCardController = null;
            // Polls once per frame. A click on a matching card toggles its selection, and a click
            // on a card that does not match is dropped.
            while (true)
            {
                yield return null;
                if (nowSelectCardController != null)
                {
                    if (FieldSelectMatch(fieldSelect, nowSelectCardController, CardPlayer._1P))
                    {
                        nowSelectCardController.isSelected = !nowSelectCardController.isSelected;
                    }
                    nowSelectCardController = null;
                }
                // When confirm is pressed, only the sides this ability may target are counted. The
                // loop exits if the count is at most number, so picking fewer cards, or none, is
                // accepted. If too many are picked, the loop keeps waiting and the flag is cleared
                // again.
                if (isFieldSelectEnd)
                {
                    isFieldSelectEnd = false;
                    int count = 0;
                    if (fieldSelect.isMyField)
                    {
                        foreach (Transform child in battleManager.transform_1P_Field)
                        {
                            if (child.GetComponent<CardController>().isSelected)
                            {
                                count++;
                            }
                        }
                    }
                    if (fieldSelect.isEnemyField)
                    {
                        foreach (Transform child in battleManager.transform_2P_Field)
                        {
                            if (child.GetComponent<CardController>().isSelected)
                            {
                                count++;
                            }
                        }
                    }
                    if (count <= number)
                    {
                        break;
                    }
                }
            }
            // 2P送信用
            List<string> cardNumbers = new List<string>();
            if (fieldSelect.isMyField)
            {
                foreach (Transform child in battleManager.transform_1P_Field)
                {
                    if (child.GetComponent<CardController>().isSelected)
                    {
                        cardNumbers.Add(child.GetSiblingIndex().ToString());
                    }
                }
            }
            // This message is sent even when isMyField is false, carrying an empty list, so the
            // receiver always gets exactly two messages.
            networkManager.Send("MyFieldSelect:" + string.Join(",", cardNumbers));

            cardNumbers = new List<string>();
            if (fieldSelect.isEnemyField)
            {
                foreach (Transform child in battleManager.transform_2P_Field)
                {
                    if (child.GetComponent<CardController>().isSelected)
                    {
                        cardNumbers.Add(child.GetSiblingIndex().ToString());
                    }
                }
            }
            networkManager.Send("EnemyFieldSelect:" + string.Join(",", cardNumbers));
            // Hides the button and clears the footer, undoing the setup from before the loop.
            fieldSelectEndButton.SetActive(false);
            messagePanel.SetFooter("");
        }
        // Both fields are processed whichever branch ran, which also applies the isThis and isAll
        // marks.
        yield return FieldSelectAbility(battleManager.transform_1P_Field, fieldSelect);
        yield return FieldSelectAbility(battleManager.transform_2P_Field, fieldSelect);
        yield break;
    }
    /// <summary>
    /// Called when a card is clicked. It only records the card, and the next frame of the
    /// FieldSelect_1P loop checks and toggles it.
    /// </summary>
    public void FieldSelect_Card(CardController cardController)
    {
        nowSelectCardController = cardController;
    }
    /// <summary>
    /// The remote player's version of FieldSelect_1P. isThis and isAll are worked out locally, with
    /// "my" meaning the 2P field. A number selection waits for the two messages sent by
    /// FieldSelect_1P on the other client.
    /// </summary>
    public IEnumerator FieldSelect_2P(Ability.FieldSelect fieldSelect, CardController thisCard)
    {
        // This
        if (fieldSelect.isThis)
        {
            thisCard.isSelected = true;
        }
        //All
        else if (fieldSelect.isAll)
        {
            if (fieldSelect.isMyField)
            {
                foreach (Transform child in battleManager.transform_2P_Field)
                {
                    if (FieldSelectMatch(fieldSelect, child.GetComponent<CardController>(), CardPlayer._2P))
                    {
                        child.GetComponent<CardController>().isSelected = true;
                    }
                }
            }
            if (fieldSelect.isEnemyField)
            {
                foreach (Transform child in battleManager.transform_1P_Field)
                {
                    if (FieldSelectMatch(fieldSelect, child.GetComponent<CardController>(), CardPlayer._2P))
                    {
                        child.GetComponent<CardController>().isSelected = true;
                    }
                }
            }
            yield return new WaitForSeconds(0.2f);
        }
        // Number
        else if (fieldSelect.number != "")
        {
            // Waits frame by frame until a message arrives.
            while (networkManager.receiveBuffer.Count == 0)
            {
                yield return null;
            }
            // The first message holds the sender's own-field indices, which map to the 2P field
            // here. An empty entry ends the loop. Entries that do not parse, or fall outside the
            // field's child count, are skipped.
            List<string> cardNumbers = new List<string>(networkManager.receiveBuffer[0].value);
            foreach (string number in cardNumbers)
            {
                if (number == "")
                {
                    break;
                }
                int index;
                if (!int.TryParse(number, out index) || index < 0 || index >= battleManager.transform_2P_Field.childCount)
                {
                    continue;
                }
                battleManager.transform_2P_Field.GetChild(index).GetComponent<CardController>().isSelected = true;
            }
            // The first message is removed right away, so the next wait looks for the second
            // message.
            networkManager.receiveBuffer.RemoveAt(0);

            while (networkManager.receiveBuffer.Count == 0)
            {
                yield return null;
            }
            // The second message holds the sender's enemy-field indices, which map to the local 1P
            // field and are checked the same way.
            List<string> cardNumbers2 = new List<string>(networkManager.receiveBuffer[0].value);
            foreach (string number2 in cardNumbers2)
            {
                if (number2 == "")
                {
                    break;
                }
                int index2;
                if (!int.TryParse(number2, out index2) || index2 < 0 || index2 >= battleManager.transform_1P_Field.childCount)
                {
                    continue;
                }
                battleManager.transform_1P_Field.GetChild(index2).GetComponent<CardController>().isSelected = true;
            }
            // The second message stays at the front of the buffer during this 0.5 second pause and
            // is removed afterwards.
            yield return new WaitForSeconds(0.5f);
            networkManager.receiveBuffer.RemoveAt(0);
        }
        yield return FieldSelectAbility(battleManager.transform_1P_Field, fieldSelect);
        yield return FieldSelectAbility(battleManager.transform_2P_Field, fieldSelect);
        yield break;
    }
    /// <summary>
    /// Applies fieldSelect's effects to every selected child of targetTransform and clears each
    /// selection. It walks from the last child to the first, so a card that leaves the field does
    /// not shift the indices still to visit. Each effect applies only when its field is set, and
    /// each card ends with a refresh of its view and a 0.1 second pause.
    /// </summary>
    public IEnumerator FieldSelectAbility(Transform targetTransform, Ability.FieldSelect fieldSelect)
    {
        for (int i = targetTransform.childCount - 1; i >= 0; i--)
        {
            Transform child = targetTransform.GetChild(i);
            CardController controller = child.GetComponent<CardController>();
            if (controller.isSelected)
            {
                // Records the card's stats before any change, so {SELECT_...} formulas use the
                // values from before this effect. For example, with attack 3 and attackBuff
                // "{SELECT_ATTACK}", attack becomes 3 + 3 = 6.
                calc_select_cost = controller.model.cost;
                calc_select_attack = controller.model.attack;
                calc_select_health = controller.model.health;
                // The mark is cleared first, so the card is not handled again by a later pass.
                controller.isSelected = false;
                // 攻撃力増減
                if (fieldSelect.attackBuff != "")
                {
                    // Attack never goes below 0. Attack 2 with attackBuff "-5" gives max(0, -3) =
                    // 0.
                    controller.model.attack = System.Math.Max(0, controller.model.attack + Calculation(fieldSelect.attackBuff));
                    AudioManager.instance.PlaySE("equipment");
                }
                // 体力増減
                if (fieldSelect.healthBuff != "")
                {
                    // Health changes are not clamped and can go below zero.
                    controller.model.health += Calculation(fieldSelect.healthBuff);
                    AudioManager.instance.PlaySE("equipment");
                }
                // ダメージ
                if (fieldSelect.damage != "")
                {
                    // Armor reduces the damage, but never below zero damage. Damage 5 against
                    // armor 2 takes 3 health. Damage 1 against armor 2 takes none, and 0 is still
                    // shown.
                    int damage = System.Math.Max(0, Calculation(fieldSelect.damage) - controller.model.parameter.armor);
                    controller.model.health -= damage;
                    AudioManager.instance.PlaySE("attack");
                    BattleManager.instance.DamageShowText(controller.transform, damage);
                }
                // 武装
                if (fieldSelect.addParameter.armor > 0)
                {
                    // Armor takes the larger of the current and the added value instead of adding
                    // them. Armor 2 with added armor 1 stays 2, and armor 2 with added armor 4
                    // becomes 4.
                    controller.model.parameter.armor = System.Math.Max(controller.model.parameter.armor, fieldSelect.addParameter.armor);
                    AudioManager.instance.PlaySE("equipment");
                }
                // 吸血
                if (fieldSelect.addParameter.lifeSteal)
                {
                    controller.model.parameter.lifeSteal = true;
                    AudioManager.instance.PlaySE("equipment");
                }
                // 即死
                if (fieldSelect.addParameter.deathtouch)
                {
                    controller.model.parameter.deathtouch = true;
                    AudioManager.instance.PlaySE("equipment");
                }
                // 貫通
                if (fieldSelect.addParameter.trample)
                {
                    controller.model.parameter.trample = true;
                    AudioManager.instance.PlaySE("equipment");
                }
                // 迅速
                if (fieldSelect.addParameter.haste)
                {
                    controller.model.parameter.haste = true;
                    // Haste also sets act to 1.
                    controller.model.act = 1;
                    AudioManager.instance.PlaySE("equipment");
                }
                // 守護
                if (fieldSelect.addParameter.guardian)
                {
                    controller.model.parameter.guardian = true;
                    AudioManager.instance.PlaySE("equipment");
                }
                // 妨害
                if (fieldSelect.addParameter.hexproof)
                {
                    controller.model.parameter.hexproof = true;
                    AudioManager.instance.PlaySE("equipment");
                }
                // 拘束
                if (fieldSelect.addParameter.bind)
                {
                    controller.model.parameter.bind = true;
                    AudioManager.instance.PlaySE("equipment");
                }
                // 回帰
                if (fieldSelect.bounce)
                {
                    // A bounced token is destroyed instead of being returned.
                    if (controller.isToken)
                    {
                        controller.Destroy();
                        yield return new WaitForSeconds(0.1f);
                    }
                    else
                    {
                        controller.Bounce();
                    }
                }
                // 射殺
                if (fieldSelect.destroy)
                {
                    controller.Destroy();
                    yield return new WaitForSeconds(0.1f);
                }
                // The view is refreshed with the model after every effect, even one that destroyed
                // or bounced the card.
                controller.view.Show(controller.model);
                yield return new WaitForSeconds(0.1f);
            }
        }
        yield break;
    }
    /// <summary>
    /// Hooked to the field-select confirm button. It only raises the flag, and the FieldSelect_1P
    /// loop checks the count.
    /// </summary>
    public void FieldSelectEndButton()
    {
        isFieldSelectEnd = true;
    }
    // サーチを満たしているかを確認
    public bool SearchCardIsMatch(Ability.SearchCard searchCard, CardEntiy card)
    {
        // A tag is required only when searchTags is not empty.
        if (searchCard.searchTags != "" && !card.tags.Contains(searchCard.searchTags))
        {
            return false;
        }
        // The type flags are ORed together as in FieldSelectMatch, but the types here are Summon,
        // Magic and Artifact. Tokens never match a search.
        bool isSelectFlag = false;
        if (searchCard.isSamonType && card.cardType == CardType.Summon)
        {
            isSelectFlag = true;
        }
        if (searchCard.isMagicType && card.cardType == CardType.Magic)
        {
            isSelectFlag = true;
        }
        if (searchCard.isArtifactType && card.cardType == CardType.Artifact)
        {
            isSelectFlag = true;
        }
        if (!isSelectFlag)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Lets the local player move up to number matching cards from one location to another through
    /// the search panel. It sends the chosen names to the other client, then applies the move
    /// locally. One "SearchCard:" message is sent on every path, so SearchCard_2P always has one to
    /// read.
    /// </summary>
    public IEnumerator SearchCard_1P(Ability.SearchCard searchCard)
    {
        // デッキ0枚ならデッキからのサーチ不可（相手には空のサーチを送る）
        if (searchCard.sourceLocation == Ability.SearchCard.SearchLocation.Deck && battleManager.playerData_1P.deck.Count <= 0)
        {
            // An empty deck sends an empty list and skips the panel.
            networkManager.Send("SearchCard:");
            yield break;
        }

        // サーチパネル表示
        battleManager.searchPanel.SetActive(true);
        Text text = battleManager.searchPanel.transform.Find("SelectButton/Text").GetComponent<Text>();
        text.text = "SELECT(" + Calculation(searchCard.number) + ")";
        // SourceCards中身削除
        Transform sourceCards = battleManager.searchPanel.transform.Find("SourceCards");
        // Clears cards left from the last search. Unity's Destroy takes effect at the end of the
        // frame.
        foreach (Transform child in sourceCards)
        {
            Destroy(child.gameObject);
        }
        // DestinationCards中身削除
        Transform destinationCards = battleManager.searchPanel.transform.Find("DestinationCards");
        foreach (Transform child in destinationCards)
        {
            Destroy(child.gameObject);
        }
        // Source中身構成
        if (searchCard.sourceLocation == Ability.SearchCard.SearchLocation.Deck)
        {
            // Each matching deck entry gets its own card in the panel, so duplicates show as
            // separate cards.
            foreach (string cardName in battleManager.playerData_1P.deck)
            {
                CardEntiy card = DatabaseManager.instance.GetCardDatabase()[cardName];
                if (SearchCardIsMatch(searchCard, card))
                {
                    battleManager.CreateCard(sourceCards, cardName, CardPlayer._1P);
                }
            }
        }
        else if (searchCard.sourceLocation == Ability.SearchCard.SearchLocation.Hand)
        {
            foreach (Transform child in battleManager.transform_1P_Hand)
            {
                // Hand cards are matched through their database entry, looked up by the model's
                // name.
                string cardName = child.GetComponent<CardController>().model.name;
                CardEntiy card = DatabaseManager.instance.GetCardDatabase()[cardName];
                if (SearchCardIsMatch(searchCard, card))
                {
                    battleManager.CreateCard(sourceCards, cardName, CardPlayer._1P);
                }
            }
        }
        else if (searchCard.sourceLocation == Ability.SearchCard.SearchLocation.Trash)
        {
            foreach (string cardName in battleManager.playerData_1P.trash)
            {
                CardEntiy card = DatabaseManager.instance.GetCardDatabase()[cardName];
                if (SearchCardIsMatch(searchCard, card))
                {
                    battleManager.CreateCard(sourceCards, cardName, CardPlayer._1P);
                }
            }
        }
        GameManager.instance.SortGameObject(sourceCards);
        selectEndFlag = false;
        // Waits until selection is confirmed with at most number cards in DestinationCards. Fewer
        // cards, or none, are accepted. If too many are chosen, the flag is cleared and the wait
        // goes on.
        while (true)
        {
            if (selectEndFlag)
            {
                if (destinationCards.childCount <= Calculation(searchCard.number))
                {
                    break;
                }
                selectEndFlag = false;
            }
            yield return null;
        }
        battleManager.searchPanel.SetActive(false);
        List<string> cards = new List<string>();
        foreach (Transform child in destinationCards)
        {
            string cardName = child.GetComponent<CardController>().model.name;
            cards.Add(cardName);
        }
        // Only card names are sent, not positions. SearchCard_Execution removes one copy per name.
        networkManager.Send("SearchCard:" + string.Join(",", cards));
        yield return SearchCard_Execution(CardPlayer._1P, searchCard.sourceLocation, searchCard.destinationLocation, cards);
        yield break;
    }
    /// <summary>
    /// Moves each named card from sourceLocation to destinationLocation for cardPlayer, playing a
    /// sound and pausing 0.2 seconds after each card. For the source, it removes the last matching
    /// entry or hand card, one per name. If none is found, nothing is removed, but the card is
    /// still added to the destination. For example, ["A","A"] from a deck holding three "A" removes
    /// two of them.
    /// </summary>
    public IEnumerator SearchCard_Execution(CardPlayer cardPlayer, Ability.SearchCard.SearchLocation sourceLocation, Ability.SearchCard.SearchLocation destinationLocation, List<string> selectCards)
    {
        // Waits one frame before touching any collection.
        yield return null;
        List<string> deck = null;
        Transform hand = null;
        List<string> trash = null;
        if (cardPlayer == CardPlayer._1P)
        {
            deck = battleManager.playerData_1P.deck;
            hand = battleManager.transform_1P_Hand;
            trash = battleManager.playerData_1P.trash;
        }
        else if (cardPlayer == CardPlayer._2P)
        {
            deck = battleManager.playerData_2P.deck;
            hand = battleManager.transform_2P_Hand;
            trash = battleManager.playerData_2P.trash;
        }
        foreach (string selectCard in selectCards)
        {
            if (sourceLocation == Ability.SearchCard.SearchLocation.Deck)
            {
                for (int i = deck.Count - 1; i >= 0; i--)
                {
                    if (selectCard == deck[i])
                    {
                        deck.RemoveAt(i);
                        break;
                    }
                }
            }
            else if (sourceLocation == Ability.SearchCard.SearchLocation.Hand)
            {
                for (int i = hand.childCount - 1; i >= 0; i--)
                {
                    CardController cardController = hand.GetChild(i).GetComponent<CardController>();
                    if (selectCard == cardController.model.name)
                    {
                        // Hand cards are GameObjects and are destroyed, while deck and trash are
                        // lists of names.
                        Destroy(hand.GetChild(i).gameObject);
                        break;
                    }
                }
            }
            else if (sourceLocation == Ability.SearchCard.SearchLocation.Trash)
            {
                for (int i = trash.Count - 1; i >= 0; i--)
                {
                    if (selectCard == trash[i])
                    {
                        trash.RemoveAt(i);
                        break;
                    }
                }
            }
            if (destinationLocation == Ability.SearchCard.SearchLocation.Deck)
            {
                // Deck and trash additions append to the end of the list. A hand destination
                // creates a new card object.
                deck.Add(selectCard);
            }
            if (destinationLocation == Ability.SearchCard.SearchLocation.Hand)
            {
                battleManager.CreateCard(hand, selectCard, cardPlayer);
            }
            if (destinationLocation == Ability.SearchCard.SearchLocation.Trash)
            {
                trash.Add(selectCard);
            }
            AudioManager.instance.PlaySE("paper");
            yield return new WaitForSeconds(0.2f);
        }
        yield break;
    }

    /// <summary>
    /// Mirrors CheckAbility_1P for the remote player, in the same step order. The field-select and
    /// search steps read the network messages that the 1P side sends in that order.
    /// </summary>
    public IEnumerator CheckAbility_2P(Ability ability, CardController thisCard = null)
    {
        // フィールドセレクト
        if (!battleManager.IsGameEnd() && (ability.fieldSelect.isAll || ability.fieldSelect.isThis || ability.fieldSelect.number != ""))
        {
            yield return FieldSelect_2P(ability.fieldSelect, thisCard);
        }
        // ドロー
        if (!battleManager.IsGameEnd() && ability.drawDeck.number != "")
        {
            yield return battleManager.DrawCard_2P(Calculation(ability.drawDeck.number));
        }
        // サーチ
        if (!battleManager.IsGameEnd() && ability.searchCard.number != "")
        {
            yield return SearchCard_2P(ability.searchCard);
        }
        // アバター強化
        if (!battleManager.IsGameEnd())
        {
            yield return AvatarBuff(ability.avatarBuff, CardPlayer._2P);
        }
        // 召喚
        if (!battleManager.IsGameEnd() && ability.samonToken.number != "")
        {
            yield return SamonToken(ability.samonToken, CardPlayer._2P);
        }
        battleManager.IsGameEnd();
        yield break;
    }
    /// <summary>
    /// Reads the "SearchCard" message from FieldSelect_1P's partner step and applies it for 2P. The
    /// message stays at the front of the buffer until the move has finished.
    /// </summary>
    public IEnumerator SearchCard_2P(Ability.SearchCard searchCard)
    {
        while (networkManager.receiveBuffer.Count == 0)
        {
            yield return null;
        }
        List<string> cards = new List<string>(networkManager.receiveBuffer[0].value);
        // 何もサーチしないときは空配列となる
        if (cards[0] == "")
        {
            networkManager.receiveBuffer.RemoveAt(0);
            yield break;
        }
        yield return SearchCard_Execution(CardPlayer._2P, searchCard.sourceLocation, searchCard.destinationLocation, cards);
        networkManager.receiveBuffer.RemoveAt(0);
        yield break;
    }

    // フィールド全体のチェインアビリティを発動
    public void CheckFieldChainAbility(CardPlayer cardPlayer, CardModel chainModel, ChainAbility.ChainTiming.ChainTimingType targetChainTiming)
    {
        if (cardPlayer == CardPlayer._1P)
        {
            StartCoroutine(CheckFieldChainAbility_Coroutine(battleManager.transform_1P_Field, cardPlayer, chainModel, targetChainTiming));
        }
        else if (cardPlayer == CardPlayer._2P)
        {
            StartCoroutine(CheckFieldChainAbility_Coroutine(battleManager.transform_2P_Field, cardPlayer, chainModel, targetChainTiming));
        }
    }

    /// <summary>
    /// Walks the field in child order and each card's abilities in list order. After stacking one
    /// ability, it waits until BattleManager is neither stacking nor attacking, so chain abilities
    /// resolve one at a time.
    /// </summary>
    private IEnumerator CheckFieldChainAbility_Coroutine(Transform targetField, CardPlayer cardPlayer, CardModel chainModel, ChainAbility.ChainTiming.ChainTimingType targetChainTiming)
    {
        foreach (Transform child in targetField)
        {
            CardController cardController = child.GetComponent<CardController>();
            for (int i = 0; i < cardController.model.chainAbilities.Count; i++)
            {
                ChainAbility chainAbility = cardController.model.chainAbilities[i];
                if (chainAbility.chainTiming.chainTimingType == targetChainTiming)
                {
                    // An empty chainTargetTags matches any triggering card.
                    if (chainAbility.chainTiming.chainTargetTags == "" || chainModel.tags.Contains(chainAbility.chainTiming.chainTargetTags))
                    {
                        if (chainAbility.chainTiming.chainTargetType == ChainAbility.ChainTiming.ChainTargetType.ALL)
                        {
                            StackChainAbility(cardController, i, chainModel);
                            while (battleManager.isStackCard || battleManager.isAttackCard)
                            {
                                yield return null;
                            }
                        }
                    }
                }
            }
        }
    }

    // このカード用のチェインアビリティを発動
    public void CheckThisChainAbility(CardController cardController, ChainAbility.ChainTiming.ChainTimingType targetChainTiming)
    {
        for (int i = 0; i < cardController.model.chainAbilities.Count; i++)
        {
            ChainAbility chainAbility = cardController.model.chainAbilities[i];
            if (chainAbility.chainTiming.chainTargetType == ChainAbility.ChainTiming.ChainTargetType.THIS && chainAbility.chainTiming.chainTimingType == targetChainTiming)
            {
                StackChainAbility(cardController, i, cardController.model);
            }
        }
    }

    // スタックに積んでおくチェインアビリティを発動
    private void StackChainAbility(CardController cardController, int chainNumber, CardModel chainModel)
    {
        // カードを生成してスタックの場に
        CardController copyCardController = battleManager.CreateCard(canvas, cardController.model.name, cardController.cardPlayer);
        // The copy starts where the field card is, anchored at the canvas's top-left point (0,1),
        // at three quarters scale.
        copyCardController.transform.position = cardController.transform.position;
        RectTransform rectTransform = copyCardController.GetComponent<RectTransform>();
        rectTransform.SetAnchorWithKeepingPosition(new Vector2(0f, 1f), new Vector2(0f, 1f));
        rectTransform.localScale = new Vector2(0.75f, 0.75f);
        copyCardController.stackExecutionType = StackExecutionType.Chain;
        copyCardController.chainAbilityNumber = chainNumber;
        copyCardController.thisFieldCard = cardController;
        copyCardController.chainModel = chainModel;
        copyCardController.move.GoToStack();
        StackManager.instance.StackExecution();
    }

    /// <summary>
    /// Replaces each {NAME} placeholder with the current calc_* value and passes the text to
    /// CalculationManager, then parses its result as an int. For example, "{THIS_ATTACK}+1" with
    /// calc_this_attack 3 is passed on as "3+1". Names that are not recognised stay in the text.
    /// int.Parse throws if the result is not a whole number, so callers check for an empty formula
    /// before calling.
    /// </summary>
    public int Calculation(string formula)
    {
        formula = formula.Replace("{SELECT_COST}", calc_select_cost.ToString());
        formula = formula.Replace("{SELECT_ATTACK}", calc_select_attack.ToString());
        formula = formula.Replace("{SELECT_HEALTH}", calc_select_health.ToString());
        formula = formula.Replace("{THIS_COST}", calc_this_cost.ToString());
        formula = formula.Replace("{THIS_ATTACK}", calc_this_attack.ToString());
        formula = formula.Replace("{THIS_HEALTH}", calc_this_health.ToString());
        formula = formula.Replace("{CHAIN_COST}", calc_chain_cost.ToString());
        formula = formula.Replace("{CHAIN_ATTACK}", calc_chain_attack.ToString());
        formula = formula.Replace("{CHAIN_HEALTH}", calc_chain_health.ToString());
        formula = formula.Replace("{SACRIFICE_COST}", calc_sacrifice_cost.ToString());
        formula = formula.Replace("{SACRIFICE_ATTACK}", calc_sacrifice_attack.ToString());
        formula = formula.Replace("{SACRIFICE_HEALTH}", calc_sacrifice_health.ToString());
        return int.Parse(CalculationManager.Calculation(formula));
    }
}
