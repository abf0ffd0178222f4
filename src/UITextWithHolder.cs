/*
 * Pairs a TextMeshPro label with the GameObject that shows or hides it, and gives the label its
 * own copy of its font material so outline color changes do not spread to other text sharing that
 * material.
 */
using System;
using TMPro;
using UnityEngine;

[Serializable]
public struct UITextWithHolder
{
  [SerializeField]
  private GameObject _textHolderGO;
  [SerializeField]
  private TextMeshProUGUI _text;
  private Material _textMaterial;

  public UITextWithHolder(GameObject textHolderGO, TextMeshProUGUI text)
  {
    this._textHolderGO = textHolderGO;
    this._text = text;
    this._textMaterial = new Material(_text.fontMaterial);
    this._text.fontMaterial = _textMaterial;
  }

  /// <summary>
  /// Inspector-filled instances skip the constructor, so this must run before the colored
  /// EnableAndAssignText, which otherwise calls SetColor on a null material; as a struct, calling
  /// it on a copy leaves the original unset.
  /// </summary>
  public void InitializeMaterial()
  {
    if (!this._text)
    {
      Debug.LogError("cannot initalize matieral for UITextWithHolder with no text assigned: " + this.ToString());
      return;
    }
    this._textMaterial = new Material(_text.fontMaterial);
    this._text.fontMaterial = _textMaterial;
  }

  public void AssignText(string textString)
  {
    this._text.text = textString;
  }

  public void ToggleActiveState(bool enable)
  {
    this._textHolderGO.SetActive(enable);
  }

  public void EnableAndAssignText(string textString)
  {
    this.AssignText(textString);
    this.ToggleActiveState(true);
  }
  
  public void EnableAndAssignText(string textString, Color mainColor)
  {
    this.AssignText(textString);
    this.ToggleActiveState(true);

    _text.color = mainColor;
    _textMaterial.SetColor("_OutlineColor", mainColor.GetSmartOutlineColor());
  }
}
