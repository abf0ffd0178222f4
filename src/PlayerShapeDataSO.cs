/*
 * Shape-and-sprite entries container, addable from the Player Customization create-asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PlayerShapeData", menuName = "Player Customization/PlayerShapeData", order = 1)]
public class PlayerShapeDataSO : AssetDataContainer<ShapeAndSpriteData>
{

}
