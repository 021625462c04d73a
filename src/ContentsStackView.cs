/*
 * Sets a horizontal layout's spacing each frame so its children fit the width, overlapping when
 * they do not fit.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContentsStackView : MonoBehaviour
{
    [SerializeField]
    private float childSize = 250;

    [SerializeField]
    float maxSpacing = 20;

    HorizontalLayoutGroup horizontalLayoutGroup;
    RectTransform rect;

    void Awake()
    {
        horizontalLayoutGroup = GetComponent<HorizontalLayoutGroup>();
        rect = GetComponent<RectTransform>();
    }

    void Start()
    {

    }

    void Update()
    {
        float width = GetComponent<RectTransform>().rect.width;
        int childCount = transform.childCount;
        // Example: a width of 1000 with five children 250 wide gives (1000 - 1250) / 5.6 ≈ -44.6,
        // so the children overlap. With three children the spacing would be 74.4, which is capped
        // to maxSpacing. With no children the spacing ends up as maxSpacing.
        float space = (width - childSize * childCount) / (childCount * 1.12f);

        space = Mathf.Min(space, maxSpacing);

        horizontalLayoutGroup.spacing = space;
    }
}
