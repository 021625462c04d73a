/*
 * Floating damage number. Init pushes it upward, sets the text and schedules its destruction after
 * DeleteTime, while Update fades it out linearly.
 */
using UnityEngine;
using UnityEngine.UI;

public class DamageText : MonoBehaviour
{   
    [SerializeField] float DeleteTime = 1.5f; // 表示時間
    [SerializeField] float EndAlpha = 0.01f; // 消える時のAlpha値。0だと残骸が残るため。
    
    private CanvasGroup canvasGroup;
    private float TimeCnt;

    private Text damageText; // ダメージ表示テキスト

    private Rigidbody2D rb;

    // 作成時に呼び出し
    public void Init(int damage)
    {
        canvasGroup = transform.GetComponent<CanvasGroup>();
        rb = transform.GetComponent<Rigidbody2D>();
        damageText = this.gameObject.GetComponent<Text>();
        rb.AddForce(new Vector2(0,250));
        TimeCnt = 0;
        Destroy(this.gameObject, DeleteTime); // DeleteTime秒たったら消える
        damageText.text = damage.ToString();
    }

    private void Update()
    {
        // 経過時間をカウントし消えて行く。
        TimeCnt += Time.deltaTime;
        // Alpha goes linearly from 1 to EndAlpha over DeleteTime. With the defaults, at 0.75 s it
        // is 1 - 0.99 * 0.5 = 0.505.
        float newAlpha = 1 - (1-EndAlpha) * ( TimeCnt / DeleteTime );
        if(newAlpha <= 0) newAlpha = 0;
        canvasGroup.alpha = newAlpha;
    }
}
