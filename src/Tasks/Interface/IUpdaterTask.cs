using System;
using System.Collections;

namespace LANNOLIX.Updater.Tasks.Interface
{
    /// <summary>
    /// A step run by the updater as a coroutine that reports its result through a callback rather
    /// than a return value.
    /// </summary>
    public interface IUpdaterTask
    {
        /// <summary>
        /// The unique identifier of the task.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// The current progress of the task as a <see cref="float"/> and scales from 0% at 0.0 to 100% at 1.0.
        /// </summary>
        public float Progress { get; }

        /// <summary>
        /// Called when executing a task.
        /// </summary>
        /// <param name="onComplete">The action which will be called when the task is complete.</param>
        /// <returns>An <see cref="IEnumerator"/> of the execution step.</returns>
        public IEnumerator Execute(Action<UpdaterResult> onComplete);
    }
}
