/*
 * Each test opens an AI battle with Battle.Start, which ends in 1P's main phase with 10 cost. It
 * then places cards straight into a hand or field, acts through simulated clicks and drags, and
 * checks health, cost, act and zones. Play and Attack wait in Settle for the stack and attacks to
 * clear, so the asserts read resolved state; slower effects get extra game seconds.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Battle;

/// <summary>The abilities' parts and the combat keywords, which fail quietly when broken.</summary>
public class BattleRuleTests
{
    [Fact]
    public void FieldSelectTakesCardsWithTheSelectButtonButNeverAHexproofEnemy()
    {
        Start();
        CardController ghost = OnField("ゴースト", CardPlayer._2P);
        CardController cat = OnField("ネムネムキャット", CardPlayer._2P);
        Play(InHand("的確な判断"));
        // Playing the spell opens the field-select button, whose label says one card may be taken.
        Assert.True(Game.Find("Canvas/FieldSelectButton").activeSelf);
        Assert.Equal("SELECT (1)", Game.Find("Canvas/FieldSelectButton/Text").GetComponent<UnityEngine.UI.Text>().text);

        Click(ghost);
        Click(cat);
        // Of the two clicked cards, only the second may become selected.
        Assert.False(ghost.isSelected);
        Assert.True(cat.isSelected);
        Game.Click("Canvas/FieldSelectButton");
        Settle();

        Assert.True(Gone(cat));
        Assert.False(Gone(ghost));
        // The button hides again once the choice is spent.
        Assert.False(Game.Find("Canvas/FieldSelectButton").activeSelf);
    }

    [Fact]
    public void SearchPanelMovesTheChosenDeckCardToTheHand()
    {
        Start();
        CardController book = OnField("魔術経典");
        B.CheckCanUse();
        // Counts are taken before the ability so the hand gain and deck loss are checked as
        // relative changes; the panel must list every deck card.
        int hand = B.transform_1P_Hand.childCount, deck = B.playerData_1P.deck.Count;
        Click(book);
        Game.Until(() => B.searchPanel.activeSelf);
        Assert.Equal(deck, Game.Find("Canvas/SearchPanel/SourceCards").transform.childCount);

        Pointer.Drag(Game.Find("Canvas/SearchPanel/SourceCards/#0"), null, new Vector2(640, 100));
        Assert.Equal(1, Game.Find("Canvas/SearchPanel/DestinationCards").transform.childCount);
        Game.Click("Canvas/SearchPanel/SelectButton");
        Settle();

        Assert.False(B.searchPanel.activeSelf);
        Assert.Equal(hand + 1, B.transform_1P_Hand.childCount);
        Assert.Equal(deck - 1, B.playerData_1P.deck.Count);

        // With the deck emptied, a second search card must still open the panel: the empty-deck
        // case.
        B.playerData_1P.deck.Clear();
        Play(InHand("墓守の梟"));
        Assert.True(B.searchPanel.activeSelf);
    }

    [Fact]
    public void TokensAvatarBuffsAndFormulas()
    {
        Start();
        Play(InHand("従者を呼ぶ角笛"));
        Assert.Equal(2, Names(B.transform_1P_Field).Count(n => n == "従者トークン"));

        OnField("秘匿されたシンボル");
        B.playerData_1P.health = 10;
        Play(InHand("大地の恵み"));
        Game.Seconds(2);
        Assert.Equal(13, B.playerData_1P.health);
        // Health goes from 10 to 13. The expected cost is written by its terms: 10 - 2 - 1 + 1 =
        // 8.
        Assert.Equal(10 - 2 - 1 + 1, B.playerData_1P.cost);

        CardController ape = OnField("懇篤な類人猿", CardPlayer._2P);
        CardController archer = OnField("見張りの弓兵");
        B.CheckCanUse();
        Click(archer);
        Game.Until(() => Game.Find("Canvas/FieldSelectButton").activeSelf);
        Click(ape);
        Game.Click("Canvas/FieldSelectButton");
        Settle();
        // The archer's ability takes the ape from 5 to 3 and cost from 8 to 6.
        Assert.Equal(5 - 2, ape.model.health);
        Assert.Equal(8 - 2, B.playerData_1P.cost);
    }

    [Fact]
    public void AbilityWithASacrificeUsesTheSacrificesAttack()
    {
        Start();
        CardController fort = OnField("騎士団の砦");
        CardController rider = OnField("突撃騎兵");
        B.CheckCanUse();
        Click(fort);
        Game.Until(() => Game.Find("Canvas/SacrificeButton").activeSelf);
        Click(rider);
        Game.Click("Canvas/SacrificeButton");
        Settle();
        Game.Seconds(1);
        Assert.True(Gone(rider));
        // 2P's avatar falls from 20 by 3 + 1 = 4, to 16.
        Assert.Equal(20 - (3 + 1), B.playerData_2P.health);
    }

    [Fact]
    public void ArmorLowersDamageAndTheTargetHitsBack()
    {
        Start();
        CardController rex = OnField("ミニレックス");
        CardController knight = OnField("盾の騎士", CardPlayer._2P);
        Attack(rex, knight);
        // The knight at 5 takes 3 - 1 = 2 and ends at 3, and the rex at 2 ends at 1 from the hit
        // back.
        Assert.Equal(5 - (3 - 1), knight.model.health);
        Assert.Equal(2 - 1, rex.model.health);
    }

    [Fact]
    public void DeathtouchKillsWhenAttackingAndWhenAttacked()
    {
        Start();
        CardController frog = OnField("雷光蛙");
        CardController ape = OnField("懇篤な類人猿", CardPlayer._2P);
        Attack(frog, ape);
        Assert.True(Gone(ape));

        CardController rex = OnField("ミニレックス");
        CardController enemyFrog = OnField("雷光蛙", CardPlayer._2P);
        Attack(rex, enemyFrog);
        Assert.True(Gone(rex));
        Assert.True(Gone(enemyFrog));
        // After both die, no attack may stay pending and the turn-end button must be shown.
        Assert.False(B.isAttackCard);
        Assert.True(Game.Find("Canvas/TurnEndButton").activeSelf);

        CardController thief = OnField("懇篤な類人猿");
        Attack(thief, OnField("雷光蛙", CardPlayer._2P));
        Assert.True(Gone(thief));
        // The thief is gone, yet its model holds 5 - 2 = 3 health, so the kill came from the
        // keyword and not from damage.
        Assert.Equal(5 - 2, thief.model.health);
    }

    [Fact]
    public void TrampleSendsTheOverflowToTheAvatar()
    {
        Start();
        Attack(OnField("ミニレックス"), OnField("ゴースト", CardPlayer._2P));
        // The overflow of 2 takes 2P's avatar from 20 to 18.
        Assert.Equal(20 - 2, B.playerData_2P.health);
    }

    [Fact]
    public void LifestealHealsTheSurvivor()
    {
        Start();
        CardController ape = OnField("懇篤な類人猿");
        Attack(ape, OnField("ミツビー", CardPlayer._2P));
        // The ape at 5 loses 1 and heals 2, ending at 6.
        Assert.Equal(5 - 1 + 2, ape.model.health);
        // act is set back to 1 so the ape may attack a second time this turn.
        ape.model.act = 1;
        Attack(ape, null);
        // The health label is read here: the avatar hit heals 2 more, taking 6 to 8.
        Assert.Equal("8", ape.transform.Find("Front/Health").GetComponent<UnityEngine.UI.Text>().text);
    }

    [Fact]
    public void BoundCardsCannotAttackAndHasteCardsAttackAtOnce()
    {
        Start();
        CardController ghost = OnField("ゴースト", CardPlayer._2P);
        CardController bear = OnField("冬眠する熊");
        Attack(bear, ghost);
        // The bound bear's drag does nothing: its act stays 1 and the ghost lives.
        Assert.Equal(1, bear.model.act);
        Assert.False(Gone(ghost));

        CardController rider = InHand("突撃騎兵");
        Play(rider);
        CardController summoned = B.transform_1P_Field.Cast<Transform>().Select(t => t.GetComponent<CardController>()).Last(c => c.model.name == "突撃騎兵");
        // The summoned card enters with act 1 and kills the ghost in the same turn.
        Assert.Equal(1, summoned.model.act);
        Attack(summoned, ghost);
        Assert.True(Gone(ghost));
    }
}
