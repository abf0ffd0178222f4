// Stand-in for UnityEngine coroutines and yield instructions (Unity engine core): Coroutine, WaitForSeconds(Realtime), WaitUntil, end of frame, fixed update, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float _until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (_until < 0f) _until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < _until) return true;
                _until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public partial class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        internal void Complete() { isDone = true; }
    }

    /// <summary>A running coroutine: a stack of enumerators, resumed by the frame loop according to what it last yielded.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, Fixed, EndOfFrame }

        readonly MonoBehaviour _owner;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        object _waitingOn;
        float _resumeAt;
        Phase _phase = Phase.Update;
        int _startFrame;
        internal bool Done { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal void Stop()
        {
            Done = true;
            _owner.coroutines.Remove(this);
        }

        internal void Resume(Phase phase)
        {
            if (Done || phase != _phase) return;
            if (phase == Phase.Update && _startFrame == Time.frameCount && _waitingOn == null) return;
            if (!Ready()) return;
            Step();
        }

        bool Ready()
        {
            switch (_waitingOn)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= _resumeAt;
                case Coroutine c: return c.Done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                default: return true;
            }
        }

        internal void Step()
        {
            _startFrame = Time.frameCount;
            while (!Done)
            {
                IEnumerator top = _stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (Done) return;
                if (!more)
                {
                    _stack.Pop();
                    if (_stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object y = top.Current;
                _waitingOn = y;
                _phase = Phase.Update;
                switch (y)
                {
                    case WaitForSeconds w: _resumeAt = Time.time + w.seconds; return;
                    case WaitForEndOfFrame _: _phase = Phase.EndOfFrame; return;
                    case WaitForFixedUpdate _: _phase = Phase.Fixed; return;
                    case CustomYieldInstruction cy when cy.keepWaiting: return;
                    case CustomYieldInstruction _: _waitingOn = null; continue;
                    case IEnumerator nested: _waitingOn = null; _stack.Push(nested); continue;
                    case Coroutine c when c.Done: continue;
                    default: return;
                }
            }
        }
    }
}
