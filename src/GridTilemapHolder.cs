/*
 * Exposes one inspector-assigned ground Tilemap through a read-only property.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class GridTilemapHolder : MonoBehaviour
{
    [field: SerializeField] public Tilemap GroundTilemapForSpecialEffects { get; private set; }
}
