// Stand-in for the Steamworks.NET callback structs the game names and Callback<T>: callbacks the stand-in Steam queues are dispatched at the start of the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
    }

    public struct GamepadTextInputDismissed_t
    {
        public bool m_bSubmitted;
    }

    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);

        static readonly List<Callback<T>> _registered = new List<Callback<T>>();
        readonly DispatchDelegate _func;

        static Callback() { Engine.ResetHooks += () => _registered.Clear(); }

        Callback(DispatchDelegate func) { _func = func; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            _registered.Add(callback);
            return callback;
        }

        public void Dispose() => _registered.Remove(this);

        internal static void Dispatch(T param)
        {
            foreach (Callback<T> c in _registered.ToArray()) c._func(param);
        }
    }

    /// <summary>The stand-in Steam's callback queue (SteamAPI.RunCallbacks in real Steam): what is posted now runs at the start of the next frame.</summary>
    internal static class SteamCallbackQueue
    {
        static readonly List<Action> _queued = new List<Action>();

        static SteamCallbackQueue()
        {
            Engine.FrameStarted += Run;
            Engine.ResetHooks += () => { _queued.Clear(); Engine.FrameStarted += Run; };
        }

        internal static void Post<T>(T param) => _queued.Add(() => Callback<T>.Dispatch(param));

        static void Run()
        {
            Action[] batch = _queued.ToArray();
            _queued.Clear();
            foreach (Action a in batch) a();
        }
    }
}
