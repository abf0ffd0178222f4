/*
 * Lists every ruleset as a row of label, edit and delete buttons, rebuilt each time the menu is
 * enabled and ordered by most recent use first. Choosing a row sets the game's ruleset and raises
 * OnRulesetSelected, while edit and create raise OnEditCreateRuleset with the custom ruleset or
 * null. Deletion goes through a confirmation overlay. Opening it stores the row index and name,
 * the confirm choice deletes and rebuilds, and ReopenMenuAfterDeletion later uses and clears that
 * state to restore selection. After each rebuild, explicit navigation links the rows with the
 * create and back buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VersusRulesetSelectionMenuController : MenuController
{
    [Header("Versus Ruleset Controller Values")]
    [SerializeField] private Transform scrollViewContentRoot;
    [SerializeField] private GameObject rulesetButtonPrefab;
    [SerializeField] private Button _createButton;
    [SerializeField] private Button _backButton;

    [Header("Confirm Deletion Menu Values")]
    [SerializeField] private MenuController _confirmDeletionMenuController;
    [SerializeField] private TextMeshProUGUI _rulesetToDeleteTextMesh;

    /// <summary>
    /// An empty name and -1 together mean no deletion is pending. OnDeleteRulesetClicked sets them,
    /// and only ReopenMenuAfterDeletion resets them.
    /// </summary>
    private string _rulesetToDelete = "";
    private int _previouslySelectedIndexDeleteConfirmationMenuOpened = -1;
    /// <summary>
    /// Each entry is one row whose first three children are the label, edit and delete buttons, in
    /// that order. Navigation and the deletion lookup index children by that order, so a row with
    /// fewer children throws.
    /// </summary>
    private readonly List<GameObject> _spawnedRuleButtons = new();

    public event Action OnRulesetSelected;
    public event Action<SerializableRuleset> OnEditCreateRuleset;

    protected override void OnEnable()
    {
        base.OnEnable();
        PopulateRulesetButtons();
    }

    private void PopulateRulesetButtons()
    {
        foreach (GameObject button in _spawnedRuleButtons)
        {
            // Destroy takes effect at the end of the frame, while the list is emptied at once, so
            // only the new rows are tracked from here on.
            if (button != null) Destroy(button);
        }
        _spawnedRuleButtons.Clear();

        // Get all rulesets using MRU order
        IEnumerable<IRulesetData> allRulesetsWithMRU = RulesetManager.Instance.GetAllRulesetsWithMRU();
        // OrderByDescending is stable, so rulesets with equal LastUsed keep the order the manager
        // returned.
        List<IRulesetData> sortedRulesets = allRulesetsWithMRU.OrderByDescending(r => r.LastUsed).ToList();

        foreach (IRulesetData ruleset in sortedRulesets)
        {
            GameObject newButtonObj = Instantiate(rulesetButtonPrefab, scrollViewContentRoot);
            _spawnedRuleButtons.Add(newButtonObj);
            RulesetEntryUI entryUI = newButtonObj.GetComponent<RulesetEntryUI>();
            entryUI.Setup(
                ruleset.RulesetName,
                ruleset.IsCustom,
                OnSelectRulesetClicked,
                OnEditRulesetClicked,
                OnDeleteRulesetClicked
            );
        }

        // Instantiate with a parent appends each row as the last child. If the back button shares
        // that parent, this moves it after the new rows.
        _backButton.transform.SetAsLastSibling();
        SetupExplicitNavigation();
    }

    public void OnSortButtonClicked()
    {
    }

    public void OnSelectRulesetClicked(string rulesetName)
    {
        // Looked up by name in the full ruleset list. The first match wins, and an unknown name
        // does nothing.
        IRulesetData targetRuleset = RulesetManager.Instance.GetAllRulesets().FirstOrDefault(r => r.RulesetName == rulesetName);
        if (targetRuleset != null)
        {
            GameManager.Instance.SetRuleset(targetRuleset, RulesetManager.Instance);
            OnRulesetSelected?.Invoke();
        }
    }

    public void OnEditRulesetClicked(string rulesetName)
    {
        SerializableRuleset rulesetToEdit = RulesetManager.Instance.FindCustomRulesetFromName(rulesetName);
        if (rulesetToEdit != null)
        {
            OnEditCreateRuleset?.Invoke(rulesetToEdit);
        }
        else
        {
            Debug.LogWarning($"Custom ruleset not found for editing: {rulesetName}");
        }
    }

    public void OnDeleteRulesetClicked(string rulesetName)
    {
        GameObject buttonObjectClicked = CurrentlySelectedGameObject;
        // Finds the row whose label, edit or delete button is selected now, or -1 if none matches.
        // For example, with the third row's delete button selected this gives 2.
        _previouslySelectedIndexDeleteConfirmationMenuOpened = _spawnedRuleButtons.FindIndex(b => b.transform.GetChild(0).gameObject == buttonObjectClicked || b.transform.GetChild(1).gameObject == buttonObjectClicked || b.transform.GetChild(2).gameObject == buttonObjectClicked);
        _rulesetToDelete = rulesetName;
        _rulesetToDeleteTextMesh.text = rulesetName;
        ParentUIMenusManager.OpenOverlayMenu(_confirmDeletionMenuController);
    }

    public void OnConfirmDeletionChoice(bool delete)
    {
        if (delete)
        {
            // Rows are rebuilt at once so the deleted entry disappears. The overlay closes whether
            // or not the user confirmed.
            RulesetManager.Instance.DeleteCustomRuleset(_rulesetToDelete);
            PopulateRulesetButtons();
        }
        ParentUIMenusManager.CloseMenu();
    }

    public bool ReopenMenuAfterDeletion()
    {
        // Returns true only when a delete confirmation was opened from a row. It then clears that
        // state, so a second call returns false.
        if (_rulesetToDelete.Length > 0 && _previouslySelectedIndexDeleteConfirmationMenuOpened >= 0)
        {
            if (_spawnedRuleButtons.Count > 0)
            {
                // Clamped because the list may have shrunk. Deleting the last of four rows (index
                // 3) leaves three, so selection moves to index 2. With no rows left, focus goes to
                // the create button.
                _previouslySelectedIndexDeleteConfirmationMenuOpened = Mathf.Clamp(_previouslySelectedIndexDeleteConfirmationMenuOpened, 0, _spawnedRuleButtons.Count - 1);
                _spawnedRuleButtons[_previouslySelectedIndexDeleteConfirmationMenuOpened].transform.GetChild(0).GetComponent<Button>().Select();
            }
            else
            {
                _createButton.Select();
            }

            _rulesetToDelete = "";
            _previouslySelectedIndexDeleteConfirmationMenuOpened = -1;
            return true;
        }

        return false;
    }

    public void OnCreateRulesetClicked()
    {
        OnEditCreateRuleset?.Invoke(null);
    }

    private void SetupExplicitNavigation()
    {
        // Setup navigation between ruleset buttons and create/back buttons
        int count = _spawnedRuleButtons.Count;
        for (int i = 0; i < count; i++)
        {
            Transform buttonContainer = _spawnedRuleButtons[i].transform;
            Button labelButton = buttonContainer.GetChild(0).GetComponent<Button>();
            // Inactive edit or delete buttons are treated as absent so navigation skips them.
            Button editButton = buttonContainer.GetChild(1).gameObject.activeSelf ? buttonContainer.GetChild(1).GetComponent<Button>() : null;
            Button deleteButton = buttonContainer.GetChild(2).gameObject.activeSelf ? buttonContainer.GetChild(2).GetComponent<Button>() : null;

            // Get neighbors
            GameObject prevButton = (i > 0) ? _spawnedRuleButtons[i - 1] : null;
            GameObject nextButton = (i < count - 1) ? _spawnedRuleButtons[i + 1] : null;

            // Up/Down navigation for label buttons
            Transform prevContainer = prevButton?.transform;
            Transform nextContainer = nextButton?.transform;
            Button prevLabelButton = prevContainer ? prevContainer.GetChild(0).GetComponent<Button>() : null;
            Button nextLabelButton = nextContainer ? nextContainer.GetChild(0).GetComponent<Button>() : null;

            // Neighbouring edit and delete buttons, if shown
            Button prevEditButton = prevContainer && prevContainer.GetChild(1).gameObject.activeSelf ? prevContainer.GetChild(1).GetComponent<Button>() : null;
            Button nextEditButton = nextContainer && nextContainer.GetChild(1).gameObject.activeSelf ? nextContainer.GetChild(1).GetComponent<Button>() : null;
            Button prevDeleteButton = prevContainer && prevContainer.GetChild(2).gameObject.activeSelf ? prevContainer.GetChild(2).GetComponent<Button>() : null;
            Button nextDeleteButton = nextContainer && nextContainer.GetChild(2).gameObject.activeSelf ? nextContainer.GetChild(2).GetComponent<Button>() : null;

            // Horizontal navigation between label, edit, and delete buttons
            Button editBtnOrNull = editButton != null ? editButton : null;
            Button deleteBtnOrNull = deleteButton != null ? deleteButton : null;

            // Left and right wrap around the row. The label goes right to edit and left to delete,
            // falling back to whichever exists. The first row leads up to create and the last
            // leads down to back.
            Navigation labelNav = new()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = i == 0 ? _createButton : prevLabelButton,
                selectOnDown = i == count - 1 ? _backButton : nextLabelButton,
                selectOnLeft = deleteBtnOrNull != null ? deleteBtnOrNull : (editBtnOrNull != null ? editBtnOrNull : null),
                selectOnRight = editBtnOrNull != null ? editBtnOrNull : (deleteBtnOrNull != null ? deleteBtnOrNull : null)
            };
            labelButton.navigation = labelNav;

            // Edit button navigation
            if (editButton != null)
            {
                // Up and down stay in the edit column when the neighbouring row shows an edit
                // button, and otherwise fall back to that row's label. For example, a custom row
                // above a row with hidden buttons moves down to that row's label.
                Navigation editNav = new()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = i == 0 ? _createButton : (prevEditButton != null ? prevEditButton : prevLabelButton),
                    selectOnDown = i == count - 1 ? _backButton : (nextEditButton != null ? nextEditButton : nextLabelButton),
                    selectOnLeft = labelButton,
                    selectOnRight = deleteBtnOrNull != null ? deleteBtnOrNull : labelButton
                };
                editButton.navigation = editNav;
            }

            // Delete button navigation
            if (deleteButton != null)
            {
                // Delete mirrors edit. Left goes to edit or the label, right wraps to the label,
                // and vertical moves keep to the delete column where the neighbour has one.
                Navigation deleteNav = new()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = i == 0 ? _createButton : (prevDeleteButton != null ? prevDeleteButton : prevLabelButton),
                    selectOnDown = i == count - 1 ? _backButton : (nextDeleteButton != null ? nextDeleteButton : nextLabelButton),
                    selectOnLeft = editBtnOrNull != null ? editBtnOrNull : labelButton,
                    selectOnRight = labelButton
                };
                deleteButton.navigation = deleteNav;
            }
        }

        // Setup navigation for Create and Back buttons, but preserve explicit link between them at edges
        if (_spawnedRuleButtons.Count > 0)
        {
            // Create and back link to each other at the ends, so vertical movement wraps: create,
            // the rows, back, then create again. With no rows, these two buttons keep whatever
            // navigation they already had.
            Button firstLabelButton = _spawnedRuleButtons[0].transform.GetChild(0).GetComponent<Button>();
            Button lastLabelButton = _spawnedRuleButtons[^1].transform.GetChild(0).GetComponent<Button>();

            Navigation createNav = new()
            {
                mode = Navigation.Mode.Explicit,
                selectOnDown = firstLabelButton,
                selectOnUp = _backButton
            };
            _createButton.navigation = createNav;

            Navigation backNav = new()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = lastLabelButton,
                selectOnDown = _createButton
            };
            _backButton.navigation = backNav;
        }
    }
}
