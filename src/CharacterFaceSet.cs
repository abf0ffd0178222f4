using System;
using UnityEngine;

/// <summary>
/// One character's portraits and the ruleset its player 1 picks for co-op rogue mode.
/// </summary>
[Serializable]
public struct CharacterFaceSet
{
    public CharacterName characterName;
    public Sprite defaultFace;
    public Sprite happyFace;
    public Sprite hitFace;
    public Ruleset rougeRuleset;
}
