using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the coroutines behind Task on a hidden persistent MonoBehaviour, so a task keeps running
/// whatever happens to the object that started it. The runner is created on first use.
/// </summary>
public class TaskManager : MonoBehaviour
{
    /// <summary>
    /// The running state of one coroutine: started, paused, stopped or finished.
    /// </summary>
    public class TaskState
    {
        public bool Running { get { return _running; } }
        public bool Paused { get { return _paused; } }

        public delegate void FinishedHandler(bool manual);
        /// <summary>
        /// Raised once when the coroutine ends; manual is true when it was stopped rather than
        /// run to its end.
        /// </summary>
        public event FinishedHandler Finished;

        private readonly IEnumerator _coroutine;
        private bool _running;
        private bool _paused;
        private bool _stopped;

        public TaskState(IEnumerator coroutine)
        {
            _coroutine = coroutine;
        }

        public void Pause()
        {
            _paused = true;
        }

        public void Unpause()
        {
            _paused = false;
        }

        public void Start()
        {
            // Starting a task that is already running would step the same enumerator twice.
            if (_running)
            {
                return;
            }

            _running = true;
            _stopped = false;
            _singleton.StartCoroutine(CallWrapper());
        }

        /// <summary>
        /// Takes effect at the coroutine's next step; Running turns false at once.
        /// </summary>
        public void Stop()
        {
            _stopped = true;
            _running = false;
        }

        private IEnumerator CallWrapper()
        {
            // The first step runs on the next frame, never inside the call that started the task.
            yield return null;

            // Nested coroutines are stepped here rather than handed to the engine, so stopping or
            // pausing the task takes effect at their steps too.
            Stack<IEnumerator> coroutines = new Stack<IEnumerator>();
            if (_coroutine != null)
            {
                coroutines.Push(_coroutine);
            }

            while (_running)
            {
                if (_paused)
                {
                    yield return null;
                    continue;
                }

                if (coroutines.Count == 0)
                {
                    _running = false;
                    break;
                }

                IEnumerator coroutine = coroutines.Peek();
                if (!coroutine.MoveNext())
                {
                    coroutines.Pop();
                    continue;
                }

                object current = coroutine.Current;
                if (current is IEnumerator nested)
                {
                    coroutines.Push(nested);
                }
                else if (current is Task task)
                {
                    // A yielded task is waited for until it ends.
                    while (task.Running)
                    {
                        yield return null;
                    }
                }
                else if (current is TaskState taskState)
                {
                    while (taskState.Running)
                    {
                        yield return null;
                    }
                }
                else
                {
                    // null, waits, Coroutine and AsyncOperation go to the engine's runner.
                    yield return current;
                }
            }

            Finished?.Invoke(_stopped);
        }
    }

    private static TaskManager _singleton;

    public static TaskState CreateTask(IEnumerator coroutine)
    {
        if (_singleton == null)
        {
            GameObject runner = new GameObject("TaskManager");
            DontDestroyOnLoad(runner);
            _singleton = runner.AddComponent<TaskManager>();
        }

        return new TaskState(coroutine);
    }
}
