// Stand-in for UnityEngine.AddressableAssets.AssetReference (Addressables package): a serialized GUID that loads the asset the host registered for it (Addressables.Register).
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID = "";
        [NonSerialized] AsyncOperationHandle m_Operation;

        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid; }

        /// <summary>The key a load of this reference asks for: its GUID.</summary>
        public virtual object RuntimeKey => m_AssetGUID;

        /// <summary>True once this reference's load finished, or when it has no valid load.</summary>
        public bool IsDone => m_Operation.IsDone;

        /// <summary>The loaded asset, or null when nothing (valid) is loaded.</summary>
        public virtual Object Asset => m_Operation.IsValid() ? m_Operation.Result as Object : null;

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            AsyncOperationHandle<TObject> result = default;
            if (m_Operation.IsValid())
                Debug.LogError("Attempting to load AssetReference that has already been loaded. Handle is exposed through getter OperationHandle");
            else
            {
                result = Addressables.Load<TObject>(RuntimeKey);
                m_Operation = result;
            }
            return result;
        }
    }
}
