/*
 * Fills one list row for a ruleset: its label, plus three buttons that call back with the
 * ruleset's name, with edit and delete shown only for custom rulesets.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class RulesetEntryUI : MonoBehaviour
{
    [SerializeField] private TMP_Text rulesetNameText;
    [SerializeField] private Button selectButton;
    [SerializeField] private Button editButton;
    [SerializeField] private Button deleteButton;

    private string _rulesetName;

    public void Setup(string rulesetName, bool isCustom,
                      Action<string> onSelect, Action<string> onEdit, Action<string> onDelete)
    {
        _rulesetName = rulesetName;
        rulesetNameText.text = rulesetName;

        // The listeners read the _rulesetName field when clicked, so the callbacks receive
        // whatever name Setup stored last.
        selectButton.onClick.AddListener(() => onSelect?.Invoke(_rulesetName));
        editButton.onClick.AddListener(() => onEdit?.Invoke(_rulesetName));
        deleteButton.onClick.AddListener(() => onDelete?.Invoke(_rulesetName));

        editButton.gameObject.SetActive(isCustom);
        deleteButton.gameObject.SetActive(isCustom);
    }
}
