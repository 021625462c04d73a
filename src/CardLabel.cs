/*
 * Fills a label row with a card name and its count, writing the count after an "x", so 3 is shown
 * as "x3".
 */
using UnityEngine;
using UnityEngine.UI;

public class CardLabel : MonoBehaviour
{
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text numText;

    /// <summary>
    /// カード名と枚数を表示する
    /// </summary>
    /// <param name="name"></param>
    /// <param name="num"></param>
    public void Init(string name,int num)
    {
        nameText.text = name; 
        numText.text = "x" + num.ToString();
    }

}
