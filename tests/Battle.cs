using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>An AI battle from the menu, set up through BattleManager's own card creation.</summary>
static class Battle
{
    public static BattleManager B => BattleManager.instance;

    /// <summary>From a new game's menu: AI battle with 40 copies of each side's card, up to 1P's main phase.</summary>
    public static void Start(string card1P = "大地の恵み", string card2P = "騎士団長")
    {
        Game.NewGame();
        GameManager.instance.deck_1P = Enumerable.Repeat(card1P, 40).ToList();
        Game.Click("Canvas/AIButton");
        GameManager.instance.deck_2P = Enumerable.Repeat(card2P, 40).ToList();
        Game.WaitFor("BattleScene");
        UntilMain();
        B.playerData_1P.maxCost = B.playerData_1P.cost = 10;
    }

    public static void UntilMain()
    {
        for (int i = 0; i < 3600 && !(B.gamePhase == BattleManager.GamePhase.Main_1P && !B.isStackCard && !B.isAttackCard); i++) Game.Frames(1);
        Assert.Equal(BattleManager.GamePhase.Main_1P, B.gamePhase);
    }

    /// <summary>Runs frames until the stack and attacks are done (or 10 s pass: a choice is awaited).</summary>
    public static void Settle()
    {
        Game.Frames(2);
        for (int i = 0; i < 600 && (B.isStackCard || B.isAttackCard); i++) Game.Frames(1);
        Game.Seconds(0.3f);
    }

    public static CardController InHand(string name)
    {
        CardController card = B.CreateCard(B.transform_1P_Hand, name, CardPlayer._1P);
        Game.Frames(1);
        return card;
    }

    public static CardController OnField(string name, CardPlayer player = CardPlayer._1P, int act = 1)
    {
        CardController card = B.CreateCard(player == CardPlayer._1P ? B.transform_1P_Field : B.transform_2P_Field, name, player);
        card.model.act = act;
        Game.Frames(1);
        return card;
    }

    /// <summary>Plays a hand card by dragging it up.</summary>
    public static void Play(CardController card)
    {
        Assert.True(Pointer.Drag(card.gameObject, null, new Vector2(640, 400)));
        Settle();
    }

    /// <summary>Drags a field card onto a target card (or at the enemy avatar when target is null).</summary>
    public static void Attack(CardController attacker, CardController target)
    {
        Pointer.Drag(attacker.gameObject, target?.gameObject, new Vector2(640, 500));
        Settle();
    }

    public static void Click(CardController card)
    {
        Pointer.Click(card.gameObject);
        Game.Frames(2);
    }

    public static List<string> Names(Transform zone) => zone.Cast<Transform>().Select(t => t.name).ToList();
    public static bool Gone(CardController card) => card == null || card.isDestroyed;
}
