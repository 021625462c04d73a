/*
 * Plays a sprite sequence on an Image over a set time, then destroys its own object; Update does
 * nothing until Init supplies the sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleEffect : MonoBehaviour
{
    Image image;
    Sprite[] effect;
    float endTime, nowTime, oneTime;

    private void Update()
    {
        if (effect != null && endTime > 0)
        {
            // With 4 sprites over 1 s each frame lasts 0.25 s, so 0.6 s shows frame 2; the object
            // is destroyed once the index reaches Length.
            int num = (int)(nowTime / oneTime);
            if (num >= effect.Length)
            {
                Destroy(gameObject);
            }
            else if (num < effect.Length)
            {
                image.sprite = effect[num];
            }
            nowTime += Time.deltaTime;
        }
    }

    public void Init(Sprite[] setEffect, float setTime)
    {
        effect = setEffect;
        endTime = setTime;
        oneTime = endTime / effect.Length;
        image = transform.GetComponent<Image>();
        image.sprite = effect[0];
        image.SetNativeSize();
    }
}
