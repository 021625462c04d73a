/*
 * Writes a CardModel's name, stats, rules text, tags and icon onto a card's UI. In the same call
 * it removes the card once its health has reached zero. Which stat fields are shown depends on the
 * card type, and the keyword markers are updated only for cards on either field in BattleScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class CardView : MonoBehaviour
{
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text healthText;
    [SerializeField]
    private Text attackText;
    [SerializeField]
    private Text costText;
    [SerializeField]
    private TextMeshProUGUI textText;
    [SerializeField]
    private Text tagsText;
    [SerializeField]
    private Image iconImage;

    [SerializeField]
    private GameObject guardianImage;
    [SerializeField]
    private GameObject hexproofImage;

    [SerializeField]
    private GameObject BindImage;

    // 渡されたCardModelに従って、テキストを変更する
    public void Show(CardModel cardModel)
    {
        nameText.text = cardModel.name;
        
        string tags = "";
        // Each type fills its own stat slots and blanks the rest. Magic cards show only cost,
        // artifacts show cost and health, and tokens show health and attack with no cost or type
        // prefix. A type outside these four keeps the previous texts and gets an empty prefix.
        if(cardModel.cardType == CardType.Summon)
        {
            tags = "召喚   -   ";
            costText.text = cardModel.cost.ToString();
            healthText.text = cardModel.health.ToString();
            attackText.text = cardModel.attack.ToString();
        }
        else if(cardModel.cardType == CardType.Magic)
        {
            tags = "呪文   -   ";
            costText.text = cardModel.cost.ToString();
            healthText.text = "";
            attackText.text = "";
        }
        else if (cardModel.cardType == CardType.Artifact)
        {
            tags = "建造物   -   ";
            costText.text = cardModel.cost.ToString();
            healthText.text = cardModel.health.ToString();
            attackText.text = "";
        }
        else if (cardModel.cardType == CardType.Token)
        {
            tags = "";
            costText.text = "";
            healthText.text = cardModel.health.ToString();
            attackText.text = cardModel.attack.ToString();
        }

        
        textText.text = cardModel.text;
        tagsText.text = tags + cardModel.tags;
        iconImage.sprite = cardModel.icon;

        // Health of 0 or below removes summons, artifacts and tokens with a kill sound. Magic
        // cards are not removed here.
        if(cardModel.health <= 0)
        {
            if (cardModel.cardType == CardType.Summon)
            {
                AudioManager.instance.PlaySE("kill");
                GetComponent<CardController>().Destroy();
            }else if(cardModel.cardType == CardType.Artifact)
            {
                AudioManager.instance.PlaySE("kill");
                GetComponent<CardController>().Destroy();
            }else if(cardModel.cardType == CardType.Token)
            {
                AudioManager.instance.PlaySE("kill");
                GetComponent<CardController>().Destroy();
            }
        }
        
        if (SceneManager.GetActiveScene().name == "BattleScene")
        {
            // Markers are changed only for field cards, so hand cards keep their marker objects as
            // they are.
            if (transform.parent == GameObject.Find("1P_Field").transform || transform.parent == GameObject.Find("2P_Field").transform)
            {
                //パラメータ表示
                guardianImage.SetActive(cardModel.parameter.guardian);
                hexproofImage.SetActive(cardModel.parameter.hexproof);
                BindImage.SetActive(cardModel.parameter.bind);
            }
        }
    }
}
