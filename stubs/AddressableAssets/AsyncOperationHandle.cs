// Stand-in for UnityEngine.ResourceManagement.AsyncOperations (Addressables package): load handles that complete on the next frame, usable with `yield return` in a coroutine.
using System;
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>The shared state behind handles; a release makes every handle to it invalid.</summary>
    internal sealed class AsyncOp
    {
        public object Result;
        public bool IsDone;
        public int Version;
        public int RefCount = 1;
    }

    public struct AsyncOperationHandle : IEnumerator
    {
        internal readonly AsyncOp Op;
        internal readonly int Version;

        internal AsyncOperationHandle(AsyncOp op, int version) { Op = op; Version = version; }

        public bool IsValid() => Op != null && Op.Version == Version;
        /// <summary>True once the load finished, or when the handle is not valid (Addressables' rule).</summary>
        public bool IsDone => !IsValid() || Op.IsDone;
        public object Result => Valid().Result;

        AsyncOp Valid() => IsValid() ? Op : throw new Exception("Attempting to use an invalid operation handle");

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly AsyncOp Op;
        internal readonly int Version;

        internal AsyncOperationHandle(AsyncOp op) { Op = op; Version = op.Version; }

        public bool IsValid() => Op != null && Op.Version == Version;
        public bool IsDone => !IsValid() || Op.IsDone;

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> h) => h.Op == null ? default : new AsyncOperationHandle(h.Op, h.Version);

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}
