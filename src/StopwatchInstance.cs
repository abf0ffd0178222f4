using System.Diagnostics;
using UnityEngine;

// This is a stopwatch that can either count up or count down. To make it count down,
// call PrepForCountdownWithoutStarting, passing in a time value that corresponds to
// the time you want it to start counting down from. You can do this only once per reset,
// or as many times as you like.
// GetTimeForDisplayAsString will then write how much time is left.
public class StopwatchInstance : MonoBehaviour {
    /// <summary>
    /// Created in Start, so no other member may be used before Start has run.
    /// </summary>
    private Stopwatch _stopwatch;
    private bool _isCountingDown;
    /// <summary>
    /// The elapsed milliseconds at which the countdown reaches zero.
    /// </summary>
    private long _targetTimeIfCountingDown;

    public bool IsStopwatchRunning {
        get { return _stopwatch.IsRunning; }
    }
    public long GetMillisecondsElapsed {
        get { return _stopwatch.ElapsedMilliseconds; }
    }
    public long GetMillisecondsForDisplay {
        get {
            if (_isCountingDown) {
                long timeLeft = _targetTimeIfCountingDown - _stopwatch.ElapsedMilliseconds;
                if (timeLeft <= 0) {
                    // Reading the display value has a side effect: once time is up, it stops the
                    // stopwatch.
                    StopStopwatch();
                    return 0;
                }
                return timeLeft;
            }
            return _stopwatch.ElapsedMilliseconds;
        }
    }

    void Start () {
        _stopwatch = new Stopwatch();
    }

    public void PrepForCountdownWithoutStarting(long targetTimeCountDown = -1) {
        ResetStopwatch();
        _targetTimeIfCountingDown = targetTimeCountDown;
        // Zero or negative, including the default -1, leaves the stopwatch counting up.
        _isCountingDown = targetTimeCountDown > 0;
    }

    public void StartStopwatch(bool resetToZero = false, long targetTimeCountDown = -1, bool useNewTargetValue = false) {
        if (resetToZero) {
            _stopwatch.Restart();
        } else {
            _stopwatch.Start();
        }

        // Without useNewTargetValue, the earlier target and mode are kept, so resuming a paused
        // countdown continues it.
        if (useNewTargetValue) {
            _targetTimeIfCountingDown = targetTimeCountDown;
            _isCountingDown = targetTimeCountDown > 0;
        }
    }

    public void AdjustCountdownTime(long deltaMilliseconds) {
        if (!_isCountingDown) {
            return;
        }

        // For example, target 60000 and elapsed 20000 leave 40000; a delta of +5000 gives 45000,
        // so the new target is 65000.
        long timeBefore = GetMillisecondsForDisplay;
        long newTime = timeBefore + deltaMilliseconds;

        _targetTimeIfCountingDown = newTime + _stopwatch.ElapsedMilliseconds;
    }

    public void ResetStopwatch() {
        _stopwatch.Reset();
    }
    public void StopStopwatch() {
        if (_stopwatch.IsRunning) {
            _stopwatch.Stop();
        }
    }

    public string GetTimeForDisplayAsString(bool useHours, bool useMinutes, bool includeMilliseconds) {
        long millisecondsToUse = GetMillisecondsForDisplay;

        if (!includeMilliseconds && _isCountingDown) {
            // Rounds up to whole seconds, so 1200 ms left shows as 02 rather than 01.
            millisecondsToUse = Mathf.CeilToInt(millisecondsToUse / 1000f) * 1000;
        }

        System.TimeSpan time = System.TimeSpan.FromMilliseconds(millisecondsToUse);
        if (useHours) {
            if (includeMilliseconds) {
                return string.Format("{0:hh\\:mm\\:ss\\:fff}", time);
            }
            return string.Format("{0:hh\\:mm\\:ss}", time);
        }
        if (useMinutes) {
            if (includeMilliseconds) {
                return string.Format("{0:mm\\:ss\\:fff}", time);
            }
            return string.Format("{0:mm\\:ss}", time);
        }
        if (includeMilliseconds) {
            return string.Format("{0:ss\\:fff}", time);
        }
        // ss is only the seconds component, so 90 s shows as 30; likewise hh drops whole days.
        return string.Format("{0:ss}", time);
    }
}
