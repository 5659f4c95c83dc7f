// Stand-in for the Sharpnado.Tasks package (TaskMonitor), which no registry here serves. It holds
// only what this repository calls: watch a task and call back when it has ended.
using System;
using System.Threading.Tasks;

namespace Sharpnado.Tasks
{
    public interface ITaskMonitor
    {
        /// <summary>The task's fault, or null when it did not fault.</summary>
        Exception Exception { get; }
    }

    public class TaskMonitor : ITaskMonitor
    {
        private readonly Task _task;

        private TaskMonitor(Task task)
        {
            _task = task;
        }

        public Exception Exception => _task.Exception;

        /// <summary>Watches the task at once and calls the callback that matches how it ended.</summary>
        public static ITaskMonitor Create(Task task, Action<ITaskMonitor> whenSuccessful = null, Action<ITaskMonitor> whenFaulted = null)
        {
            var monitor = new TaskMonitor(task);
            task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                    whenFaulted?.Invoke(monitor);
                else if (t.Status == TaskStatus.RanToCompletion)
                    whenSuccessful?.Invoke(monitor);
            }, TaskScheduler.Default);
            return monitor;
        }
    }
}
