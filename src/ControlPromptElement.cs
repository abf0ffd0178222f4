/*
 * Shows one button icon in a UI row, scaling the sprite to a fixed height at its own aspect ratio
 * and resizing the container to match.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class ControlPromptElement : MonoBehaviour
{
    [Header("UI References")]
    public Image buttonPromptImage;

    [Header("Sizing")]
    public float baseIconHeight = 40f;
    public float extraHeightPadding = 4f;

    private RectTransform containerRect;

    private void Awake()
    {
        containerRect = GetComponent<RectTransform>();
    }

    public void SetPromptIcon(Sprite sprite)
    {
        if (sprite == null || buttonPromptImage == null || containerRect == null)
            return;

        buttonPromptImage.sprite = sprite;
        buttonPromptImage.SetNativeSize();

        // A 64x128 sprite with the default height of 40 gives scale 0.3125 and width 20, and the
        // container becomes 44 tall.
        float scaleFactor = baseIconHeight / sprite.rect.height;
        float desiredWidth = sprite.rect.width * scaleFactor;

        buttonPromptImage.rectTransform.sizeDelta = new Vector2(desiredWidth, baseIconHeight);

        float desiredElementHeight = baseIconHeight + extraHeightPadding;
        containerRect.sizeDelta = new Vector2(containerRect.sizeDelta.x, desiredElementHeight);

        // Rebuilds now so parent layout groups see the new size this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(containerRect);
    }
}
