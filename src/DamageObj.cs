/*
 * Flies a damage effect from where it was spawned to a target transform, then fades it out and
 * destroys it. Init fixes the speed from the starting distance, and Update moves the effect until
 * it arrives.
 */
using UnityEngine;
using UnityEngine.UI;

public class DamageObj : MonoBehaviour
{
    [SerializeField]
    private HighlightZoom highlightZoom;
    float speed=1;
    Transform target;
    [SerializeField]
    private CanvasGroup canvasGroup;

    bool isDestroy;

    // DamageObjの初期化
    public void Init(Transform target)
    {
        this.target = target;
        float _x = transform.position.x - target.position.x;
        float _y = transform.position.y - target.position.y;
        // Speed is 3.5 times the starting distance, so the trip takes 1/3.5, about 0.29 s,
        // whatever the distance. For example, 2 units gives speed 7.
        speed = (float)System.Math.Sqrt(_x * _x + _y * _y) * 3.5f;
        highlightZoom.Highlight(0.2857143f,1,1.4f);

        AudioManager.instance.PlaySE("entry");
    }
    private void Update()
    {
        if (isDestroy){
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0, Time.deltaTime * 20);
            if (canvasGroup.alpha < 0.01f)
            {
                Destroy(gameObject);
            }
        }
        else{
            transform.position = Vector3.MoveTowards(transform.position, target.position, speed * Time.deltaTime);

            float _abs_x = System.Math.Abs(transform.position.x - target.position.x);
            float _abs_y = System.Math.Abs(transform.position.y - target.position.y);
            if (_abs_x < 0.1f && _abs_y < 0.1f) {
                isDestroy = true;
            }
        }
    }
}
