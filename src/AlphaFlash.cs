/*
 * Flash sets a CanvasGroup fully opaque, and Update then eases it back to invisible.
 */
using UnityEngine;

public class AlphaFlash : MonoBehaviour
{
    [SerializeField]
    CanvasGroup canvasGroup;

    float time;

    void Awake()
    {
        canvasGroup.alpha = 0;
    }

    void Start()
    {
    }

    void Update()
    {
        if (canvasGroup.alpha == 0)
        {
            return;
        }

        // Each frame closes a deltaTime/time share of the remaining gap. Lerp clamps that share to
        // 1, so a time of 0 hides the group at once.
        canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0, Time.deltaTime / time);

        if (canvasGroup.alpha < 0.01f)
        {
            canvasGroup.alpha = 0;
        }
    }

    public void Flash(float time)
    {
        this.time = time;
        canvasGroup.alpha = 1;
    }
}
