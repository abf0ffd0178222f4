// Stand-in for UnityEngine.AddressableAssets.Addressables (Addressables package): assets the host registers by key; loads complete on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<object, Object> _assets = new Dictionary<object, Object>();
        static readonly List<(AsyncOp op, object key, Type type)> _pending = new List<(AsyncOp, object, Type)>();

        static Addressables()
        {
            Engine.FrameStarted += CompletePending;
            Engine.ResetHooks += () =>
            {
                _assets.Clear();
                _pending.Clear();
                Engine.FrameStarted += CompletePending;
            };
        }

        /// <summary>Host hook: what a load of this key (an AssetReference's GUID, see AssetReference.RuntimeKey) gives. Cleared by Engine.Reset.</summary>
        public static void Register(object key, Object asset) => _assets[key] = asset;

        internal static AsyncOperationHandle<T> Load<T>(object key)
        {
            var op = new AsyncOp();
            _pending.Add((op, key, typeof(T)));
            return new AsyncOperationHandle<T>(op);
        }

        static void CompletePending()
        {
            var batch = _pending.ToArray();
            _pending.Clear();
            foreach (var (op, key, type) in batch)
            {
                if (key != null && _assets.TryGetValue(key, out Object asset) && asset != null && type.IsInstanceOfType(asset))
                {
                    op.Result = asset;
                }
                else
                {
                    Debug.LogError($"[Addressables] No asset of type {type.Name} registered for key '{key}'");
                }
                op.IsDone = true;
            }
        }

        /// <summary>Releases the handle; when no handle holds the load any longer, every handle to it becomes invalid.</summary>
        public static void Release(AsyncOperationHandle handle)
        {
            if (!handle.IsValid())
            {
                Debug.LogError("[Addressables] Cannot release an invalid operation handle");
                return;
            }
            if (--handle.Op.RefCount > 0) return;
            handle.Op.Version++;
            _pending.RemoveAll(p => p.op == handle.Op);
        }
    }
}
