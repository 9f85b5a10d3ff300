// Stand-in for Skywave.Threading.Tasks.TaskRunResult (the maker's library): the state of work running on a worker thread.
using System;
using System.Threading.Tasks;

namespace Skywave.Threading.Tasks
{
    public class TaskRunResult<T>
    {
        private readonly Task<T> _Task;
        public TaskRunResult(Task<T> task) { _Task = task; }

        public bool IsCompleted { get { return _Task.IsCompleted; } }
        public bool IsSuccess { get { return _Task.Status == TaskStatus.RanToCompletion; } }
        /// <summary>The result once succeeded, otherwise default.</summary>
        public T Result { get { return IsSuccess ? _Task.Result : default(T); } }
        /// <summary>Why it failed, once failed; otherwise null.</summary>
        public Exception Exception { get { return _Task.IsFaulted ? _Task.Exception.InnerException : null; } }
    }
}
