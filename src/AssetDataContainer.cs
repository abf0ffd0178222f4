using UnityEngine;

/// <summary>
/// Base for customisation asset lists. T is expected to derive from AssetData, and elements that
/// don't are logged and treated as locked.
/// </summary>
public class AssetDataContainer<T> : ScriptableObject
{
    [SerializeField] private T[] assetDataArray;

    public T[] Data => assetDataArray;

    public T GetData(int index)
    {
        // Out-of-range indices, negative ones included, return default(T), which is null for the
        // AssetData classes, instead of throwing.
        if (index >= 0 && index < assetDataArray.Length)
        {
            return assetDataArray[index];
        }

        return default; // Return default if index is out of range
    }

    public IntStringCombo[] GetUnlockedAssets()
    {
        System.Collections.Generic.List<IntStringCombo> unlockedAssetDataDisplayList = new System.Collections.Generic.List<IntStringCombo>();

        for (int i = 0; i < assetDataArray.Length; i++)
        {
            bool isUnlocked = false;
            string assetDataName = string.Empty;

            // Check if the element is of type AssetData
            if (assetDataArray[i] is AssetData assetData)
            {
                isUnlocked = assetData.IsUnlocked;
                assetDataName = assetData.Name;
            }
            else
            {
                // Handle cases where the element is not of AssetData type
                Debug.LogError($"unable to retrieve data for creating intstringcombos since assetdata type not found: {this}");
                continue; // Skip adding this asset if it's not AssetData
            }

            if (isUnlocked)
            {
                IntStringCombo display = new IntStringCombo
                {
                    number = i,
                    text = assetDataName
                };

                unlockedAssetDataDisplayList.Add(display);
            }
        }

        return unlockedAssetDataDisplayList.ToArray();
    }

    // this is used to return the list of assetdatas unlocked so we can use it to select the correct index for the customizer.
    public System.Collections.Generic.List<T> GetUnlockedAssetDataList()
    {
        System.Collections.Generic.List<T> result = new System.Collections.Generic.List<T>();

        for (int i = 0; i < assetDataArray.Length; i++)
        {
            // Check if the element is of type AssetData
            if (assetDataArray[i] is AssetData assetData && assetData.IsUnlocked)
            {
                result.Add(assetDataArray[i]);
            }
        }

        return result;
    }
}
