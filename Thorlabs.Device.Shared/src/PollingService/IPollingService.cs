using System;

namespace Thorlabs.Device.Shared.PollingService
{
    /// <summary>
    /// Raises PollingExecuteEvent on a background loop until stopped.
    /// </summary>
    public interface IPollingService
    {
        /// <summary>Sets the pause between the end of one cycle and the start of the next, in ms.</summary>
        void SetInterval(int interval);

        /// <summary>Starts the loop; does nothing while it already runs.</summary>
        void Start();

        /// <summary>Holds the loop before its next cycle.</summary>
        void Pause();

        /// <summary>Lets a paused loop go on.</summary>
        void Resume();

        /// <summary>Pauses, and resumes after ms milliseconds.</summary>
        void PauseFor(int ms);

        /// <summary>Ends the loop and waits for it; must not be called from the loop itself.</summary>
        void Stop();

        /// <summary>Marks the next cycle as canceled (IsCanceled), once.</summary>
        void CancelSinglePolling();
    }

    public class PollingExecuteEventArgs : EventArgs
    {
        public bool IsCanceled { get; set; }

        /// <summary>True unless a handler clears it to report a failed cycle.</summary>
        public bool IsExecutionSuccessful { get; set; } = true;

        public string WarningMessage { get; set; }
    }

    public class PollingExecuteFailedEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
