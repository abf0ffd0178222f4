/*
 * Edits one versus ruleset through a form made of a name field, rounds and difficulty sliders,
 * toggles and a starting-planet selector. CreateNewRuleset or EditRuleset must run first to set
 * the ruleset being edited and fill the controls, and the slider and save handlers then work on
 * that object. Saving makes the lowercased name unique, copies every control back into the
 * ruleset, hands it to RulesetManager and GameManager, and raises OnCloseEditMenu with false.
 * Cancelling raises it with true and changes nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using System;
using System.Collections.Generic;

public class VersusRulesetEditMenuController : MenuController
{
	#region Ruleset Edit UI
	
	[Header("Ruleset Edit UI References")]
	[SerializeField] private TMP_InputField nameField;
	[SerializeField] private Slider roundsSlider;
	[SerializeField] private TextMeshProUGUI roundsValueText;
	/// <summary>
	/// The last snapped rounds value; OnRoundsChanged compares against it to tell which way the
	/// slider moved.
	/// </summary>
	private float _roundsLastSliderValue;
	[SerializeField] private Toggle _randomizePlanetOrderToggle;
	[SerializeField] private Toggle _randomizeLevelOrderToggle;
	[SerializeField] private LeftRightSelectableElement _startingPlanetLeftRightSelectableElement;
	[SerializeField] private PlanetRegionNameDataSO _planetRegionNameDataSO;
	[SerializeField] private Slider difficultySlider;
	[SerializeField] private TextMeshProUGUI difficultyValueText;
	[SerializeField] private Toggle powerupsToggle;
	[SerializeField] private Toggle allowSkipLevelToggle;
	
	/// <summary>
	/// For EditRuleset this is the caller's own object, so saving changes it in place.
	/// </summary>
	private SerializableRuleset _activeEditingRuleset;
	private bool _isNewRuleset;
	
	/// <summary>
	/// The argument is true on cancel and false after a save.
	/// </summary>
	public event Action<bool> OnCloseEditMenu;
	
	#endregion

	protected override void OnEnable()
	{
		base.OnEnable();
		UpdateDifficultyLabel();
	}
	
	
	public void CreateNewRuleset()
	{
		// A new ruleset starts at 20 rounds, difficulty 1.0 (shown as 5), no randomizing, the
		// first unlocked planet, and powerups and level skipping turned on.
		_activeEditingRuleset = new();
		_isNewRuleset = true;

		nameField.text = "";
		roundsSlider.value = 20;
		UpdateRoundsLabel();
		
		_randomizePlanetOrderToggle.isOn = false;
		_randomizeLevelOrderToggle.isOn = false;
		PrepLeftRightSelectableElements(ruleset:null, isCreatingNewRuleset: true);
		
		difficultySlider.value = ConvertInternalToDisplayDifficulty(1.0f);
		UpdateDifficultyLabel();
		
		powerupsToggle.isOn = true;
		allowSkipLevelToggle.isOn = true;
	}

	public void EditRuleset(SerializableRuleset ruleset)
	{
		_activeEditingRuleset = ruleset;
		_isNewRuleset = false;

		nameField.text = ruleset.rulesetName;
		roundsSlider.value = ruleset.roundsToPlay;
		UpdateRoundsLabel();
		
		_randomizePlanetOrderToggle.isOn = ruleset.randomizePlanetOrder;
		_randomizeLevelOrderToggle.isOn = ruleset.randomizeLevelOrder;
		PrepLeftRightSelectableElements(ruleset, isCreatingNewRuleset: false);
		
		difficultySlider.value = ConvertInternalToDisplayDifficulty(ruleset.gameDifficultyMultiplier);
		UpdateDifficultyLabel();
		
		powerupsToggle.isOn = ruleset.powerupsEnabled;
		allowSkipLevelToggle.isOn = ruleset.allowSkipLevel;
	}

	
	#region Left Right Selectable Elements
	
	private void PrepLeftRightSelectableElements(SerializableRuleset ruleset, bool isCreatingNewRuleset)
	{
		// The selector lists the unlocked planet regions; a new ruleset starts at option 0 and an
		// edited one at its stored choice.
		_startingPlanetLeftRightSelectableElement.Initialize(
			_planetRegionNameDataSO.GetUnlockedAssets(),
			isCreatingNewRuleset ? 0 : ruleset.PlanetRegionNameDataSOIntSelected);
	}
	
	#endregion
	
	#region Rounds
	
	public void OnRoundsChanged()
	{
		float currentValue = roundsSlider.value;
		
		float snappedValue;

		// Snaps to multiples of 5 in the direction of travel: from 20, moving to 22 gives 25; from
		// 25, moving to 23 gives 20. The clamp keeps the result inside the slider's bounds.
		if (currentValue > _roundsLastSliderValue) 
		{
			snappedValue = Mathf.Ceil(currentValue / 5) * 5;
		}
		else if (currentValue < _roundsLastSliderValue) 
		{
			snappedValue = Mathf.Floor(currentValue / 5) * 5;
		}
		else return;

		snappedValue = Mathf.Clamp(snappedValue, roundsSlider.minValue, roundsSlider.maxValue); 
		roundsSlider.value = snappedValue;
		// Storing the snapped value means a repeated call with the same slider value returns early
		// and changes nothing.
		_roundsLastSliderValue = snappedValue;

		UpdateRoundsLabel();
	}

	private void UpdateRoundsLabel()
	{
		if (roundsValueText != null)
			roundsValueText.text = $"First to win {roundsSlider.value:0} Rounds";
	}
	
	#endregion
	
	#region Difficulty
	
	public void OnDifficultyChanged()
	{
		UpdateDifficultyLabel();
	}

	private void UpdateDifficultyLabel()
	{
		if (difficultyValueText != null)
			difficultyValueText.text = $"Difficulty ({difficultySlider.value:0})";
	}
	
	#endregion

	#region Save & Cancel Ruleset Edits
	
	public void OnSaveChangesToRulesetClicked()
	{
		// Names are compared case-insensitively after trimming, and the lowercased form is the one
		// that gets stored.
		string origName = nameField.text.Trim().ToLower();
		string newName = origName;
		
		var existingNames = new HashSet<string>(
			RulesetManager.Instance.GetAllRulesets().Select(r => r.RulesetName.ToLower()));

		if (string.IsNullOrEmpty(origName))
		{
			// An edit with a blank name keeps the ruleset's previous name.
			if (!_isNewRuleset)
			{
				newName = _activeEditingRuleset.rulesetName.ToLower();
				Debug.LogWarning("Empty name detected. Reverting to previous name '" + newName + "'");
			}
			else 
			{
				// A new ruleset with a blank name gets the first free 'custom N', counting from 1:
				// if 'custom 1' and 'custom 2' exist, it becomes 'custom 3'.
				int customCount = 1;
				string baseCustomName;
				
				do
				{
					baseCustomName = $"custom {customCount}";
					customCount++;
				}
				while (existingNames.Contains(baseCustomName));
				
				newName = baseCustomName;
				
				int suffix = 1;
				string uniqueName = newName;
				while (existingNames.Contains(uniqueName))
				{
					uniqueName = $"{newName}.{suffix}";
					suffix++;
				}
				newName = uniqueName;
				
				Debug.LogWarning("Empty name detected. Generated unique name: '" + newName + "'");
			}
		}
		else if (_isNewRuleset || origName != _activeEditingRuleset.rulesetName.ToLower())
		{
			// A new or changed name gets '.1', '.2' and so on appended until it is free, so with
			// 'arena' and 'arena.1' taken, 'arena' becomes 'arena.2'. Keeping the same name skips
			// this, so a ruleset does not clash with itself.
			string uniqueName = origName;
			int suffix = 1;
			
			while (existingNames.Contains(uniqueName))
			{
				uniqueName = $"{origName}.{suffix}";
				suffix++;
			}
			
			if (uniqueName != origName)
			{
				Debug.LogWarning($"Name '{origName}' already exists. Auto-renaming to '{uniqueName}'");
			}
			newName = uniqueName;
		}

		// Captured before the name is overwritten below; it is null for a new ruleset.
		string oldName = _isNewRuleset ? null : _activeEditingRuleset.rulesetName;

		_activeEditingRuleset.rulesetName = newName;
		_activeEditingRuleset.roundsToPlay = Mathf.RoundToInt(roundsSlider.value);
		_activeEditingRuleset.randomizePlanetOrder = _randomizePlanetOrderToggle.isOn;
		_activeEditingRuleset.randomizeLevelOrder = _randomizeLevelOrderToggle.isOn;
		_activeEditingRuleset.planetRegionNameDataSOIntSelected =
			_startingPlanetLeftRightSelectableElement.CurrentScrollSelectionOption;
		// Stored as the internal multiplier; see the conversions at the end.
		_activeEditingRuleset.gameDifficultyMultiplier = ConvertDisplayToInternalDifficulty(difficultySlider.value);
		_activeEditingRuleset.powerupsEnabled = powerupsToggle.isOn;
		_activeEditingRuleset.allowSkipLevel = allowSkipLevelToggle.isOn;
		_activeEditingRuleset.LastUsed = DateTime.UtcNow;

		RulesetManager.Instance.AddCustomRuleset(_activeEditingRuleset, oldName);
		GameManager.Instance.SetRuleset(_activeEditingRuleset);

		OnCloseEditMenu.Invoke(false);
	}

	public void OnCancelEditClicked()
	{
		Debug.Log("Canceled ruleset editing.");
		OnCloseEditMenu.Invoke(true);
	}
	
	#endregion

	#region Difficulty Conversions

	private float ConvertInternalToDisplayDifficulty(float internalValue)
	{
		// Display equals round((internal - 0.5) x 10), so 1.0 shows as 5 and 0.5 as 0.
		return Mathf.Round((internalValue - 0.5f) * 10f);
	}

	private float ConvertDisplayToInternalDifficulty(float displayValue)
	{
		// The inverse of the display conversion, rounded to one decimal: 5 gives 1.0 and 7 gives
		// 1.2.
		return Mathf.Round((displayValue / 10f + 0.5f) * 10f) / 10f;
	}

	#endregion

	
}
