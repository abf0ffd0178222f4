using System.Collections;

/// <summary>
/// Controllable wrapper to help control execution of Coroutines.
/// </summary>
public class Task
{
    // State of the task
    private TaskManager.TaskState task;

    // Indicates if the task is running
    public bool Running { get { return task.Running; } }
    // Indicates if the task is paused
    public bool Paused { get { return task.Paused; } }

    // Event handler type
    public delegate void FinishedHandler(bool manual);
    // Event fired when the task terminates
    public event FinishedHandler Finished;

    /// <summary>
    /// Constructor for the Task. Encapsulates a Coroutine for controllable execution.
    /// The coroutine may yield any of the following:
    //      null
    //      
    //      WaitForEndOfFrame
    //      WaitForFixedUpdate
    //      WaitForSeconds
    //      
    //      Unity's Coroutine (yields another coroutine and wait until it finishes)
    //      AsyncOperation
    //      TaskManager.TaskState yields another task and wait until it finishes
    //      Task, which is actually a wrapper around TaskState,
    //      Another Coroutine by the function call method
    /// </summary>
    /// <param name="coroutine">The coroutine to run: an IEnumerator, usually from a method with yield statements.</param>
    /// <param name="autoStart">Boolean that indicates when the coroutine will start.</param>
    public Task(IEnumerator coroutine, bool autoStart = true)
    {
        task = TaskManager.CreateTask(coroutine);
        // Finished is hooked up before Start, so the wrapper's event is wired before the coroutine
        // can run.
        task.Finished += TaskFinished;

        // With autoStart false, nothing runs until Start is called.
        if (autoStart)
        {
            Start();
        }
    }

    /// <summary>
    /// Begins execution of coroutine if it's stopped.
    /// </summary>
    public void Start()
    {
        task.Start();
    }

    /// <summary>
    /// Stops execution of coroutine if it's running.
    /// </summary>
    public void Stop()
    {
        task.Stop();
    }

    /// <summary>
    /// Pauses execution of coroutine at it's current step (yield statement).
    /// </summary>
    public void Pause()
    {
        task.Pause();
    }

    /// <summary>
    /// Unpauses execution of coroutine at it's current step (yield statement).
    /// </summary>
    public void Unpause()
    {
        task.Unpause();
    }

    /// <summary>
    /// Triggers the Finished event.
    /// </summary>
    /// <param name="manual">Determines if the process was manually or not.</param>
    private void TaskFinished(bool manual)
    {
        FinishedHandler handler = Finished;
        // Does nothing when no handler is subscribed. manual is passed through unchanged from the
        // TaskState.
        handler?.Invoke(manual);
    }
}
