/*
 * Fills a panel with an icon sprite, a name and a body text, and keeps no state of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class ParameterPanel : MonoBehaviour
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text textText;

    public void Init(Sprite sprite,string name,string text){
        icon.sprite = sprite;
        nameText.text = name;
        textText.text = text;
    }
}
