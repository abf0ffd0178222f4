// Stand-in for System.Diagnostics.Stopwatch as the game uses it (StopwatchInstance): it times the engine's simulated clock
// (Time.realtimeSinceStartup) instead of the wall clock. It sits in the global namespace, so the game's `Stopwatch` binds here.
using UnityEngine;

public class Stopwatch
{
    double _banked;
    float _startedAt;

    public bool IsRunning { get; private set; }
    public long ElapsedMilliseconds => (long)((_banked + (IsRunning ? Time.realtimeSinceStartup - _startedAt : 0)) * 1000);

    public void Start()
    {
        if (IsRunning) return;
        _startedAt = Time.realtimeSinceStartup;
        IsRunning = true;
    }

    public void Stop()
    {
        if (!IsRunning) return;
        _banked += Time.realtimeSinceStartup - _startedAt;
        IsRunning = false;
    }

    public void Reset()
    {
        _banked = 0;
        IsRunning = false;
    }

    public void Restart()
    {
        Reset();
        Start();
    }
}
