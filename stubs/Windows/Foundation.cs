// Stands in for the Windows Runtime API: Windows.Foundation (IAsyncOperation, IAsyncAction,
// TypedEventHandler, Windows.Foundation.Collections.IPropertySet) and the System extensions that
// turn tasks into those operations. Only the members SeldaLor calls are here.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    /// <summary>
    /// This stub declares only GetAwaiter, unlike the Windows Runtime interface, which has Status,
    /// Cancel and a Completed handler and is awaited through an extension method.
    /// </summary>
    public interface IAsyncAction
    {
        TaskAwaiter GetAwaiter();
    }

    public interface IAsyncOperation<TResult>
    {
        TaskAwaiter<TResult> GetAwaiter();
    }

    internal sealed class TaskOperation<TResult> : IAsyncOperation<TResult>, IAsyncAction
    {
        private readonly Task<TResult> _task;

        public TaskOperation(Task<TResult> task)
        {
            _task = task;
        }

        public TaskAwaiter<TResult> GetAwaiter() => _task.GetAwaiter();

        TaskAwaiter IAsyncAction.GetAwaiter() => ((Task)_task).GetAwaiter();
    }
}

namespace Windows.Foundation.Collections
{
    public interface IPropertySet
    {
        object this[string key] { get; set; }
        bool ContainsKey(string key);
        void Add(string key, object value);
        bool Remove(string key);
    }
}

namespace System
{
    using global::Windows.Foundation;

    public static class WindowsRuntimeSystemExtensions
    {
        public static IAsyncOperation<TResult> AsAsyncOperation<TResult>(this Task<TResult> task) => new TaskOperation<TResult>(task);

        public static IAsyncAction AsAsyncAction(this Task task) => new TaskOperation<bool>(task.ContinueWith(t => { t.GetAwaiter().GetResult(); return true; }));
    }
}
