/*
 * Color entries container, addable from the Player Customization create-asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PlayerColorData", menuName = "Player Customization/PlayerColorData", order = 2)]
public class PlayerColorDataSO : AssetDataContainer<ColorData>
{

}
