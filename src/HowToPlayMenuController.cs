/*
 * Drives a how-to-play menu with a list of tip cards and a detail panel that shows the chosen
 * tip's localized title, description and screenshot. Enabling the menu selects the first card. The
 * public SelectTip fills the detail panel from a card's keys and sprite and remembers that card.
 * Screenshot sizing takes the card's preferred size or the menu default, multiplies it by the
 * card's scale, and can hand the sprite's aspect ratio to an AspectRatioFitter on the image.
 */
using Mole.AudioManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HowToPlayMenuController : MenuController
{
    [Header("Right Panel - Detail Display")]
    [SerializeField] private TextMeshProUGUI _detailTitleText;
    [SerializeField] private TextMeshProUGUI _detailDescriptionText;
    [SerializeField] private Image _detailScreenshotImage;
    [SerializeField] private GameObject _detailScreenshotContainer;
    
    [Header("Screenshot Display Settings")]
    [Tooltip("Default size for screenshots when tip doesn't specify a preferred size")]
    [SerializeField] private Vector2 _defaultScreenshotSize = new Vector2(400f, 300f);
    [Tooltip("Should screenshots preserve their aspect ratio?")]
    [SerializeField] private bool _preserveAspectRatio = true;

    [Header("Tip Cards (Add as many as needed)")]

    [Tooltip("These tip list items should already be set up in the scene hierarchy")]
    [SerializeField] private TipCardUI[] _tipCards;
    
    private TipCardUI _currentlySelectedTip;
    
    protected override void OnEnable()
    {
        base.OnEnable();
        
        // Select first tip by default if available
        if (_tipCards != null && _tipCards.Length > 0 && _tipCards[0] != null)
        {
            // Only the first slot is tried, so a null first card leaves the panel as it was even
            // if later cards exist.
            SelectTip(_tipCards[0]);
        }
    }
    
    /// <summary>
    /// Called by TipCardUI when a tip is selected. Updates the detail display.
    /// </summary>
    public void SelectTip(TipCardUI tipCard)
    {
        if (tipCard == null) return;
        
        _currentlySelectedTip = tipCard;
        
        // Update title
        if (_detailTitleText != null && !string.IsNullOrEmpty(tipCard.TitleKey))
        {
            // Runs only for a non-empty key, so a tip without one keeps the previous tip's title
            // on screen.
            _detailTitleText.text = tipCard.TitleKey.Localize(LocalizedTable.GameplayTips);
        }
        
        // Update description
        if (_detailDescriptionText != null && !string.IsNullOrEmpty(tipCard.DescriptionKey))
        {
            // Same rule as the title: an empty key keeps the old description.
            _detailDescriptionText.text = tipCard.DescriptionKey.Localize(LocalizedTable.GameplayTips);
        }
        
        // Update screenshot
        if (_detailScreenshotImage != null)
        {
            // Reached only when an image is assigned; without one the container keeps whatever
            // visibility it had.
            if (tipCard.ScreenshotSprite != null)
            {
                _detailScreenshotImage.sprite = tipCard.ScreenshotSprite;
                ApplyScreenshotSize(tipCard);
                
                if (_detailScreenshotContainer != null)
                {
                    _detailScreenshotContainer.SetActive(true);
                }
            }
            else
            {
                // Hide screenshot if no sprite specified
                if (_detailScreenshotContainer != null)
                {
                    _detailScreenshotContainer.SetActive(false);
                }
            }
        }
    }
    
    /// <summary>
    /// Applies size settings to the screenshot image based on tip preferences and menu defaults
    /// </summary>
    private void ApplyScreenshotSize(TipCardUI tipCard)
    {
        if (_detailScreenshotImage == null) return;
        
        var screenshotRect = _detailScreenshotImage.GetComponent<RectTransform>();
        if (screenshotRect == null) return;
        
        // Determine which size to use
        Vector2 sizeToUse;
        // A zero vector means the card gives no size. For example, no preference, the 400x300
        // default and a scale of 1.5 give 600x450.
        if (tipCard.PreferredScreenshotSize != Vector2.zero)
        {
            sizeToUse = tipCard.PreferredScreenshotSize;
        }
        else
        {
            sizeToUse = _defaultScreenshotSize;
        }
        
        // Apply scale multiplier
        sizeToUse *= tipCard.ScreenshotScale;
        
        // Set the image size
        screenshotRect.sizeDelta = sizeToUse;
        
        // Configure aspect ratio preservation
        var aspectRatioFitter = _detailScreenshotImage.GetComponent<AspectRatioFitter>();
        if (aspectRatioFitter != null)
        {
            // When enabled in FitInParent mode, the fitter sizes this rect from its parent, so the
            // sizeDelta set above mostly counts when the fitter is disabled or absent.
            aspectRatioFitter.enabled = _preserveAspectRatio;
            if (_preserveAspectRatio && tipCard.ScreenshotSprite != null)
            {
                aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
                // Calculate the aspect ratio from the sprite
                float spriteAspect = tipCard.ScreenshotSprite.rect.width / tipCard.ScreenshotSprite.rect.height;
                // A 1920x1080 sprite gives an aspect of about 1.78.
                aspectRatioFitter.aspectRatio = spriteAspect;
            }
        }
    }
    
    /// <summary>
    /// Gets the currently selected tip card
    /// </summary>
    public TipCardUI GetCurrentlySelectedTip()
    {
        // Null until SelectTip has run with a non-null card.
        return _currentlySelectedTip;
    }
}
