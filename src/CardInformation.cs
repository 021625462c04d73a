/*
 * Shows a floating detail panel for a card beside the mouse pointer. Init fills it with the card
 * view and one panel per keyword ability, making it wider when any keyword exists. Update then
 * fades it in and keeps it following the pointer until a mouse button is pressed, after which it
 * stays hidden until the next Init.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardInformation : MonoBehaviour
{
    [SerializeField]
    private CardView cardView;//カード部分の表示
    [SerializeField]
    private CanvasGroup canvasGroup;//外見
    [SerializeField]
    private Transform paraView;//パラメータの表示部分
    [SerializeField]
    private ParameterPanel paraPanel;//パラメータの表示領域
    [SerializeField]
    private Sprite[] icons;
    RectTransform rectTransform;
    /// <summary>
    /// Once set by a mouse press, stays true until Init runs again.
    /// </summary>
    bool isHidden;
    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }
    public void Init(CardModel model)
    {
        // Alpha restarts at 0 so that Update fades the panel in.
        canvasGroup.alpha = 0;
        ShowParameter(model.parameter);
        isHidden = false;
        UpdatePosition();
        cardView.Show(model);
    }

    private void Update()
    {
        canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1, Time.deltaTime * 15);
        // Pressing either mouse button hides the panel until the next Init.
        if(Input.GetMouseButton(0) || Input.GetMouseButton(1)) isHidden = true;
        UpdatePosition();
    }

    private void UpdatePosition()
    {
        if (isHidden){
            canvasGroup.alpha = 0;
        }
        else{
            var mousePos = Input.mousePosition;
            Vector3 worldPoint = Camera.main.ScreenToWorldPoint(mousePos);//スクリーン座標をワールド座標に変換
            worldPoint.z = 9.5f;
            Vector3 viewportPoint = Camera.main.ScreenToViewportPoint(mousePos);
            // Pivot x follows the pointer's horizontal screen fraction, and pivot y is rounded to
            // 0 or 1. In the upper half of the screen the panel hangs below the pointer, and in
            // the lower half it sits above it. For example, viewport y 0.7 gives pivot y 1.
            // Math.Round sends 0.5 to 0.
            rectTransform.pivot = new Vector3(
                viewportPoint.x,
                (float)System.Math.Round(viewportPoint.y),
                0
            );
            transform.position = worldPoint;
        }
    }

    private void ShowParameter(Parameter p)
    {
        //破棄したパネルはフレームの終わりまで子に残る
        int destroyCount = paraView.childCount;
        foreach (Transform n in paraView)
        {
            Destroy(n.gameObject);
        }

        // Keyword panels are added in this fixed order, and icons 0 to 7 must match that order.
        if(p.armor > 0){
            ParameterPanel pp = Instantiate(paraPanel, paraView, false);
            pp.Init(icons[0], "装甲" + p.armor.ToString(), "受けるあらゆるダメージを軽減する");
        }
        if(p.lifeSteal){
            ParameterPanel pp = Instantiate(paraPanel, paraView, false);
            pp.Init(icons[1], "ライフスティール", "与えたダメージ分の体力を得る");
        }
        if(p.deathtouch){
            ParameterPanel pp = Instantiate(paraPanel, paraView, false);
            pp.Init(icons[2], "接死", "戦闘を行ったカードは破壊される");
        }
        if(p.trample){
            ParameterPanel pp = Instantiate(paraPanel, paraView, false);
            pp.Init(icons[3], "貫通", "攻撃時に超過したダメージを相手に与える");
        }
        if(p.haste){
            ParameterPanel pp = Instantiate(paraPanel, paraView, false);
            pp.Init(icons[4], "速攻", "行動権がある状態で召喚される");
        }
        if(p.guardian){
            ParameterPanel pp = Instantiate(paraPanel, paraView, false);
            pp.Init(icons[5], "守護", "相手は守護を持たないカードを攻撃できない");
        }
        if(p.hexproof){
            ParameterPanel pp = Instantiate(paraPanel, paraView, false);
            pp.Init(icons[6], "呪禁", "相手の呪文・効果の対象とならない");
        }
        if(p.bind){
            ParameterPanel pp = Instantiate(paraPanel, paraView, false);
            pp.Init(icons[7], "拘束", "攻撃できない");
        }
        // Comparing against the old count detects new panels. For example, 2 old panels plus armor
        // gives 3 > 2 and a 500-wide panel, while a card with no keywords stays at 2 and gets the
        // 250-wide size.
        if(paraView.childCount > destroyCount){
            rectTransform.sizeDelta = new Vector2(500,350);
        }else{
            rectTransform.sizeDelta = new Vector2(250,350);
        }
    }
}
