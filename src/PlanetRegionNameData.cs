/*
 * Asset data entry that adds a serialized planet region name field.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;

[Serializable]
public class PlanetRegionNameData : AssetData
{
    [field: SerializeField]
    public PlanetRegionName PlanetRegion { get; private set; }
}
