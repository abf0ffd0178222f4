/*
 * Creatable asset container of PlanetRegionNameData entries under the Level System menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PlanetRegionNameData", menuName = "Level System/Planet Region Name Data")]
public class PlanetRegionNameDataSO : AssetDataContainer<PlanetRegionNameData>
{
    
}
