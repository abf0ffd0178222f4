/*
 * Drives the character customization preview. Five LeftRightSelectableElement scrollers each pick
 * an option number, which is looked up in a data asset to update the shape, color, eyes, hat or
 * face-set image and the shape's stat icons. The three MenuOpened methods clamp a starting option,
 * draw it directly, then fill their selectors from unlocked assets. The stored shape number picks
 * which eyes and hats data apply, so the shape must be set before accessories are shown or
 * randomized. Public members expose current selections and random unlocked picks.
 */
using Mole.AudioManagement;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class PlayerPreviewCustomManager : MonoBehaviour
{
    #region Main Shape

    [Header("Shape Selector")]
    [SerializeField]
    private Image _mainShapeImage;
    /// <summary>
    /// Cached in Awake; UpdateImageRectTransformBasedOnSprite resizes it whenever the sprite
    /// changes.
    /// </summary>
    private RectTransform _mainShapeImageRectTransform;
    
    [SerializeField]
    private LeftRightSelectableElement _mainShapeSelectableElement;
    
    [SerializeField] 
    private ShapeStatRankingHelper _speedStatRankingHelper;
    [SerializeField]
    private ShapeStatRankingHelper _weightStatRankingHelper;
    [SerializeField]
    private ShapeStatRankingHelper _handlingStatRankingHelper;
    [SerializeField]
    private ShapeStatRankingHelper _chargeTimeStatRankingHelper;
    
    [SerializeField]
    private PlayerShapeDataSO _playerShapeDataSO;
    public int MainShapeCurrentScrollSelectionOption => _mainShapeSelectableElement.CurrentScrollSelectionOption;

    /// <summary>
    /// Shape option last shown or randomly picked; it indexes _playerEyesDataArray and
    /// _playerHatsDataArray directly, so those arrays need an entry at every shape number in use.
    /// </summary>
    private int _currentShapeEnumValue;

    /// <summary>
    /// Reading this has a side effect: it stores the random unlocked shape as current, which
    /// changes the data that later eyes and hats lookups read.
    /// </summary>
    public int GetRandomShape
    {
        get
        {
            _currentShapeEnumValue = _playerShapeDataSO.GetUnlockedAssets().GetRandomItem().number;
            return _currentShapeEnumValue;
        }
    }

    #endregion

    #region Color

    [Header("Color Selector")]
    [SerializeField]
    private LeftRightSelectableElement _colorSelectableElement;
    public int ColorCurrentScrollSelectionOption => _colorSelectableElement.CurrentScrollSelectionOption;
    
    [SerializeField]
    private PlayerColorDataSO _playerColorDataSO;
    /// <summary>
    /// Looks the color up by the enum's integer value.
    /// </summary>
    public Color GetPlayerColor(PlayerColor colorEnum) => _playerColorDataSO.GetData((int)colorEnum).Color;
    
    public PlayerColor GetNextAvailablePlayerColor() => PlayerManager.Instance.GetNextAvailableColor(_playerColorDataSO);
    
    public PlayerColor GetRandomAvailablePlayerColor() => PlayerManager.Instance.GetRandomAvailableColor(_playerColorDataSO);
    
    #endregion

    #region Accessories

    [Header("Eyes Selector")]
    [SerializeField]
    private Image _eyesImage;
    private RectTransform _eyesImageRectTransform;
    
    [SerializeField]
    private LeftRightSelectableElement _eyesSelectableElement;
    public int EyesCurrentScrollSelectionOption => _eyesSelectableElement.CurrentScrollSelectionOption;

    /// <summary>
    /// Picks from the eyes data for the current shape, so read it after the shape is set, for
    /// example after GetRandomShape.
    /// </summary>
    public int GetRandomEyes => PlayerEyesDataToUseSO.GetUnlockedAssets().GetRandomItem().number;
    
    [SerializeField]
    private PlayerShapeDataSO[] _playerEyesDataArray;

    /// <summary>
    /// Shape number 2 reads the array's third entry.
    /// </summary>
    private PlayerShapeDataSO PlayerEyesDataToUseSO => _playerEyesDataArray[_currentShapeEnumValue];
    
    public Sprite GetPlayerEyesSprite(PlayerEyes eyes) => PlayerEyesDataToUseSO.GetData((int)eyes).Sprite;
    
    
    
    
    [Header("Hats Selector")]
    [SerializeField]
    private Image _hatsImage;
    private RectTransform _hatsImageRectTransform;
    
    [SerializeField]
    private LeftRightSelectableElement _hatsSelectableElement;
    public int HatsCurrentScrollSelectionOption => _hatsSelectableElement.CurrentScrollSelectionOption;
    
    /// <summary>
    /// Like GetRandomEyes, this depends on the shape chosen beforehand.
    /// </summary>
    public int GetRandomHat => PlayerHatsDataToUseSO.GetUnlockedAssets().GetRandomItem().number;
    
    [SerializeField]
    private PlayerShapeDataSO[] _playerHatsDataArray;

    private PlayerShapeDataSO PlayerHatsDataToUseSO => _playerHatsDataArray[_currentShapeEnumValue];
    
    public Sprite GetPlayerHatsSprite(PlayerHats hat) => PlayerHatsDataToUseSO.GetData((int)hat).Sprite;
    
    #endregion

    #region Face Set

    [Header("Face Set Selector")]
    [SerializeField]
    private Image _faceSetImage;
    
    [SerializeField]
    private Image _faceSetBackgroundImageToColor;

    [SerializeField]
    private LeftRightSelectableElement _faceSetSelectableElement;
    public int FaceSetCurrentScrollSelectionOption => _faceSetSelectableElement.CurrentScrollSelectionOption;
    
    /// <summary>
    /// The face-set option number is cast to CharacterName, so the selector's option numbers must
    /// match the enum's values.
    /// </summary>
    public CharacterFaceSet CharacterFaceSetInstanceCurrentlySelected => _masterCharacterFaceCollection.GetPlayerPortraitsCollection((CharacterName)FaceSetCurrentScrollSelectionOption).Value;

    [SerializeField]
    private PlayerFaceSetDataSO _playerFaceSetDataSO;

    /// <summary>
    /// The random unlocked entry's number is cast to CharacterName and looked up in the master
    /// collection.
    /// </summary>
    public CharacterFaceSet GetRandomFaceSet => _masterCharacterFaceCollection.GetPlayerPortraitsCollection((CharacterName)(_playerFaceSetDataSO.GetUnlockedAssets().GetRandomItem().number)).Value;
    
    #endregion
    
    [SerializeField]
    private MasterCharacterFaceCollection _masterCharacterFaceCollection;

    /// <summary>
    /// Null when the collection has no set for the character, which leaves the face-set image
    /// without a sprite.
    /// </summary>
    private Sprite GetPlayerFaceSetSprite(CharacterName character) => _masterCharacterFaceCollection.GetPlayerPortraitsCollection(character)?.defaultFace;
    
    /// <summary>
    /// Rect transforms are cached before ShapeSelectMenuOpened(-1), which resizes the shape image;
    /// -1 falls back to option 1.
    /// </summary>
    private void Awake()
    {
        _mainShapeImageRectTransform = _mainShapeImage.GetComponent<RectTransform>();
        _eyesImageRectTransform = _eyesImage.GetComponent<RectTransform>();
        _hatsImageRectTransform = _hatsImage.GetComponent<RectTransform>();
        ShapeSelectMenuOpened(-1);
    }

    /// <summary>
    /// The SetValuesOnStart() in the LEftRightSelectableElements would trigger the events, so we wait for that on the Start to subscribe the events
    /// </summary>
    private void Start()
    {
        _mainShapeSelectableElement.OnValueChanged += UpdateShapeSprite;
        _colorSelectableElement.OnValueChanged += UpdateShapeColor;
        _eyesSelectableElement.OnValueChanged += UpdateEyeAccessory;
        _hatsSelectableElement.OnValueChanged += UpdateHatAccessory;
        _faceSetSelectableElement.OnValueChanged += UpdateFaceSet;
    }

    private void OnDestroy()
    {
        _mainShapeSelectableElement.OnValueChanged -= UpdateShapeSprite;
        _colorSelectableElement.OnValueChanged -= UpdateShapeColor;
        _eyesSelectableElement.OnValueChanged -= UpdateEyeAccessory;
        _hatsSelectableElement.OnValueChanged -= UpdateHatAccessory;
        _faceSetSelectableElement.OnValueChanged -= UpdateFaceSet;
    }
    
    /// <summary>
    /// Shows the sprite at twice its pixel size, so a 32x48 sprite gets a 64x96 sizeDelta.
    /// </summary>
    private void UpdateImageRectTransformBasedOnSprite(Sprite newSprite, Image image, RectTransform rectTransform)
    {
        image.sprite = newSprite;
        Vector2 originalSize = newSprite.rect.size;
        rectTransform.sizeDelta = new Vector2(originalSize.x * 2, originalSize.y * 2);
    }

    /// <summary>
    /// Options of 0 or below become 1. The tint resets to white, the shape and its stats are drawn,
    /// the selector is filled from unlocked shapes, and eyes and hats are hidden.
    /// </summary>
    public void ShapeSelectMenuOpened(int previouslySelectedEnumOption)
    {
        previouslySelectedEnumOption = previouslySelectedEnumOption > 0 ? previouslySelectedEnumOption : 1;
        _mainShapeImage.color = Color.white;
        _mainShapeImage.enabled = true;
        UpdateShapeSprite(previouslySelectedEnumOption);
        _mainShapeSelectableElement.Initialize(_playerShapeDataSO.GetUnlockedAssets(), previouslySelectedEnumOption, false);
        ToggleAllAccessoryImages(false);
    }

    private void UpdateShapeSprite(int currentScrollSelectionOption)
    {
        ShapeAndSpriteData shapeAndSpriteData = _playerShapeDataSO.GetData(currentScrollSelectionOption);
        UpdateImageRectTransformBasedOnSprite(shapeAndSpriteData.Sprite, _mainShapeImage, _mainShapeImageRectTransform);
        UpdateShapeStats(shapeAndSpriteData.ShapeStats);
        // Stored after the sprite and stats are drawn; from then on eyes and hats lookups use this
        // shape.
        _currentShapeEnumValue = currentScrollSelectionOption;
    }

    private void UpdateShapeStats(ShapeStats shapeStats)
    {
        // Handling shows BaseLinearDragRanking and charge time shows BaseMaxDashRanking.
        _speedStatRankingHelper.UpdateVisibleStatIconCount(shapeStats.BaseSpeedRanking);
        _weightStatRankingHelper.UpdateVisibleStatIconCount(shapeStats.BaseMassRanking);
        _handlingStatRankingHelper.UpdateVisibleStatIconCount(shapeStats.BaseLinearDragRanking);
        _chargeTimeStatRankingHelper.UpdateVisibleStatIconCount(shapeStats.BaseMaxDashRanking);
    }

    /// <summary>
    /// Options of 0 or below become 1; the color is previewed on the shape before the selector is
    /// filled, and accessories are hidden.
    /// </summary>
    public void ColorSelectMenuOpened(int previouslySelectedEnumOption)
    {
        previouslySelectedEnumOption = previouslySelectedEnumOption > 0 ? previouslySelectedEnumOption : 1;
        UpdateShapeColor(previouslySelectedEnumOption);
        _colorSelectableElement.Initialize(_playerColorDataSO.GetUnlockedAssets(), previouslySelectedEnumOption, false);
        ToggleAllAccessoryImages(false);
    }

    /// <summary>
    /// Tints the main shape image instead of swapping its sprite.
    /// </summary>
    private void UpdateShapeColor(int currentScrollSelectionOption) => _mainShapeImage.color = _playerColorDataSO.GetData(currentScrollSelectionOption).Color;

    /// <summary>
    /// Disabling hides eyes and hats together; enabling turns on only the eyes, because
    /// UpdateHatAccessory decides hat visibility and option 0 means no hat.
    /// </summary>
    private void ToggleAllAccessoryImages(bool enable)
    {
        _eyesImage.enabled = enable;
        if (!enable)
        {
            _hatsImage.enabled = enable;
        }
    }

    /// <summary>
    /// Eyes and face set fall back to 1 when below 1, and hats fall back to 0 when negative,
    /// because hat 0 means no hat. Eyes and hats read data for the current shape.
    /// </summary>
    public void AccessoriesSelectMenuOpened(int eyesPreviouslySelectedEnumOption, int hatsPreviouslySelectedEnumOption, int faceSetPreviouslySelectedEnumOption)
    {
        eyesPreviouslySelectedEnumOption = eyesPreviouslySelectedEnumOption > 0 ? eyesPreviouslySelectedEnumOption : 1;
        UpdateEyeAccessory(eyesPreviouslySelectedEnumOption);
        _eyesSelectableElement.Initialize(PlayerEyesDataToUseSO.GetUnlockedAssets(), eyesPreviouslySelectedEnumOption, false);

        hatsPreviouslySelectedEnumOption = hatsPreviouslySelectedEnumOption >= 0 ? hatsPreviouslySelectedEnumOption : 0;
        UpdateHatAccessory(hatsPreviouslySelectedEnumOption);
        _hatsSelectableElement.Initialize(PlayerHatsDataToUseSO.GetUnlockedAssets(), hatsPreviouslySelectedEnumOption, false);

        // The face-set background copies the shape's current tint.
        _faceSetBackgroundImageToColor.color = _mainShapeImage.color;
        faceSetPreviouslySelectedEnumOption = faceSetPreviouslySelectedEnumOption > 0 ? faceSetPreviouslySelectedEnumOption : 1;
        UpdateFaceSet(faceSetPreviouslySelectedEnumOption);
        _faceSetSelectableElement.Initialize(_playerFaceSetDataSO.GetUnlockedAssets(), faceSetPreviouslySelectedEnumOption, false);
        
        // Hats were already shown or hidden by UpdateHatAccessory above, so only the eyes change
        // here.
        ToggleAllAccessoryImages(true);
    }

    private void UpdateEyeAccessory(int currentScrollSelectionOption) => UpdateImageRectTransformBasedOnSprite(PlayerEyesDataToUseSO.GetData(currentScrollSelectionOption).Sprite, _eyesImage, _eyesImageRectTransform);

    private void UpdateHatAccessory(int currentScrollSelectionOption)
    {
        // Option 0 hides the hat and skips the sprite lookup.
        if (currentScrollSelectionOption == 0)
        {
            _hatsImage.enabled = false;
            return;
        }
        _hatsImage.enabled = true;
        UpdateImageRectTransformBasedOnSprite(PlayerHatsDataToUseSO.GetData(currentScrollSelectionOption).Sprite, _hatsImage, _hatsImageRectTransform);
    }

    private void UpdateFaceSet(int currentScrollSelectionOption) => _faceSetImage.sprite = GetPlayerFaceSetSprite((CharacterName)currentScrollSelectionOption);
}
