/*
 * Face set entries container, addable from the Player Customization create-asset menu.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "PlayerFaceSetData", menuName = "Player Customization/PlayerFaceSetData", order = 3)]
public class PlayerFaceSetDataSO : AssetDataContainer<FaceSetData>
{

}
