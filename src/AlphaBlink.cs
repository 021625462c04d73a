/*
 * Makes a CanvasGroup's alpha pulse as a sine wave between minAlpha and maxAlpha, with one full
 * wave every cycle seconds.
 */
using UnityEngine;

public class AlphaBlink : MonoBehaviour
{
    [SerializeField]
    CanvasGroup canvasGroup;

    [SerializeField]
    float maxAlpha = 1;

    [SerializeField]
    float minAlpha = 0.5f;

    [SerializeField]
    float cycle = 1;

    float t;

    void Start()
    {
    }

    void Update()
    {
        // t is a phase in radians, kept within 0 to 2π. Example: with minAlpha 0.5 and maxAlpha 1,
        // t = 0 gives an alpha of 0.75.
        t += Time.deltaTime * Mathf.PI * 2 / cycle;
        t %= Mathf.PI * 2;

        float value = (float)System.Math.Sin(t);
        value = (value + 1) / 2; // 0 ~ 1
        
        float range = maxAlpha - minAlpha;
        value = value * range + minAlpha;

        canvasGroup.alpha = value;
    }
}
