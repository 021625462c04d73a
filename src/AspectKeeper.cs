/*
 * Sets the camera's viewport each frame so it keeps the aspect ratio in aspectVec, with bars on
 * the unused sides.
 */
using UnityEngine;

[ExecuteAlways]
public class AspectKeeper : MonoBehaviour
{
    [SerializeField]
    Camera targetCamera;

    [SerializeField]
    Vector2 aspectVec;

    // Update is called once per frame
    void Update()
    {
        float screenAspect = Screen.width / (float)Screen.height;    // windowのアスペクト比
        // Example: a 16:9 target on a 4:3 window gives 1.78 / 1.33 = 1.33, so the height becomes
        // 0.75 and y becomes 0.125, leaving bars above and below.
        float targetAspect = aspectVec.x / aspectVec.y / screenAspect;   // 目標アスペクト比 / window aspect

        var rect = new Rect(0, 0, 1, 1);   // カメラのRect
        if (targetAspect < 1)
        {
            // 横に黒帯

            // 黒帯を含めた横幅を設定
            rect.width = targetAspect;

            // 中央寄せにするためにX座標を設定
            rect.x = 0.5f - rect.width * 0.5f;
        }
        else
        {
            // 縦に黒帯

            // 黒帯を含めた縦幅を設定
            rect.height = 1.0f / targetAspect;

            // 中央寄せにするためにY座標を設定
            rect.y = 0.5f - rect.height * 0.5f;
        }
        targetCamera.rect = rect;
    }
}
