/*
 * Drives the title screen: it shows the save path and build version, forces a 1280×720 window, and
 * turns debug mode off. The load button runs a coroutine guarded by isLoading. The result of
 * SaveManager.Load decides whether the game goes straight to the menu, or first builds a starting
 * profile with a random name, a fixed set of cards and ten packs. Save deletion goes through a
 * confirmation panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TitleManager : MonoBehaviour
{
    //インスタンス化
    public static TitleManager instance;

    //参照
    [SerializeField] private GameObject dataDeletePanel;
    [SerializeField] private Text filepathText;
    [SerializeField] private Text versionText;

    //専用フラグ
    private bool isLoading = false;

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
        //セーブデータのパスを表示する
        filepathText.text = SaveManager.GetFilepath();
        versionText.text = "version " + Application.version;

        dataDeletePanel.SetActive(false);
        Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
        Screen.fullScreen = false;

        //デバッグ機能解除
        GameManager.instance.isDebug = false;
    }

    public void LoadButton()
    {
        // Presses are ignored while a load is running.
        if (isLoading) return;

        StartCoroutine(LoadGame());
    }

    //void LoadButtonのコルーチン化(データがない場合初期化する処理)
    private IEnumerator LoadGame()
    {
        //isLoadingフラグをONにして連打防止
        isLoading = true;

        //loadCodeをintで SaveManager.Load(); からとってくる
        int loadCode = SaveManager.Load();

        //1フレーム待機
        yield return loadCode;

        //セーブデータがあったら、メニューシーンに移動する
        if (loadCode == 1)
        {
            // Yielding an int waits one frame. Code 1 moves to the menu and code 0 builds new data
            // first. Any other code leaves the title screen in place with loading enabled again.
            TransitionManager.instance.TransitionScene("MenuScene");
        }

        //セーブデータがなければ、初期ランダムネームを作成する
        else if (loadCode == 0)
        {
            //ランダムネームを作る
            string random = "Player";
            // Four random digits from 0 to 9 are appended as text, so a result such as Player0427
            // keeps its leading zero.
            for (int i = 0; i < 4; i++)
            {
                //Playerにスペースを空けずに追加する
                random += Random.Range(0, 10);
            }
            GameManager.instance.playerName = random;

            //カードケースの追加枚数
            AddCard("カーヴ道具店", 2);
            // Each starter card is added one copy at a time through the AddCard helper below.
            AddCard("ゴースト", 4);
            AddCard("ネムネムキャット", 4);
            AddCard("ミツビー", 4);
            AddCard("ミニレックス", 4);
            AddCard("双子の栗鼠", 2);
            AddCard("奇術使いのドワーフ", 4);
            AddCard("未来予知", 4);
            AddCard("月揺らしの狼", 2);
            AddCard("懇篤な類人猿", 2);
            AddCard("気まぐれウサギ", 4);
            AddCard("活気あれる新緑", 4);
            AddCard("渦潮", 4);
            AddCard("潜伏する射手", 4);
            AddCard("的確な判断", 4);
            AddCard("秘匿されたシンボル", 4);
            AddCard("雷光蛙", 2);
            AddCard("魔術経典", 4);
            AddCard("黄金ヤモリ", 1);

            //パック枚数
            for (int i = 0; i < 5; i++)
            {
                // Five packs of each of the two kinds are added.
                GameManager.instance.AddPack("大自然");
            }
            for (int i = 0; i < 5; i++)
            {
                GameManager.instance.AddPack("騎士団");
            }
            
            
            TransitionManager.instance.TransitionScene("MenuScene");
        }

        //isLoadingフラグをOFFにして、連打防止解除
        isLoading = false;
    }

    //AddCardの為の新たな関数
    private void AddCard(string card, int num)
    {
        // A num of zero or less adds nothing.
        for (var i = 0; i < num; i++)
        {
            GameManager.instance.AddCard(card);
        }
    }

    public void DeleteSaveData()
    {
        SaveManager.Delete();
        // The confirmation panel closes once deletion is done.
        dataDeletePanel.SetActive(false);
    }

    //OpenButton
    public void OpenDataPanel()
    {
        dataDeletePanel.SetActive(true);
    }

    //CloseButton
    public void CloseDataPanel()
    {
        dataDeletePanel.SetActive(false);
    }
}
