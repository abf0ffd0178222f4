/*
 * Holds every character's face set in an editor-created asset and finds one by character name,
 * returning the first match in array order. None, or a name with no entry, logs an error and
 * returns null.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Characters/Master Character Face Collection",
                 fileName = "MasterCharacterFaceCollection")]
public class MasterCharacterFaceCollection : ScriptableObject
{
    public CharacterFaceSet[] allCharacterFaces;
    
    public CharacterFaceSet? GetPlayerPortraitsCollection(CharacterName characterType)
    {
        if(characterType != CharacterName.None)
        {
            foreach (var characterFaceSet in allCharacterFaces)
            {
                if (characterFaceSet.characterName == characterType)
                {
                    return characterFaceSet;
                }
            }
        }

        Debug.LogError($"CharacterFaceSet not found for character: {characterType}");
        return null;
    }
}
