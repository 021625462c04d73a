/*
 * Opens each menu scene from a new game and works its panels through clicks, typed InputField
 * text, wheel and key input. Results are read both from GameManager's data and from the shown UI
 * objects. Open chains NewGame, the menu button and the wait for the scene's fade, so every test
 * starts from a deleted save. Names lists a panel's child object names, and DeckNames reads each
 * deck row's Name text.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The deck, pack and campaign scenes from a new game's menu.</summary>
public class MenuSceneTests
{
    static GameManager Data => GameManager.instance;

    static void Open(string menuButton, string scene)
    {
        Game.NewGame();
        Game.Click("Canvas/" + menuButton);
        Game.WaitFor(scene);
    }

    static List<string> Names(string path) =>
        Game.Find(path).transform.Cast<Transform>().Select(t => t.name).ToList();

    static List<string> DeckNames() =>
        Game.Find("Canvas/DeckListPanel/DeckList").transform.Cast<Transform>().Select(t => t.Find("Name").GetComponent<Text>().text).ToList();

    [Fact]
    public void DecksAreCreatedCopiedRenamedAndDeletedButNeverTheLast()
    {
        Open("DeckButton", "DeckScene");
        Game.Click("Canvas/DeckListPanel/CreateButton");
        Game.Click("Canvas/DeckListPanel/CopyButton");
        // After create and copy, the list holds the starting deck, the new deck and a copy of the
        // starting deck, in that order.
        Assert.Equal(new[] { "デッキ1", "新しいデッキ", "デッキ1のコピー" }, DeckNames());

        Game.Click("Canvas/DeckListPanel/RenameButton");
        Game.Find("Canvas/RenamePanel/NameInput").GetComponent<InputField>().text = "新しいデッキ";
        Game.Click("Canvas/RenamePanel/OkButton");
        // A name already in use shows the error text, and an empty name keeps the panel open; only
        // an unused name closes it.
        Assert.True(Game.Find("Canvas/RenamePanel/ErrorText").GetComponent<CanvasGroup>().alpha > 0.5f);
        Game.Find("Canvas/RenamePanel/NameInput").GetComponent<InputField>().text = "";
        Game.Click("Canvas/RenamePanel/OkButton");
        Assert.True(Game.Find("Canvas/RenamePanel").activeSelf);
        Game.Find("Canvas/RenamePanel/NameInput").GetComponent<InputField>().text = "速攻デッキ";
        Game.Click("Canvas/RenamePanel/OkButton");
        Assert.False(Game.Find("Canvas/RenamePanel").activeSelf);
        // The rename also applies to the deck in use.
        Assert.Equal("速攻デッキ", Data.useDeckName);
        Assert.Contains("速攻デッキ", DeckNames());

        // Clicking row #1 makes the copy the deck in use.
        Game.Click("Canvas/DeckListPanel/DeckList/#1");
        Assert.Equal("デッキ1のコピー", Data.useDeckName);
        // Four deletes against three decks leave exactly one, so the last deck is never deleted.
        for (int i = 0; i < 4; i++) Game.Click("Canvas/DeckListPanel/DeleteButton");
        Assert.Single(Data.deckPreset);
        Assert.Single(DeckNames());
    }

    [Fact]
    public void EditAddsUpToTheCapRemovesAndSaves()
    {
        Open("DeckButton", "DeckScene");
        Game.Click("Canvas/DeckListPanel/EditButton");
        // Five ghost and three squirrel right clicks, then one on the deck's ghost row, must leave
        // 5 cards in total. They are saved as 3 and 2 and labelled x3 and x2.
        for (int i = 0; i < 5; i++) Game.Click("Canvas/DeckEditPanel/EditCardList/ゴースト", right: true);
        for (int i = 0; i < 3; i++) Game.Click("Canvas/DeckEditPanel/EditCardList/双子の栗鼠", right: true);
        Game.Click("Canvas/DeckEditPanel/EditUseCard/ゴースト", right: true);
        Assert.Equal("3", Game.Find("Canvas/DeckEditPanel/Detail/UseNumber").GetComponent<Text>().text);
        Assert.Equal("5", Game.Find("Canvas/DeckEditPanel/Overview/TotalNumber").GetComponent<Text>().text);
        Game.Click("Canvas/DeckEditPanel/SaveButton");

        Assert.Equal(3, Data.deck_1P.Count(c => c == "ゴースト"));
        Assert.Equal(2, Data.deck_1P.Count(c => c == "双子の栗鼠"));
        Assert.Equal(1f, Game.Find("Canvas/DeckListPanel").GetComponent<CanvasGroup>().alpha);
        var labels = Game.Find("Canvas/DeckListPanel/LabelList").transform.Cast<Transform>()
            .ToDictionary(t => t.Find("Name").GetComponent<Text>().text, t => t.Find("Number").GetComponent<Text>().text);
        Assert.Equal("x3", labels["ゴースト"]);
        Assert.Equal("x2", labels["双子の栗鼠"]);
    }

    [Fact]
    public void OwnedCardsTurnPagesByButtonAndWheel()
    {
        Open("DeckButton", "DeckScene");
        // With isDebug on, the C key is pressed before editing, and the editor then shows two
        // pages.
        Data.isDebug = true;
        Input.PressKey(KeyCode.C);
        Game.Frames(1);
        Game.Click("Canvas/DeckListPanel/EditButton");
        Assert.Equal(2, Game.Find("Canvas/DeckEditPanel/PagePanel").transform.childCount);
        List<string> first = Names("Canvas/DeckEditPanel/EditCardList");
        // The first page holds 21 cards, and the second holds the rest of cardNumber with no
        // overlap.
        Assert.Equal(21, first.Count);

        Game.Click("Canvas/DeckEditPanel/NextPageButton");
        List<string> second = Names("Canvas/DeckEditPanel/EditCardList");
        Assert.Equal(Data.cardNumber.Count - 21, second.Count);
        Assert.Empty(second.Intersect(first));
        // A positive wheel value over the hovered list must bring back exactly the first page.
        UnityEngine.EventSystems.Pointer.Hover(Game.Find("Canvas/DeckEditPanel/EditCardList"));
        Input.Scroll(0.1f);
        Game.Frames(2);
        Assert.Equal(first, Names("Canvas/DeckEditPanel/EditCardList"));
    }

    [Fact]
    public void SortFiltersByTypeNameAndKeyword()
    {
        Open("DeckButton", "DeckScene");
        Game.Click("Canvas/DeckListPanel/EditButton");
        Game.Click("Canvas/DeckEditPanel/SortButton");
        // The type and parameter filters take effect when the panel closes.
        Game.Click("Canvas/SortPanel/TypeMagic");
        Game.Click("Canvas/SortPanel/Parameter/Parameter5");
        Game.Click("Canvas/SortPanel/CloseButton");
        List<string> shown = Names("Canvas/DeckEditPanel/EditCardList");
        Assert.DoesNotContain("未来予知", shown);
        Assert.DoesNotContain("ネムネムキャット", shown);
        Assert.Contains("ゴースト", shown);

        Game.Click("Canvas/DeckEditPanel/SortButton");
        // A name filter of ウサギ leaves only 気まぐれウサギ.
        Game.Find("Canvas/SortPanel/NameInput").GetComponent<InputField>().text = "ウサギ";
        Game.Click("Canvas/SortPanel/CloseButton");
        Assert.Equal(new[] { "気まぐれウサギ" }, Names("Canvas/DeckEditPanel/EditCardList"));
    }

    /// <summary>
    /// Sums the counts of every owned card, so opening a pack shows as +5.
    /// </summary>
    static int Owned() => Data.cardNumber.Values.Sum();

    [Fact]
    public void PacksOpenWithAnOwnedPackOrMoneyAndAreRefusedWithNeither()
    {
        Open("PackButton", "PackScene");
        int before = Owned();
        // A new game owns 5 of pack #1, so buying uses one, leaving 4, and shows five face-down
        // cards that hovering turns face-up.
        Game.Click("Canvas/PackList/#1/BuyButton");
        Game.Seconds(1);
        Assert.Equal(4, Data.packNumber["騎士団"]);
        Assert.Equal(before + 5, Owned());
        Transform panel = Game.Find("Canvas/CardPanel").transform;
        Assert.Equal(5, panel.childCount);
        Assert.All(panel.Cast<Transform>(), card => Assert.True(card.GetComponent<CardController>().isBack));
        foreach (Transform card in panel) UnityEngine.EventSystems.Pointer.Hover(card.gameObject);
        Assert.All(panel.Cast<Transform>(), card => Assert.False(card.GetComponent<CardController>().isBack));
        // A click hides the card panel, and the button shows the 4 packs left.
        Input.PressButton(0);
        Game.Seconds(1);
        Assert.Equal(0f, Game.Find("Canvas/CardPanel").GetComponent<CanvasGroup>().alpha);
        Assert.Equal("所持数 4", Game.Find("Canvas/PackList/#1/BuyButton/Text").GetComponent<Text>().text);

        // With no packs and 700 money, the button shows a price of 500, and buying leaves 200.
        Data.packNumber["騎士団"] = 0;
        Data.money = 700;
        Game.Frames(1);
        Assert.Equal("購入 500", Game.Find("Canvas/PackList/#1/BuyButton/Text").GetComponent<Text>().text);
        Game.Click("Canvas/PackList/#1/BuyButton");
        Assert.Equal(200, Data.money);
        Game.Seconds(1);
        Input.PressButton(0);
        Game.Seconds(1);

        // With 200 money and no packs, the purchase is refused: money and owned cards stay the
        // same.
        before = Owned();
        Game.Click("Canvas/PackList/#1/BuyButton");
        Assert.Equal(200, Data.money);
        Assert.Equal(before, Owned());
    }

    [Fact]
    public void CampaignEntryNeedsAFortyCardDeckAndGivesTheEntrysDeckToTheOpponent()
    {
        Open("CampaignButton", "CampaignScene");
        // A new game's campaign list has 8 entries.
        Assert.Equal(8, Game.Find("Canvas/CampaignList").transform.childCount);
        // 39 cards is one short of 40, so entry is refused with the error icon and no opponent
        // deck is set.
        Data.deck_1P = Enumerable.Repeat("ゴースト", 39).ToList();
        Game.Click("Canvas/CampaignList/#7");
        Assert.Equal("騎士の砦", Game.Find("Canvas/Entry/Name").GetComponent<Text>().text);
        Game.Click("Canvas/Entry/BattleButton");
        Assert.True(Game.Find("Canvas/Entry/ErrorIcon").activeSelf);
        Assert.Null(Data.deck_2P);

        // At 40 cards the entry starts: #7 sets entryCampaignNum to 1, and the opponent gets that
        // entry's cards, compared sorted.
        Data.deck_1P.Add("ゴースト");
        Game.Click("Canvas/Entry/BattleButton");
        Assert.False(Game.Find("Canvas/Entry/ErrorIcon").activeSelf);
        Assert.Equal(1, Data.entryCampaignNum);
        var entry = DatabaseManager.instance.GetCampaignDatabase()[1].deck.Select(c => c.name).OrderBy(n => n);
        Assert.Equal(entry, Data.deck_2P.OrderBy(n => n));
    }
}
