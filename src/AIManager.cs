/*
 * Plays the second player's turn automatically as a Unity singleton. Main_AI plays hand cards from
 * the highest affordable cost downward, then uses field abilities, then attacks. The other
 * coroutines answer the prompts that abilities, sacrifices and the end of turn raise: they set
 * CardController.isSelected on chosen cards and then yield to AbilityManager or SacrificeManager
 * to act on them. Every phase polls BattleManager's isStackCard and isAttackCard flags each frame,
 * so it waits for the previous effect or attack to finish before acting again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using static Ability.SearchCard;

public class AIManager : MonoBehaviour
{
    /// <summary>
    /// Awake keeps the first instance and destroys the whole GameObject of any later duplicate.
    /// </summary>
    public static AIManager instance;
    BattleManager battleManager;
    AbilityManager abilityManager;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
            Destroy(gameObject);
    }

    /// <summary>
    /// The other managers are read here rather than in Awake so that their own Awake has already
    /// set their instance; a coroutine started before Start would find these fields null.
    /// </summary>
    private void Start()
    {
        battleManager = BattleManager.instance;
        abilityManager = AbilityManager.instance;
    }

    public IEnumerator Main_AI()
    {
        //カードの配置
        yield return new WaitForSeconds(0.5f);
        //コストの多い順番に配置
        int cost = battleManager.playerData_2P.cost;
        // Costs are tried from the current cost down to 0, and the loop stops once no cost
        // remains, so the most expensive playable card goes first.
        for (int i = cost; i >= 0 && battleManager.playerData_2P.cost > 0; i--)
        {
            // Waits until no stack resolution or attack is in progress before reading the hand
            // again.
            while (battleManager.isStackCard || battleManager.isAttackCard)
                yield return null;
            foreach (Transform hand in battleManager.transform_2P_Hand)
            {
                CardController cardController = hand.GetComponent<CardController>();

                //コストが一致しているかチェック
                if (cardController.model.cost == i)
                {
                    //場に配置できるかチェック
                    if (battleManager.GetCanUseCard(cardController.model, CardPlayer._2P))
                    {
                        // The execution type is set before GoToStack so that the stack handles the
                        // card as played from hand.
                        cardController.stackExecutionType = StackExecutionType.UseHand;
                        cardController.move.GoToStack();
                        //配置に成功した場合
                        //演出を待ってから再度検索
                        while (battleManager.isStackCard || battleManager.isAttackCard)
                            yield return null;
                        // Restarts the cost search from the new remaining cost: with 2 cost left,
                        // i becomes 3 and the loop's i-- resumes at 2. The break leaves the
                        // foreach because the hand's children have just changed.
                        i = battleManager.playerData_2P.cost + 1;
                        break;
                    }
                }
            }

        }

        //特殊能力の使用

        yield return new WaitForSeconds(0.4f);
        // The loop indexes the field instead of using foreach because abilities can add or remove
        // field cards while it runs.
        for (int i = 0; i < battleManager.transform_2P_Field.childCount; i++)
        {
            while (battleManager.isStackCard || battleManager.isAttackCard)
                yield return null;
            // The field may have shrunk during the wait above, so the index is checked again.
            if (i >= battleManager.transform_2P_Field.childCount)
                break;
            CardController cardController = battleManager.transform_2P_Field.GetChild(i).GetComponent<CardController>();
            CardModel card = cardController.model;
            // A card is considered only while it has act left. It uses its ability only if the
            // ability is usable, affordable in both cost and act, and its sacrifice can be met.
            if (card.act > 0)
            {
                bool isUse = true;
                if (!card.useAbility.isCanUse)
                    isUse = false;
                if (card.useAbility.cost > battleManager.playerData_2P.cost)
                    isUse = false;
                if (card.useAbility.act > card.act)
                    isUse = false;
                if (!SacrificeManager.instance.CheckCanSacrifice(card.useAbility.sacrifice, card, CardPlayer._2P))
                    isUse = false;

                if (isUse)
                {
                    cardController.UseAbility();
                    // Stepping back one index checks the same slot again, so the card can use its
                    // ability again or the card that moved into its place gets checked.
                    i--;
                    while (battleManager.isStackCard || battleManager.isAttackCard)
                        yield return null;
                }
            }
        }

        //攻撃
        yield return new WaitForSeconds(0.4f);
        // Attack phase, which also indexes the field because attacks can destroy cards on either
        // side.
        for (int i = 0; i < battleManager.transform_2P_Field.childCount; i++)
        {
            while (battleManager.isStackCard || battleManager.isAttackCard)
                yield return null;
            // Once the index passes the last field card, the whole coroutine ends, since attacking
            // is the final phase.
            if (i >= battleManager.transform_2P_Field.childCount)
                yield break;
            Transform card = battleManager.transform_2P_Field.GetChild(i);
            CardModel cardModel = card.GetComponent<CardController>().model;

            // Only summons and tokens that still have act and are not bound attack.
            if (cardModel.act > 0 && !cardModel.parameter.bind)
            {
                if (cardModel.cardType == CardType.Summon ||
                   cardModel.cardType == CardType.Token)
                {
                    //相手のフィールドにモンスターがいない場合
                    if (battleManager.transform_1P_Field.childCount == 0)
                    {
                        //アバターを攻撃する
                        card.GetComponent<CardController>().AvatarAttack();

                        // The fixed 1.1 second wait covers the attack animation. The game-end
                        // check stops the turn as soon as an avatar or card loss ends the match.
                        yield return new WaitForSeconds(1.1f);
                        if (battleManager.IsGameEnd())
                            yield break;
                    }
                    else
                    {
                        // An attacker goes for the first living guardian on the enemy field.
                        bool isGuardianAlive = false;
                        foreach (Transform e_field_card in battleManager.transform_1P_Field)
                        {
                            if (e_field_card.GetComponent<CardController>().model.health > 0 &&
                                e_field_card.GetComponent<CardController>().model.parameter.guardian)
                            {
                                card.GetComponent<CardController>().Attack(e_field_card.GetComponent<CardController>());
                                yield return new WaitForSeconds(1.1f);
                                if (battleManager.IsGameEnd())
                                    yield break;
                                isGuardianAlive = true;
                                break;
                            }
                        }
                        //相手がガードを持っているなら攻撃しない
                        if (!isGuardianAlive)
                        {
                            // With no living guardian, the attacker targets the first living enemy
                            // card.
                            bool isAttack = false;
                            foreach (Transform e_field_card in battleManager.transform_1P_Field)
                            {
                                if (e_field_card.GetComponent<CardController>().model.health > 0)
                                {
                                    card.GetComponent<CardController>().Attack(e_field_card.GetComponent<CardController>());
                                    yield return new WaitForSeconds(1.1f);
                                    if (battleManager.IsGameEnd())
                                        yield break;
                                    isAttack = true;
                                    break;
                                }
                            }
                            //攻撃できる相手がいなければ次のカードへ
                            if (!isAttack)
                                continue;
                        }
                    }
                    // Rechecks the same slot, so the card keeps attacking until its act or bind
                    // check fails or it leaves that slot.
                    i--;
                }
            }
        }
    }


    /// <summary>
    /// Resolves an ability's parts in a fixed order: field selection, draw, search, avatar buff,
    /// then token summon. The game-end check runs before each part, and a blank number string skips
    /// draw, search and token.
    /// </summary>
    public IEnumerator CheckAbility_AI(Ability ability, CardController thisCard = null)
    {
        if (!battleManager.IsGameEnd())
            if (ability.fieldSelect.isAll || ability.fieldSelect.isThis || ability.fieldSelect.number != "")
                yield return FieldSelect_AI(ability.fieldSelect, thisCard);
        if (!battleManager.IsGameEnd())
            if (ability.drawDeck.number != "")
                yield return battleManager.DrawCard_2P(abilityManager.Calculation(ability.drawDeck.number));
        if (!battleManager.IsGameEnd())
            if (ability.searchCard.number != "")
                yield return SearchDeck_AI(ability.searchCard);
        if (!battleManager.IsGameEnd())
            yield return abilityManager.AvatarBuff(ability.avatarBuff, CardPlayer._2P);
        if (!battleManager.IsGameEnd())
            if (ability.samonToken.number != "")
                yield return abilityManager.SamonToken(ability.samonToken, CardPlayer._2P);

        battleManager.IsGameEnd();
    }

    /// <summary>
    /// Gathers up to Calculation(number) matching card names from the source location, then hands
    /// the list to AbilityManager to move them to the destination.
    /// </summary>
    public IEnumerator SearchDeck_AI(Ability.SearchCard searchCard)
    {
        yield return new WaitForSeconds(0.4f);

        List<string> selectCards = new List<string>();
        int selectCardCount = abilityManager.Calculation(searchCard.number);

        //サーチ対象のカードを探す
        if (searchCard.sourceLocation == SearchLocation.Deck)
        {
            // The deck holds card-database keys and is scanned from its last index backward. If
            // fewer cards match than requested, only those found are moved.
            for (int i = battleManager.playerData_2P.deck.Count - 1; i >= 0; i--)
            {
                if (selectCards.Count >= selectCardCount)
                    break;

                CardEntiy searchCardData = DatabaseManager.instance.GetCardDatabase()[battleManager.playerData_2P.deck[i]];
                if (abilityManager.SearchCardIsMatch(searchCard, searchCardData))
                    selectCards.Add(searchCardData.name);
            }
        }
        else if (searchCard.sourceLocation == SearchLocation.Hand)
        {
            for (int i = battleManager.transform_2P_Hand.childCount - 1; i >= 0; i--)
            {
                if (selectCards.Count >= selectCardCount)
                    break;

                // Hand cards are looked up in the database by their model name, then matched the
                // same way as deck cards.
                string searchCardName = battleManager.transform_2P_Hand.GetChild(i).GetComponent<CardController>().model.name;
                CardEntiy searchCardData = DatabaseManager.instance.GetCardDatabase()[searchCardName];
                if (abilityManager.SearchCardIsMatch(searchCard, searchCardData))
                    selectCards.Add(searchCardData.name);
            }
        }
        else if (searchCard.sourceLocation == SearchLocation.Trash)
        {
            // The trash is scanned from its last index, like the deck.
            for (int i = battleManager.playerData_2P.trash.Count - 1; i >= 0; i--)
            {
                if (selectCards.Count >= selectCardCount)
                    break;

                CardEntiy searchCardData = DatabaseManager.instance.GetCardDatabase()[battleManager.playerData_2P.trash[i]];
                if (abilityManager.SearchCardIsMatch(searchCard, searchCardData))
                    selectCards.Add(searchCardData.name);
            }
        }

        //特定の場所に移動させる
        yield return abilityManager.SearchCard_Execution(CardPlayer._2P, searchCard.sourceLocation, 
            searchCard.destinationLocation, selectCards);
    }
    /// <summary>
    /// Marks the cards an ability targets, then lets AbilityManager apply the effect to the marked
    /// cards on both fields.
    /// </summary>
    public IEnumerator FieldSelect_AI(Ability.FieldSelect fieldSelect, CardController thisCard)
    {
        if (fieldSelect.isThis)
        {
            // isThis marks only the ability's own card, so thisCard must be non-null in that case.
            thisCard.isSelected = true;
        }
        else if (fieldSelect.isAll)
        {
            // isAll marks every matching card on each side that the ability names.
            if (fieldSelect.isMyField)
            {
                foreach (Transform field in battleManager.transform_2P_Field)
                {
                    if (abilityManager.FieldSelectMatch(fieldSelect, field.GetComponent<CardController>(), CardPlayer._2P))
                    {
                        field.GetComponent<CardController>().isSelected = true;
                    }
                }
            }
            if (fieldSelect.isEnemyField)
            {
                foreach (Transform field in battleManager.transform_1P_Field)
                {
                    if (abilityManager.FieldSelectMatch(fieldSelect, field.GetComponent<CardController>(), CardPlayer._2P))
                    {
                        field.GetComponent<CardController>().isSelected = true;
                    }
                }
            }
            yield return new WaitForSeconds(0.2f);
        }
        else if (fieldSelect.number != "")
        {
            // With a count, the first matching cards are picked, own field before enemy field. For
            // example, with a count of 2, one own match and two enemy matches, the own card and
            // the first enemy card are picked.
            int count = 0;
            foreach (Transform field in battleManager.transform_2P_Field)
            {
                // Calculation is evaluated again on every iteration rather than once.
                if (count >= abilityManager.Calculation(fieldSelect.number))
                    break;
                CardController card = field.GetComponent<CardController>();
                if (abilityManager.FieldSelectMatch(fieldSelect, card, CardPlayer._2P))
                {
                    count++;
                    // The selection is toggled rather than set, so a card that was already marked
                    // becomes unmarked.
                    card.isSelected = !card.isSelected;
                }
            }
            foreach (Transform field in battleManager.transform_1P_Field)
            {
                if (count >= abilityManager.Calculation(fieldSelect.number))
                    break;
                CardController card = field.GetComponent<CardController>();
                if (abilityManager.FieldSelectMatch(fieldSelect, card, CardPlayer._2P))
                {
                    count++;
                    card.isSelected = !card.isSelected;
                }
            }
            yield return new WaitForSeconds(1f);
        }
        // The enemy field is processed before the AI's own field.
        yield return abilityManager.FieldSelectAbility(battleManager.transform_1P_Field, fieldSelect);
        yield return abilityManager.FieldSelectAbility(battleManager.transform_2P_Field, fieldSelect);
    }

    /// <summary>
    /// Meets a sacrifice cost by marking the first matching field cards up to fieldNumber and the
    /// first matching hand cards up to handNumber, then yields to SacrificeManager.Sacrifice. If
    /// fewer cards match, only those are marked.
    /// </summary>
    public IEnumerator Sacrifice_AI(Sacrifice sacrifice)
    {
        //生贄コストがない場合
        if (sacrifice.fieldNumber == 0 && sacrifice.handNumber == 0)
            yield break;

        if (sacrifice.fieldNumber > 0)
        {
            int checkCount = 0;
            Transform my_field = battleManager.transform_2P_Field;
            foreach (Transform card in my_field)
            {
                CardModel cardModel = card.GetComponent<CardController>().model;
                if (SacrificeManager.instance.MatchSacrifice(sacrifice, cardModel))
                {
                    card.GetComponent<CardController>().isSelected = true;
                    checkCount++;
                    //生贄にするカードが見つかった場合
                    if (checkCount >= sacrifice.fieldNumber)
                        break;
                }
            }
        }
        if (sacrifice.handNumber > 0)
        {
            int checkCount = 0;
            Transform my_hand = battleManager.transform_2P_Hand;
            foreach (Transform card in my_hand)
            {
                CardModel cardModel = card.GetComponent<CardController>().model;
                if (SacrificeManager.instance.MatchSacrifice(sacrifice, cardModel))
                {
                    card.GetComponent<CardController>().isSelected = true;
                    checkCount++;
                    //生贄にするカードが見つかった場合
                    if (checkCount >= sacrifice.handNumber)
                        break;
                }
            }
        }

        yield return SacrificeManager.instance.Sacrifice();
    }

    /// <summary>
    /// Trims the hand to six cards at the end of turn. With 8 cards in hand, removeCard is 2, so
    /// the first two hand children are marked before SacrificeManager.Sacrifice runs.
    /// </summary>
    public IEnumerator End_AI()
    {
        int removeCard = Mathf.Max(0, battleManager.transform_2P_Hand.childCount - 6);
        if (removeCard == 0)
            yield break;

        int checkCount = 0;
        Transform my_hand = battleManager.transform_2P_Hand;
        foreach (Transform card in my_hand)
        {
            card.GetComponent<CardController>().isSelected = true;
            checkCount++;
            //生贄にするカードが見つかった場合
            if (checkCount == removeCard)
                break;
        }
        yield return SacrificeManager.instance.Sacrifice();
    }

}
