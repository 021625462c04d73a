/*
 * Shows the player name and money in the header.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeaderUI : MonoBehaviour
{

    [SerializeField]
    private Text moneyText;
    [SerializeField]
    private Text playerName;

    float money = 0f;

    void Start()
    {
        money = GameManager.instance.money;
        playerName.text = GameManager.instance.playerName;
    }

    // Update is called once per frame
    void Update()
    {
        // The shown money eases toward the real value, closing deltaTime×5 of the gap each frame,
        // which is about 8% at 60 fps. It is then rounded and formatted with thousands separators.
        money = Mathf.Lerp(money,GameManager.instance.money,Time.deltaTime*5f);
        moneyText.text = System.Math.Round(money).ToString("N0");
    }
}
