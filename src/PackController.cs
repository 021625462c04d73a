/*
 * One pack in the shop. Init looks up the pack by name, Update relabels the button every frame,
 * and BuyButton passes the pack name to PackManager.OpenPack.
 */
using UnityEngine;
using UnityEngine.UI;

public class PackController : MonoBehaviour
{

    [SerializeField]
    private Image icon;
    [SerializeField]
    private Text buttonText;

    PackEntiy packEntiy;

    string setPackName;

    public void Init(string packName){
        packEntiy = DatabaseManager.instance.GetPackDatabase()[packName];

        setPackName = packEntiy.name;

        icon.sprite = packEntiy.icon;
    }

    public void BuyButton(){
        PackManager.instance.OpenPack(setPackName);
    }

    void Update()
    {

        //ボタンのテキストを更新する
        string text = "";

        //持っている？
        int haveNum = GameManager.instance.packNumber[setPackName];

        //購入済みなら
        if(haveNum > 0){
            text = "所持数 " + haveNum.ToString();
        }
        
        //未購入
        else{
            text = "購入 " + packEntiy.price.ToString();
        }

        buttonText.text = text;
    }
}
