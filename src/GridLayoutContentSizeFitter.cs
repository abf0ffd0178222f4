using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GridLayoutGroup))]
[ExecuteAlways]
public class GridLayoutContentSizeFitter : MonoBehaviour, ILayoutElement
{
    private GridLayoutGroup gridLayout;
    private RectTransform rectTransform;

    // -1 means no preferred width. We'll return that.
    public float minWidth => -1;
    public float preferredWidth => -1;
    public float flexibleWidth => -1;

    public float minHeight => -1;
    public float flexibleHeight => -1;

    // This is the important part: calculate the preferred height dynamically.
    public float preferredHeight
    {
        get
        {
            if (gridLayout == null || rectTransform == null)
                return -1;

            // childCount includes inactive children, so hidden items still reserve rows.
            int childCount = rectTransform.childCount;
            if (childCount == 0)
                return gridLayout.padding.top + gridLayout.padding.bottom;

            int constraintCount = gridLayout.constraintCount;
            // constraintCount is treated as the column count; a value of 0 or less falls back to a
            // single column.
            if (constraintCount <= 0) constraintCount = 1;

            // Compute number of rows needed
            int rows = Mathf.CeilToInt((float)childCount / constraintCount);

            float cellHeight = gridLayout.cellSize.y;
            float vSpacing = gridLayout.spacing.y;
            float totalPadding = gridLayout.padding.top + gridLayout.padding.bottom;

            // Example: 7 children over 3 columns gives 3 rows. With a cell height of 100, spacing
            // of 10 and padding of 20 top and bottom: 40 + 300 + 20 = 360.
            float totalHeight = totalPadding + rows * cellHeight + (rows - 1) * vSpacing;
            return totalHeight;
        }
    }

    /// <summary>
    /// Priority 1 outranks the GridLayoutGroup's own layout values, so this height is the one
    /// parent fitters use.
    /// </summary>
    public int layoutPriority => 1;

    void Awake()
    {
        gridLayout = GetComponent<GridLayoutGroup>();
        rectTransform = GetComponent<RectTransform>();
    }

    void OnEnable()
    {
        // Fetches the references again if they are still null when the component is enabled, since
        // preferredHeight returns -1 without them.
        if (gridLayout == null)
            gridLayout = GetComponent<GridLayoutGroup>();
        if (rectTransform == null)
            rectTransform = GetComponent<RectTransform>();
    }

    // These methods are invoked by Unity's layout system.
    // Since we override preferredHeight, minHeight, etc., 
    // we don't need to do extra calculations here.
    public void CalculateLayoutInputHorizontal() { }
    public void CalculateLayoutInputVertical() { }
}
