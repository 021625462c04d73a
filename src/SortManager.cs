/*
 * Shows and hides a filter panel through its CanvasGroup and exposes the panel's toggles and texts
 * for other code to read. Closing the panel makes DeckEditManager redraw its card list.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SortManager : MonoBehaviour
{
    //インスタンス化
    public static SortManager instance;

    [SerializeField] private CanvasGroup sortPanel;
    public Toggle typeSamon;
    public Toggle typeMagic;
    public Toggle typeArtifact;
    public Toggle[] cost;
    public Text nameText;
    public Text tagText;
    public Toggle[] parameter;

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
        //sortPanelの表示、選択可能を全部オフにする
        sortPanel.alpha = 0;
        // Alpha 0 only hides the group; turning raycasts off as well stops the hidden panel from
        // taking clicks.
        sortPanel.blocksRaycasts = false;
    }

    //ソートパネルを開く
    public void OpenSort()
    {
        //sortPanelの表示、選択可能を全部オンにする
        sortPanel.alpha = 1;
        sortPanel.blocksRaycasts = true;
    }

    //ソートパネルを閉じる
    public void EndSort()
    {
        //sortPanelの表示、選択可能を全部オフにする
        sortPanel.alpha = 0;
        sortPanel.blocksRaycasts = false;

        DeckEditManager.instance.ShowCardList();
    }
}
