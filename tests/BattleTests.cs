/*
 * Tests one battle job each: turn flow, paying, combat order, abilities, chains, sacrifice, a
 * campaign win, surrender and the AI's turn. Most go through Battle's helpers, so they begin in
 * 1P's main phase with 10 cost. Actions are simulated clicks and drags, and frame or game-second
 * waits let delayed effects and scene fades finish before state is read. The campaign test reaches
 * its battle through CampaignScene instead of Battle.Start. Two tests end by checking
 * Engine.Errors, so a flow that breaks quietly still fails.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Battle;

/// <summary>One test a battle job: turn flow, play, attack, abilities, chains, sacrifice, end, the AI.</summary>
public class BattleTests
{
    [Fact]
    public void TurnFlowDealsDrawsRefreshesAndDiscardsDownToSix()
    {
        Start();
        // By 1P's first main phase, 1P holds 5 cards and 2P holds 4.
        Assert.Equal(5, B.transform_1P_Hand.childCount);
        Assert.Equal(4, B.transform_2P_Hand.childCount);
        // A card at act 0 is checked after the turn comes back, to show it refreshed to 1.
        CardController resting = OnField("ゴースト", act: 0);
        for (int i = 0; i < 3; i++) InHand("ゴースト");
        // Three cards are added to each hand, making 8 for 1P and 7 for 2P.
        for (int i = 0; i < 3; i++) B.CreateCard(B.transform_2P_Hand, "騎士団長", CardPlayer._2P);

        // Ending the turn with 8 cards opens the trash button. Each click discards the selected
        // card, and the button stays open until the hand is down to 6.
        Game.Click("Canvas/TurnEndButton");
        Game.Frames(2);
        Assert.True(Game.Find("Canvas/TrashButton").activeSelf);
        Click(B.transform_1P_Hand.GetChild(0).GetComponent<CardController>());
        Game.Click("Canvas/TrashButton");
        Assert.True(Game.Find("Canvas/TrashButton").activeSelf);
        Click(B.transform_1P_Hand.GetChild(1).GetComponent<CardController>());
        Game.Click("Canvas/TrashButton");
        Game.Seconds(1);
        // Two discards take 8 to 6 and put both cards in the trash.
        Assert.Equal(6, B.transform_1P_Hand.childCount);
        Assert.Equal(2, B.playerData_1P.trash.Count);

        UntilMain();
        // After 2P's turn, its maxCost is 1 and its hand 6.
        Assert.Equal(1, B.playerData_2P.maxCost);
        Assert.Equal(6, B.transform_2P_Hand.childCount);
        // 1P keeps the maxCost of 10 that Start set, and its hand of 6 gains one draw, to 7.
        Assert.Equal(10, B.playerData_1P.maxCost);
        Assert.Equal(1, resting.model.act);
        Assert.Equal(7, B.transform_1P_Hand.childCount);
    }

    [Fact]
    public void PlayingPaysManaSummonsAndResolvesSpellsToTheTrash()
    {
        Start();
        Play(InHand("ミニレックス"));
        Assert.Contains("ミニレックス", Names(B.transform_1P_Field));
        // The rex takes cost from 10 to 7.
        Assert.Equal(7, B.playerData_1P.cost);

        int hand = B.transform_1P_Hand.childCount;
        Play(InHand("未来予知"));
        // The spell draws two, goes to the trash alone and takes cost from 7 to 5.
        Assert.Equal(hand + 2, B.transform_1P_Hand.childCount);
        Assert.Equal(new[] { "未来予知" }, B.playerData_1P.trash);
        Assert.Equal(5, B.playerData_1P.cost);

        // With cost cut to 2, the rex that cost 3 must stay in hand even though the drag itself
        // succeeds.
        B.playerData_1P.cost = 2;
        CardController tooDear = InHand("ミニレックス");
        Play(tooDear);
        Assert.Equal(B.transform_1P_Hand, tooDear.transform.parent);
    }

    [Fact]
    public void AttacksMustTakeTheGuardianFirstThenTheAvatarWhenTheFieldIsEmpty()
    {
        Start();
        CardController rex = OnField("ミニレックス");
        CardController ghost = OnField("ゴースト", CardPlayer._2P);
        CardController cat = OnField("ネムネムキャット", CardPlayer._2P);

        // While the cat stands, the attack on the ghost is expected to be refused: the ghost stays
        // at 1 health and the rex keeps its act.
        Attack(rex, ghost);
        Assert.Equal(1, ghost.model.health);
        Assert.Equal(1, rex.model.act);

        // Attacking the cat destroys it and leaves the rex at 1 health.
        Attack(rex, cat);
        Assert.True(Gone(cat));
        Assert.Equal(1, rex.model.health);

        // A fresh attacker kills the ghost, and 2P's avatar also drops from 20 to 19.
        Attack(OnField("月揺らしの狼"), ghost);
        Assert.True(Gone(ghost));
        Assert.Equal(20 - 1, B.playerData_2P.health);
        Game.Seconds(1);
        // With 2P's field empty, a targetless attack hits the avatar for 3, to 16; act is reset so
        // the rex can attack again.
        rex.model.act = 1;
        Attack(rex, null);
        Assert.Equal(20 - 1 - 3, B.playerData_2P.health);
        Assert.Equal(0, rex.transform.GetSiblingIndex());
    }

    [Fact]
    public void FieldAbilityPaysCostAndActThroughTheStack()
    {
        Start();
        CardController dwarf = OnField("奇術使いのドワーフ");
        B.CheckCanUse();
        int hand = B.transform_1P_Hand.childCount;

        Click(dwarf);
        // The ability pays 1 cost, spends the act and draws one card.
        Settle();

        Assert.Equal(9, B.playerData_1P.cost);
        Assert.Equal(0, dwarf.model.act);
        Assert.Equal(hand + 1, B.transform_1P_Hand.childCount);
        // A second click at act 0 must do nothing, so the hand size stays.
        Click(dwarf);
        Settle();
        Assert.Equal(hand + 1, B.transform_1P_Hand.childCount);
    }

    [Fact]
    public void ChainAbilitiesFireForThisCardAndForAllCards()
    {
        Start();
        B.playerData_1P.health = 10;
        // With the shop on the field, summoning the bee heals 1P from 10 to 12.
        OnField("カーヴ道具店");
        Play(InHand("ミツビー"));
        Game.Seconds(2);
        Assert.Equal(12, B.playerData_1P.health);

        OnField("弔いの鐘");
        CardController rabbit = OnField("気まぐれウサギ");
        OnField("弔いの鐘");
        int hand = B.transform_1P_Hand.childCount;
        // The rabbit is destroyed directly between two bells, and three cards must reach the hand
        // once the chain has run for three seconds.
        rabbit.Destroy();
        Settle();
        Game.Seconds(3);
        Assert.Equal(hand + 3, B.transform_1P_Hand.childCount);

        // With the flag out, each avatar attack is expected to cost 2P 1: first 20 to 19, then to
        // 17 after the squire's attack.
        OnField("軍旗");
        Attack(OnField("ゴースト"), null);
        Game.Seconds(2);
        Assert.Equal(20 - 1, B.playerData_2P.health);
        Attack(OnField("見習い騎士"), null);
        Game.Seconds(2);
        Assert.Equal(20 - 1 - 1 - 1, B.playerData_2P.health);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SacrificesAreChosenFromTheFieldAndFromTheHand()
    {
        Start();
        CardController squire = OnField("見習い騎士");
        Play(InHand("騎士団長"));
        // Playing the captain with a squire on the field opens the sacrifice button.
        Assert.True(Game.Find("Canvas/SacrificeButton").activeSelf);
        Click(squire);
        Game.Click("Canvas/SacrificeButton");
        Settle();
        Game.Seconds(2);
        Assert.True(Gone(squire));
        CardController captain = B.transform_1P_Field.Cast<Transform>().Select(t => t.GetComponent<CardController>()).First(c => c.model.name == "騎士団長");
        // After the squire is sacrificed, the summoned captain's attack is expected to be 5 + 1 =
        // 6.
        Assert.Equal(5 + 1, captain.model.attack);

        // This time the fodder is in hand; clicking it picks it, it ends in the trash and the
        // knight takes the field.
        CardController fodder = InHand("ゴースト");
        Play(InHand("殉教の騎士"));
        Click(fodder);
        Game.Click("Canvas/SacrificeButton");
        Settle();
        Assert.Contains("ゴースト", B.playerData_1P.trash);
        Assert.Contains("殉教の騎士", Names(B.transform_1P_Field));
    }

    [Fact]
    public void CampaignWinPaysTheRewardAndReturnsToTheMap()
    {
        // Built without Battle.Start, because the battle must come from the campaign map's entry
        // #7.
        Game.NewGame();
        GameManager.instance.deck_1P = Enumerable.Repeat("ゴースト", 40).ToList();
        Game.Click("Canvas/CampaignButton");
        Game.WaitFor("CampaignScene");
        Game.Click("Canvas/CampaignList/#7");
        Game.Click("Canvas/Entry/BattleButton");
        Game.WaitFor("BattleScene");
        UntilMain();
        // 2P's remaining deck plus its hand, both sorted, must equal the sorted deck of campaign
        // database entry 1.
        var entry = DatabaseManager.instance.GetCampaignDatabase()[1].deck.Select(c => c.name).OrderBy(n => n);
        Assert.Equal(entry, B.playerData_2P.deck.Concat(Names(B.transform_2P_Hand)).OrderBy(n => n));
        // The 2P field is cleared and its health cut to 2, so one avatar attack by the rex wins.
        foreach (Transform card in B.transform_2P_Field) Object.Destroy(card.gameObject);
        Game.Frames(1);
        B.playerData_2P.health = 2;
        Attack(OnField("ミニレックス"), null);
        Game.Seconds(3);
        Assert.Equal(1f, Game.Find("Canvas/WinnerPanel").GetComponent<CanvasGroup>().alpha);

        Input.PressButton(0);
        Game.WaitFor("CampaignScene");
        // Against new-game values of 0 money and 5 packs, the win gives 1000 money and one pack,
        // marks one campaign cleared and grows the list to 12 entries.
        Assert.Equal(1000, GameManager.instance.money);
        Assert.Equal(6, GameManager.instance.packNumber["騎士団"]);
        Assert.Equal(1, GameManager.instance.clearCampaign);
        Assert.Equal(12, Game.Find("Canvas/CampaignList").transform.childCount);
    }

    [Fact]
    public void SurrenderLosesAndAnAIBattleReturnsToTheMenuWithNoReward()
    {
        Start();
        Game.Click("Canvas/SettingsButton");
        Game.Click("Canvas/SettingsPanel/BackButton");
        // Back from settings must hide the panel before the surrender path is tried.
        Assert.False(Game.Find("Canvas/SettingsPanel").activeSelf);
        Game.Click("Canvas/SettingsButton");
        Game.Click("Canvas/SettingsPanel/SurrenderButton");
        Game.Seconds(2);
        Assert.Equal(1f, Game.Find("Canvas/LoserPanel").GetComponent<CanvasGroup>().alpha);

        Input.PressButton(0);
        Game.WaitFor("MenuScene");
        // An AI battle returns to MenuScene with money and packs at their new-game values.
        Assert.Equal(0, GameManager.instance.money);
        Assert.Equal(5, GameManager.instance.packNumber["騎士団"]);

        // With 1P's deck emptied, a new AI battle must end in a loss without input and log no
        // errors.
        GameManager.instance.deck_1P.Clear();
        Game.Click("Canvas/AIButton");
        Game.WaitFor("BattleScene");
        Game.Until(() => Game.Find("Canvas/LoserPanel").GetComponent<CanvasGroup>().alpha == 1f);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheAIPlaysByCostUsesAbilitiesAndAttacksTheGuardianFirst()
    {
        // 2P plays from a deck of rex only, with maxCost 6 and two resting field cards.
        Start(card2P: "ミニレックス");
        CardController ghost = OnField("ゴースト");
        CardController cat = OnField("ネムネムキャット");
        CardController dwarf = OnField("奇術使いのドワーフ", CardPlayer._2P, act: 0);
        CardController rider = OnField("突撃騎兵", CardPlayer._2P, act: 0);
        B.playerData_2P.maxCost = 6;

        Game.Click("Canvas/TurnEndButton");
        UntilMain();

        // After its turn the AI has summoned two rex and left the dwarf at act 0, and it has
        // killed the cat and lost the rider, while the ghost survives.
        Assert.Equal(2, Names(B.transform_2P_Field).Count(n => n == "ミニレックス"));
        Assert.Equal(0, dwarf.model.act);
        Assert.Equal(4, B.transform_2P_Hand.childCount);
        Assert.True(Gone(cat));
        Assert.True(Gone(rider));
        Assert.False(Gone(ghost));

        // With the ghost at 0 health, the next AI turn must hand back 1P's main phase within 20 s
        // of real time. UntilMain runs on a task, so a hang fails instead of blocking.
        ghost.model.health = 0;
        Game.Frames(1);
        Game.Click("Canvas/TurnEndButton");
        var turn = System.Threading.Tasks.Task.Run(UntilMain);
        Assert.True(turn.Wait(20000));
    }
}
