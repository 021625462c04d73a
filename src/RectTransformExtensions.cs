/*
 * Extension methods that change a RectTransform's pivot or anchors while shifting anchoredPosition
 * and sizeDelta so the element stays where it was on screen. The float overloads only build
 * vectors and forward to the Vector2 versions. The single-anchor form passes the same point as
 * both min and max.
 */
using UnityEngine;

/// <summary>
/// RectTransform用の拡張メソッドです。
/// </summary>
public static class RectTransformExtensions
{
    /// <summary>
    /// RectTransformの位置を保つようにしながらピボットを設定します。
    /// </summary>
    /// <param name="rectTransform"></param>
    /// <param name="targetPivot">新しいピボット</param>
    public static void SetPivotWithKeepingPosition(this RectTransform rectTransform, Vector2 targetPivot)
    {
        // The pivot change is a fraction of the element, so it is scaled by sizeDelta to get a
        // pixel offset. Example: with sizeDelta 200x100, moving the pivot from (0.5,0.5) to (0,0)
        // gives dp (-0.5,-0.5). anchoredPosition then moves by (-100,-50), and the element does
        // not move.
        var dp = targetPivot - rectTransform.pivot;
        rectTransform.pivot = targetPivot;
        var diff = new Vector2(rectTransform.sizeDelta.x * dp.x, rectTransform.sizeDelta.y * dp.y);
        rectTransform.anchoredPosition += diff;
    }

    /// <summary>
    /// RectTransformの位置を保つようにしながらピボットを設定します。
    /// </summary>
    /// <param name="rectTransform"></param>
    /// <param name="x">新しいピボットのx座標</param>
    /// <param name="y">新しいピボットのy座標</param>
    public static void SetPivotWithKeepingPosition(this RectTransform rectTransform, float x, float y)
    {
        SetPivotWithKeepingPosition(rectTransform, new Vector2(x, y));
    }

    /// <summary>
    /// カスタムしたアンカーによって生じる位置のずれを解消します。
    /// （親にLayout Group系のコンポーネントがついてると機能しない）
    /// </summary>
    /// <param name="rectTransform"></param>
    /// <param name="targetAnchor">新しいアンカー</param>
    public static void SetAnchorWithKeepingPosition(this RectTransform rectTransform, Vector2 targetAnchor)
    {
        SetAnchorWithKeepingPosition(rectTransform, targetAnchor, targetAnchor);
    }

    /// <summary>
    /// カスタムしたアンカーによって生じる位置のずれを解消します。
    /// （親にLayout Group系のコンポーネントがついてると機能しない）
    /// </summary>
    /// <param name="rectTransform"></param>
    /// <param name="x">新しいアンカーのx座標</param>
    /// <param name="y">新しいアンカーのy座標</param>
    public static void SetAnchorWithKeepingPosition(this RectTransform rectTransform, float x, float y)
    {
        SetAnchorWithKeepingPosition(rectTransform, new Vector2(x, y));
    }

    /// <summary>
    /// カスタムしたアンカーによって生じる位置のずれを解消します。
    /// （親にLayout Group系のコンポーネントがついてると機能しない）
    /// </summary>
    /// <param name="rectTransform"></param>
    /// <param name="targetMinAnchor">新しい最小アンカー</param>
    /// <param name="targetMaxAnchor">新しい最大アンカー</param>
    public static void SetAnchorWithKeepingPosition(this RectTransform rectTransform, Vector2 targetMinAnchor,
        Vector2 targetMaxAnchor)
    {
        // Anchors are fractions of the parent rect, so a RectTransform parent is required. Without
        // one, an error is logged and nothing is changed.
        RectTransform parent = rectTransform.parent as RectTransform;
        if (parent == null)
        {
            Debug.LogError("Parent cannot find.");
            return;
        }

        // アンカーのずれの大きさを算出
        var diffMin = targetMinAnchor - rectTransform.anchorMin;
        var diffMax = targetMaxAnchor - rectTransform.anchorMax;

        // アンカー設定
        rectTransform.anchorMin = targetMinAnchor;
        rectTransform.anchorMax = targetMaxAnchor;

        // アンカーの差分による座標のずれを算出
        var xA = parent.rect.width * diffMin.x;
        var xB = parent.rect.width * diffMax.x;
        var yA = parent.rect.height * diffMin.y;
        var yB = parent.rect.height * diffMax.y;

        // 差分生じさせる
        rectTransform.sizeDelta +=
            new Vector2(
                xA - xB,
                yA - yB);

        // The pivot point lies between the two edges, so anchoredPosition is reduced by both
        // shifts blended by the pivot. With pivot x 0.5, xA -400 and xB 0, this gives -200, so
        // anchoredPosition.x rises by 200.
        var p = rectTransform.pivot;
        rectTransform.anchoredPosition -=
            new Vector2(
                xA * (1 - p.x) + xB * p.x,
                yA * (1 - p.y) + yB * p.y);
    }

    /// <summary>
    /// カスタムしたアンカーによって生じる位置のずれを解消します。
    /// （親にLayout Group系のコンポーネントがついてると機能しない）
    /// </summary>
    /// <param name="rectTransform"></param>
    /// <param name="minX">新しい最小アンカーのx座標</param>
    /// <param name="minY">新しい最小アンカーのy座標</param>
    /// <param name="maxX">新しい最大アンカーのx座標</param>
    /// <param name="maxY">新しい最大アンカーのy座標</param>
    public static void SetAnchorWithKeepingPosition(this RectTransform rectTransform, float minX, float minY, float maxX,
        float maxY)
    {
        SetAnchorWithKeepingPosition(rectTransform, new Vector2(minX, minY), new Vector2(maxX, maxY));
    }
}
