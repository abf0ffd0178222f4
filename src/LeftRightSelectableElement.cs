/*
 * A Selectable that cycles through a list of number/text options when navigation moves left or
 * right, shows the current option's text and raises OnValueChanged with its number. Initialize or
 * ForceChangeValue must run first to supply the options. The arrow images are visible only while
 * the element is selected, switched by OnSelect and OnDeselect.
 */
using System;
using Mole.AudioManagement;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LeftRightSelectableElement : Selectable
{
    [Header("Left Right Selectable Indicators")]
    [SerializeField]
    private Image _leftArrow;
    [SerializeField]
    private Image _rightArrow;
    [SerializeField]
    private TextMeshProUGUI _textMesh;

    /// <summary>
    /// Options in display order; the index wraps at both ends and must point into a non-empty array
    /// before any move or text update.
    /// </summary>
    private IntStringCombo[] _scrollSelectionOptions;
    /// <summary>
    /// Reports the option's number, not its index, so callers get back the values they supplied.
    /// </summary>
    public int CurrentScrollSelectionOption => _scrollSelectionOptions[_currentScrollIndex].number;
    private int _currentScrollIndex = 0;

    /// <summary>
    /// Fires only from left/right moves, never from Initialize or ForceChangeValue.
    /// </summary>
    public Action<int> OnValueChanged;

    /// <summary>
    /// When true, option changes leave the text untouched while the index and OnValueChanged still
    /// update.
    /// </summary>
    private bool _ignoreTextToDisplay;

    protected override void Start()
    {
        base.Start();
        UpdateArrowVisibility(false);
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        UpdateArrowVisibility(true);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData); // Call base first
        UpdateArrowVisibility(false);
    }

    public override void OnMove(AxisEventData eventData)
    {
        base.OnMove(eventData);

        if (eventData.moveDir == MoveDirection.Left)
        {
            HandleValueChange(false); // Left means choosing lower value
        }
        else if (eventData.moveDir == MoveDirection.Right)
        {
            HandleValueChange(true);  // Right means choosing higher value
        }
    }

    public void Initialize(IntStringCombo[] scrollSelectionOptions, int initCurrentScrollSelectionOption = -1, bool ignoreTextToDisplay = false)
    {
        _scrollSelectionOptions = scrollSelectionOptions;
        _ignoreTextToDisplay = ignoreTextToDisplay;
        // FindIndex gives -1 when no option carries the requested number, and Max turns that into
        // 0. With numbers {5,10,15}, asking for 10 picks index 1 and asking for 7 falls back to
        // the first option.
        _currentScrollIndex = Mathf.Max(0, Array.FindIndex(_scrollSelectionOptions, item => item.number == initCurrentScrollSelectionOption));

        UpdateText(_scrollSelectionOptions[_currentScrollIndex].text);
    }

    // used to force change the value when it may not have already been assigned
    // meant to not be used alongside Initialize()
    public void ForceChangeValue(int initCurrentScrollSelectionOption = -1)
    {
        _currentScrollIndex = Mathf.Max(0, Array.FindIndex(_scrollSelectionOptions, item => item.number == initCurrentScrollSelectionOption));
        UpdateText(_scrollSelectionOptions[_currentScrollIndex].text);
    }

    private void HandleValueChange(bool movedRight)
    {
        // With three options, a left move at index 0 gives -1, which wraps to 2; a right move at
        // index 2 gives 3, which wraps to 0.
        _currentScrollIndex += movedRight == true ? 1 : -1;

        if (_currentScrollIndex < 0)
        {
            _currentScrollIndex = _scrollSelectionOptions.Length - 1;
        }
        else if (_currentScrollIndex >= _scrollSelectionOptions.Length)
        {
            _currentScrollIndex = 0;
        }

        SoundManager.PlaySound(SoundType.UIMoveCursor);
        UpdateText(_scrollSelectionOptions[_currentScrollIndex].text);
        OnValueChanged?.Invoke(CurrentScrollSelectionOption);
    }

    private void UpdateArrowVisibility(bool isSelected)
    {
        if (_leftArrow != null)
        {
            _leftArrow.enabled = isSelected;
        }

        if (_rightArrow != null)
        {
            _rightArrow.enabled = isSelected;
        }
    }

    private void UpdateText(string text)
    {
        if(_ignoreTextToDisplay == true)
        {
            return;
        }

        if (_textMesh != null)
        {
            _textMesh.text = text;
        }
        else
        {
            Debug.LogError("Attmepted to update text for left/right selectable element, but no text found: " + this);
        }
    }

}
