/*
 * Map button for one campaign entry: Init takes the entry at the given index in the campaign
 * database and shows its icon, and a click passes that index to CampaignManager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CampaigButton : MonoBehaviour,IPointerClickHandler
{
    [SerializeField]
    private Image icon;                                 //アイコン画像

    private int setNumber = -1;                         //管理用

    public void Init(int number)
    {
        CampaignEntiy data = DatabaseManager.instance.GetCampaignDatabase()[number];
        setNumber = number;
        icon.sprite = data.icon;
    }


    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks that arrive before Init are ignored.
        if (setNumber == -1)
            return;

        CampaignManager.instance.ClickMap(setNumber);
    }

}
