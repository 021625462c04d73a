/*
 * Runs the deck list screen. It shows one button per saved preset in GameManager.deckPreset and
 * one label per distinct card of the active deck deck_1P with its copy count. Presets are created,
 * copied, deleted and renamed by editing deckPreset, which is keyed by name, and GetCanUseDeckName
 * supplies an unused name. EditButton hides this panel and hands over to DeckEditManager, whose
 * BackEdit calls DeckListStart to come back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class DeckListManager : MonoBehaviour
{
    public static DeckListManager instance;

    [SerializeField]
    CanvasGroup deckListPanel;//デッキリストのパネル
    [SerializeField]
    DeckButton deckButton;
    [SerializeField]
    CardLabel cardLabel;
    [SerializeField]
    Transform deckList;//選択可能なデッキリスト
    [SerializeField]
    Transform labelList;//カードラベルの表示リスト

    [SerializeField]
    GameObject renamePanel;//改名パネル
    [SerializeField]
    AlphaFlash errorText;//エラー警告
    [SerializeField]
    InputField inputNameText;//改名入力欄

    void Awake()
    {
        // A later copy destroys itself so instance keeps the first manager.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        renamePanel.SetActive(false);
        // The list is shown as soon as the scene starts, without waiting for a menu call.
        DeckListStart();
    }

    //メニューから呼び出された時の初期化処理
    public void DeckListStart()
    {
        deckListPanel.alpha = 1;
        deckListPanel.blocksRaycasts = true;

        ShowDeckList();//デッキリストの更新
        ShowLabelList();//カードラベルの更新
    }

    //デッキリストの更新
    private void ShowDeckList()
    {
        foreach (Transform n in deckList)
        {
            Destroy(n.gameObject);
        }
        // One button per preset name, in the dictionary's enumeration order.
        foreach (var name in GameManager.instance.deckPreset)
        {
            Instantiate(deckButton, deckList, false).Init(name.Key);
        }
    }

    //カードラベルの更新
    public void ShowLabelList()
    {
        //リスト更新して表示
        var newDict = new Dictionary<string, int>();
        // Copies are counted per name, so labels appear in the order each card first occurs in
        // deck_1P.
        foreach (var name in GameManager.instance.deck_1P)
        {
            if (!newDict.ContainsKey(name)) newDict.Add(name, 0);
            newDict[name] += 1;
        }
        foreach (Transform n in labelList)
        {
            Destroy(n.gameObject);
        }
        foreach (var name in newDict)
        {
            Instantiate(cardLabel, labelList, false).Init(name.Key, name.Value);
        }
    }

    //メニューに戻る
    public void BackButton()
    {
        TransitionManager.instance.TransitionScene("MenuScene");
    }

    //デッキ編集に移行
    public void EditButton()
    {
        deckListPanel.alpha = 0;
        deckListPanel.blocksRaycasts = false;
        DeckEditManager.instance.DeckEditStart();
    }

    //引数で渡した名前の未使用の改名を作る機能
    private string GetCanUseDeckName(string newName)
    {
        // If the base name and base(1) are taken, the loop returns base(2); the bare name is tried
        // first with no suffix.
        int i = 0;
        string s = "";
        while (true)
        {
            s = newName;
            if (i > 0) s += "(" + i.ToString() + ")";
            if (!GameManager.instance.deckPreset.ContainsKey(s)) break;
            i++;
        }
        return s;
    }

    //デッキ作成
    public void DeckCreate()
    {
        // The new empty preset is only added to the list; the deck in use does not change.
        GameManager.instance.deckPreset.Add(GetCanUseDeckName("新しいデッキ"), new List<string>());
        ShowDeckList();
    }

    //デッキの複製
    public void DeckCopy()
    {
        // The copy is filled from the working deck_1P and named after the deck in use.
        var s = GetCanUseDeckName(GameManager.instance.useDeckName + "のコピー");
        GameManager.instance.deckPreset.Add(s, new List<string>());
        foreach (var name in GameManager.instance.deck_1P)
        {
            GameManager.instance.deckPreset[s].Add(name);
        }
        ShowDeckList();
    }

    //デッキ削除
    public void DeckDelete()
    {
        // At least one preset always remains, so the one in use can never be left without a
        // replacement.
        if (GameManager.instance.deckPreset.Count <= 1) return;

        GameManager.instance.deckPreset.Remove(GameManager.instance.useDeckName);
        // After removal, the first remaining key in dictionary order becomes the deck in use.
        GameManager.instance.useDeckName = GameManager.instance.deckPreset.Keys.ToArray()[0];

        ShowDeckList();
        ShowLabelList();
    }

    //デッキ名変更
    public void ShowRenamePanel()
    {
        renamePanel.SetActive(true);
        inputNameText.text = GameManager.instance.useDeckName;
    }

    public void RenameCancel()
    {
        renamePanel.SetActive(false);
    }

    public void RenameExecution()
    {
        var newName = inputNameText.text;
        // Empty names and names already present are refused with a 0.5 flash, which also rejects
        // renaming to the current name.
        if (newName == "" || GameManager.instance.deckPreset.ContainsKey(newName))
        {
            errorText.Flash(0.5f);
            return;
        }

        // Dictionary keys cannot be changed in place, so the deck is added under the new key and
        // the old key is removed afterwards.
        GameManager.instance.deckPreset.Add(newName, new List<string>());
        foreach (var name in GameManager.instance.deck_1P)
        {
            GameManager.instance.deckPreset[newName].Add(name);
        }
        GameManager.instance.deckPreset.Remove(GameManager.instance.useDeckName);
        GameManager.instance.useDeckName = newName;

        ShowDeckList();
        renamePanel.SetActive(false);
    }
}
