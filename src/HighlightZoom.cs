/*
 * Plays a one-shot scale pulse on a UI element: it grows past maxSize, shrinks back and stops at
 * minSize.
 */
using UnityEngine;

public class HighlightZoom : MonoBehaviour
{
    RectTransform rect;
    bool isRun;
    float timeScale;
    float maxSize;
    float minSize;
    float sizeRange;
    float t;

    void Awake()
    {
        rect = transform.GetComponent<RectTransform>();
    }

    void Start()
    {
    }

    void Update()
    {
        if (!isRun)
        {
            return;
        }

        // With time = 1, t advances 2 per second.
        t += Time.deltaTime / timeScale * 2;
        float x = F(t);
        Vector2 value = rect.localScale;
        value.x = x;
        value.y = x;
        rect.localScale = value;
        if (x <= minSize)
        {
            isRun = false;
        }
    }

    // y=-(x(x-2))+1
    float F(float x)
    {
        // Example: with maxSize 1.2 and minSize 1, t = 0 gives 1.2, t = 1 gives the peak of 1.4,
        // and t ≈ 2.41 reaches 1, which ends the run.
        return System.Math.Max((-(x * (x - 2)) + 1) * (maxSize - 1) + 1, minSize);
    }

    public void Highlight(float time, float minSize, float maxSize)
    {
        timeScale = time;
        this.maxSize = maxSize;
        this.minSize = minSize;
        sizeRange = maxSize - minSize;
        t = 0;
        isRun = true;
    }
}
