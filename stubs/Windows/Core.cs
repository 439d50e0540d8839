// Stands in for the Windows Runtime API Windows.ApplicationModel.Core and Windows.UI.Core: the main
// view's window and its dispatcher. There is no UI thread here, so RunAsync runs the handler on the
// calling thread and completes when the handler returns.
using System;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Core;

namespace Windows.UI.Core
{
    public delegate void DispatchedHandler();

    public enum CoreDispatcherPriority
    {
        Normal = 0
    }

    public sealed class CoreDispatcher
    {
        internal CoreDispatcher()
        {
        }

        public IAsyncAction RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback)
        {
            agileCallback();
            return Task.CompletedTask.AsAsyncAction();
        }
    }

    public sealed class CoreWindow
    {
        internal CoreWindow()
        {
        }

        public CoreDispatcher Dispatcher { get; } = new CoreDispatcher();
    }
}

namespace Windows.ApplicationModel.Core
{
    public sealed class CoreApplicationView
    {
        internal CoreApplicationView()
        {
        }

        public CoreWindow CoreWindow { get; } = new CoreWindow();
    }

    public static class CoreApplication
    {
        public static CoreApplicationView MainView { get; } = new CoreApplicationView();
    }
}
