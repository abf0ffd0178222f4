/*
 * A tip card that shows its localized title and, when it is hovered, selected or clicked, asks the
 * enclosing HowToPlayMenuController to display it. The controller reads the card's keys,
 * screenshot, size and scale through the public properties.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class TipCardUI : MonoBehaviour, IPointerEnterHandler, ISelectHandler
{
    [Header("UI References")]
    [SerializeField] private TextMeshProUGUI _titleText;
    /// <summary>
    /// When left unassigned, Awake falls back to a Button on the same object; the click listener
    /// added there is removed in OnDestroy.
    /// </summary>
    [SerializeField] private Button _button;
    
    [Header("Localization Settings")]
    [SerializeField] private string _titleKey;
    [SerializeField] private string _descriptionKey;
    
    [Header("Optional Visual")]
    [SerializeField] private Sprite _screenshotSprite;
    
    [Header("Screenshot Sizing (Optional)")]
    [Tooltip("If set to non-zero, overrides the default screenshot size")]
    [SerializeField] private Vector2 _preferredScreenshotSize = Vector2.zero;
    
    [Tooltip("Scale multiplier for the screenshot (1.0 = normal size, 0.5 = half size, 2.0 = double size)")]
    [SerializeField] private float _screenshotScale = 1.0f;
    
    private HowToPlayMenuController _menuController;

    public string TitleKey => _titleKey;
    public string DescriptionKey => _descriptionKey;
    public Sprite ScreenshotSprite => _screenshotSprite;
    public Vector2 PreferredScreenshotSize => _preferredScreenshotSize;
    public float ScreenshotScale => _screenshotScale;

    private void Awake()
    {
        if (_button == null)
            _button = GetComponent<Button>();
            
        if (_button != null)
            _button.onClick.AddListener(OnButtonClicked);
    }

    private void Start()
    {
        // An empty key leaves the title text as it was set in the scene.
        if (!string.IsNullOrEmpty(_titleKey))
            _titleText.text = _titleKey.Localize(LocalizedTable.GameplayTips);

        // The controller is looked up in Start, so the null checks below make hover or selection
        // before then do nothing.
        _menuController = GetComponentInParent<HowToPlayMenuController>();
    }

    public void Initialize(string titleKey, string descriptionKey, Sprite screenshot = null, Vector2 preferredSize = new Vector2(), float scale = 1.0f)
    {
        _titleKey = titleKey;
        _descriptionKey = descriptionKey;
        _screenshotSprite = screenshot;
        _preferredScreenshotSize = preferredSize;
        _screenshotScale = scale;

        // Outside play mode only the fields change; in play mode the title is localized at once,
        // so the new title shows immediately.
        if (Application.isPlaying && _titleText != null)
            _titleText.text = _titleKey.Localize(LocalizedTable.GameplayTips);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (_menuController != null)
            _menuController.SelectTip(this);
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (_menuController != null)
            _menuController.SelectTip(this);
    }

    private void OnButtonClicked()
    {
        if (_menuController != null)
            _menuController.SelectTip(this);
    }

    private void OnDestroy()
    {
        if (_button != null)
            _button.onClick.RemoveListener(OnButtonClicked);
    }
}
