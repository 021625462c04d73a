/*
 * Checks the title and menu flow through the Game helpers: title labels, new-game defaults, saving
 * on quit and loading it back, a damaged save, deleting the save, config.ini and the debug keys.
 * Game.Start(keepSave: true) starts again without clearing the save file left by the previous
 * start. The config test resets ConfigManager's static state before and after, so other tests
 * still see the default volumes.
 */
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TitleTests
{
    static GameManager Data => GameManager.instance;

    [Fact]
    public void TitleShowsSavePathAndVersion()
    {
        Game.Start();
        Assert.Equal(SaveManager.GetFilepath(), Game.Find("Canvas/FilePath").GetComponent<Text>().text);
        Assert.Equal("version " + Application.version, Game.Find("Canvas/Version").GetComponent<Text>().text);
    }

    [Fact]
    public void NewGameGetsANameStarterCardsAndPacks()
    {
        Game.NewGame();

        Assert.Matches(new Regex("^Player[0-9]{4}$"), Data.playerName);
        Assert.Equal(Data.playerName, Game.Find("Canvas/Header/Name").GetComponent<Text>().text);
        Assert.Equal(2, Data.cardNumber["カーヴ道具店"]);
        Assert.Equal(4, Data.cardNumber["ゴースト"]);
        Assert.Equal(1, Data.cardNumber["黄金ヤモリ"]);
        Assert.Equal(0, Data.cardNumber["森の大樹"]);
        Assert.Equal(5, Data.packNumber["大自然"]);
        Assert.Equal(5, Data.packNumber["騎士団"]);
        Assert.Empty(Data.deck_1P);
        Assert.Empty(Data.friendList);
    }

    [Fact]
    public void QuitOutsideTheTitleSavesAndTheNextStartLoadsIt()
    {
        Game.NewGame();
        Data.money = 1234;
        string name = Data.playerName;
        // Quitting outside the title writes the save. A second start and quit from the title
        // before loading leaves that save unchanged, as the checks after loading show.
        Engine.Quit();

        Game.Start(keepSave: true);
        Engine.Quit();
        Game.Start(keepSave: true);
        Game.Click("Canvas/LoadButton");
        Game.WaitFor("MenuScene");

        Assert.Equal(name, Data.playerName);
        Assert.Equal(1234, Data.money);
        Assert.Equal(4, Data.cardNumber["ゴースト"]);
    }

    [Fact]
    public void DamagedSaveStaysOnTheTitle()
    {
        Game.Start();
        // The save folder may not exist yet after a fresh start, so it is created before the
        // damaged file is written.
        Directory.CreateDirectory(Path.GetDirectoryName(SaveManager.GetFilepath()));
        File.WriteAllText(SaveManager.GetFilepath(), "not a save file at all");

        Game.Click("Canvas/LoadButton");
        // Two seconds give any scene change time to happen. The scene must still be the title.
        Game.Seconds(2);

        Assert.Equal("TitleScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void DeleteSaveDataRemovesTheFile()
    {
        Game.NewGame();
        Engine.Quit();
        Game.Start(keepSave: true);
        Assert.True(File.Exists(SaveManager.GetFilepath()));

        Game.Click("Canvas/DataButton");
        Assert.True(Game.Find("Canvas/DataPanel").activeSelf);
        Game.Click("Canvas/DataPanel/DeleteButton");

        Assert.False(File.Exists(SaveManager.GetFilepath()));
        Assert.False(Game.Find("Canvas/DataPanel").activeSelf);
    }

    [Fact]
    public void ConfigIniIsWrittenWithDefaultsAndItsVolumesReachTheSources()
    {
        string ini = Path.Combine(Application.dataPath, "save", "config.ini");
        File.Delete(ini);
        // Clears the private static isSetuped flag, so the next start runs config setup again and
        // writes a new ini with defaults.
        typeof(ConfigManager).GetField("isSetuped", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
        ConfigManager.audioConfig = new AudioConfig();
        Game.Start();
        Assert.Contains("SE_Volume=30", File.ReadAllText(ini));

        File.WriteAllText(ini, "[AudioConfig]\nMain_Volume=100\nBGM_Volume=40\nSE_Volume=20\n");
        ConfigManager.Load();

        // With Main_Volume=100, BGM_Volume=40 and SE_Volume=20 appear on the sources as 0.4 and
        // 0.2, compared to 3 decimals.
        Assert.Equal(0.4f, Game.Find("AudioManager/BGM").GetComponent<AudioSource>().volume, 3);
        Assert.Equal(0.2f, Game.Find("AudioManager/SE").GetComponent<AudioSource>().volume, 3);
        // Restores the default config and removes the file, so later tests start from defaults.
        ConfigManager.audioConfig = new AudioConfig();
        File.Delete(ini);
    }

    [Fact]
    public void KeysToggleTheLogWindowAndDebugAddsMoney()
    {
        Game.NewGame();
        // Each D press opens or closes one cloned debug window under Canvas.
        Input.PressKey(KeyCode.D);
        Game.Frames(1);
        Assert.NotNull(Engine.FindPath("Canvas/DebugWindow(Clone)"));
        Input.PressKey(KeyCode.D);
        Game.Frames(1);
        Assert.Null(Engine.FindPath("Canvas/DebugWindow(Clone)"));

        // G does nothing while isDebug is false. Once it is set, one press adds 10000 money.
        Input.PressKey(KeyCode.G);
        Game.Frames(1);
        Assert.Equal(0, Data.money);
        Data.isDebug = true;
        Input.PressKey(KeyCode.G);
        Game.Frames(1);
        Assert.Equal(10000, Data.money);
    }
}
