/*
 * Tests SaveManager against a freshly made GameManager whose fields Fill sets to known values.
 * Save writes them. Load returns 1 and restores them, returns -1 and leaves them alone on an
 * unreadable file, and returns 0 with no file. Delete returns 1 when it removes the file and 0
 * after that.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class SaveTests
{
    static GameManager NewGameManager()
    {
        // Resets the engine before making a GameManager, so each test starts from a new instance.
        Engine.Reset();
        return new GameObject("GameManager").AddComponent<GameManager>();
    }

    static void Fill(GameManager game, string name, long money)
    {
        game.playerName = name;
        game.friendList = new Dictionary<string, string> { { "友達", "127.0.0.1" } };
        game.cardNumber = new Dictionary<string, int> { { "ゴースト", 3 } };
        game.packNumber = new Dictionary<string, int> { { "大自然", 2 } };
        game.deckPreset = new Dictionary<string, List<string>> { { "デッキ", new List<string> { "ゴースト" } } };
        game.useDeckName = "デッキ";
        game.money = money;
        game.clearCampaign = 2;
    }

    [Fact]
    public void SaveThenLoadRestoresEverySavedField()
    {
        GameManager game = NewGameManager();
        // Starts from no file, so the save read back is this test's own.
        SaveManager.Delete();
        Fill(game, "Player1234", 500);
        SaveManager.Save();
        // Every field is blanked, so any value found after Load must have come from the file.
        game.playerName = "";
        game.friendList = null;
        game.cardNumber = null;
        game.packNumber = null;
        game.deckPreset = null;
        game.useDeckName = "";
        game.money = 0;
        game.clearCampaign = 0;

        Assert.Equal(1, SaveManager.Load());

        Assert.Equal("Player1234", game.playerName);
        Assert.Equal("127.0.0.1", game.friendList["友達"]);
        Assert.Equal(3, game.cardNumber["ゴースト"]);
        Assert.Equal(2, game.packNumber["大自然"]);
        Assert.Equal("デッキ", game.useDeckName);
        // deck_1P is not set by Fill. It is rebuilt from the preset named by useDeckName.
        Assert.Equal(new List<string> { "ゴースト" }, game.deck_1P);
        Assert.Equal(500, game.money);
        Assert.Equal(2, game.clearCampaign);
        // The player name must not appear as plain text in the file.
        Assert.DoesNotContain("Player1234", File.ReadAllText(SaveManager.GetFilepath()));
    }

    [Fact]
    public void DamagedFileLoadsAsMinusOneAndLeavesTheFields()
    {
        GameManager game = NewGameManager();
        Fill(game, "Player0001", 70);
        SaveManager.Save();
        // Overwrites a valid save with text that is not a save.
        File.WriteAllText(SaveManager.GetFilepath(), "0123456789abcdefこわれた");

        Assert.Equal(-1, SaveManager.Load());
        Assert.Equal("Player0001", game.playerName);
        Assert.Equal(70, game.money);
    }

    [Fact]
    public void DeleteRemovesTheFileOnce()
    {
        GameManager game = NewGameManager();
        Fill(game, "Player0002", 1);
        SaveManager.Save();

        Assert.Equal(1, SaveManager.Delete());
        Assert.Equal(0, SaveManager.Delete());
        Assert.Equal(0, SaveManager.Load());
    }
}
