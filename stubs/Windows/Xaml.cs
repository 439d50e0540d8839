// Stands in for the Windows Runtime API Windows.UI.Xaml: the element, page and frame types, the
// event arguments and the enums that SeldaLor's code and its page use. Nothing is drawn. A Frame
// creates the page it navigates to, calls its navigation overrides and raises Loaded and Unloaded
// as a window would; GoBack returns to the page before.
using System;
using System.Collections.Generic;

namespace Windows.UI.Xaml
{
    public enum Visibility
    {
        Visible = 0,
        Collapsed = 1
    }

    public enum HorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Stretch = 3
    }

    public enum VerticalAlignment
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
        Stretch = 3
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class FrameworkElement
    {
        public object DataContext { get; set; }

        public event RoutedEventHandler Loaded;

        public event RoutedEventHandler Unloaded;

        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());

        internal void RaiseUnloaded() => Unloaded?.Invoke(this, new RoutedEventArgs());
    }
}

namespace Windows.UI.Xaml.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, string language);
        object ConvertBack(object value, Type targetType, object parameter, string language);
    }
}

namespace Windows.UI.Xaml.Input
{
    public sealed class PointerRoutedEventArgs : RoutedEventArgs
    {
    }
}

namespace Windows.UI.Xaml.Navigation
{
    /// <summary>
    /// Only New and Back exist in this stub; the Windows enum also has Forward and Refresh.
    /// </summary>
    public enum NavigationMode
    {
        New = 0,
        Back = 1
    }

    public sealed class NavigationEventArgs
    {
        internal NavigationEventArgs(NavigationMode mode, object parameter, Type sourcePageType)
        {
            NavigationMode = mode;
            Parameter = parameter;
            SourcePageType = sourcePageType;
        }

        public NavigationMode NavigationMode { get; }

        public object Parameter { get; }

        public Type SourcePageType { get; }
    }

    /// <summary>
    /// This stub lacks the Cancel property of the Windows class, so an OnNavigatingFrom override
    /// cannot stop a navigation.
    /// </summary>
    public sealed class NavigatingCancelEventArgs
    {
        internal NavigatingCancelEventArgs(NavigationMode mode)
        {
            NavigationMode = mode;
        }

        public NavigationMode NavigationMode { get; }
    }
}

namespace Windows.UI.Xaml.Controls
{
    using Windows.Foundation;
    using Windows.UI.Xaml.Navigation;

    public enum PasswordRevealMode
    {
        Peek = 0,
        Hidden = 1,
        Visible = 2
    }

    public sealed class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(object clickedItem)
        {
            ClickedItem = clickedItem;
        }

        public object ClickedItem { get; }
    }

    public class Page : FrameworkElement
    {
        public Frame Frame { get; internal set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }

    public sealed class Frame
    {
        private readonly Stack<(Type Page, object Parameter)> _backStack = new Stack<(Type, object)>();
        private (Type Page, object Parameter) _entry;

        public object Content { get; private set; }

        public bool CanGoBack => _backStack.Count > 0;

        public bool Navigate(Type sourcePageType, object parameter)
        {
            if (Content != null)
            {
                _backStack.Push(_entry);
            }
            Show(sourcePageType, parameter, NavigationMode.New);
            return true;
        }

        public void GoBack()
        {
            var entry = _backStack.Pop();
            Show(entry.Page, entry.Parameter, NavigationMode.Back);
        }

        private void Show(Type pageType, object parameter, NavigationMode mode)
        {
            if (Content is Page old)
            {
                old.OnNavigatingFrom(new NavigatingCancelEventArgs(mode));
                old.OnNavigatedFrom(new NavigationEventArgs(mode, parameter, pageType));
                old.RaiseUnloaded();
            }
            _entry = (pageType, parameter);
            var page = Activator.CreateInstance(pageType);
            Content = page;
            if (page is Page next)
            {
                next.Frame = this;
                next.OnNavigatedTo(new NavigationEventArgs(mode, parameter, pageType));
                next.RaiseLoaded();
            }
        }
    }

    /// <summary>
    /// Unlike the Windows class, this has no Cancel property, so a NavigationStarting handler
    /// cannot stop the navigation here.
    /// </summary>
    public sealed class WebViewNavigationStartingEventArgs
    {
        internal WebViewNavigationStartingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }
    }

    public sealed class WebViewNavigationCompletedEventArgs
    {
        internal WebViewNavigationCompletedEventArgs(Uri uri, bool isSuccess)
        {
            Uri = uri;
            IsSuccess = isSuccess;
        }

        public Uri Uri { get; }

        public bool IsSuccess { get; }
    }

    /// <summary>
    /// No page is rendered or fetched: Navigate raises NavigationStarting and then a successful
    /// NavigationCompleted. Objects added with AddWebAllowedObject are what the page's script reaches
    /// as window.&lt;name&gt;; AllowedObjects lets a caller act as that script.
    /// </summary>
    public sealed class WebView : FrameworkElement
    {
        private readonly Dictionary<string, object> _allowedObjects = new Dictionary<string, object>();

        public Uri Source { get; private set; }

        public IReadOnlyDictionary<string, object> AllowedObjects => _allowedObjects;

        public event TypedEventHandler<WebView, WebViewNavigationStartingEventArgs> NavigationStarting;

        public event TypedEventHandler<WebView, WebViewNavigationCompletedEventArgs> NavigationCompleted;

        public void Navigate(Uri source)
        {
            Source = source;
            NavigationStarting?.Invoke(this, new WebViewNavigationStartingEventArgs(source));
            NavigationCompleted?.Invoke(this, new WebViewNavigationCompletedEventArgs(source, true));
        }

        /// <summary>
        /// This stub stores any object, while Windows accepts only a Windows Runtime component
        /// marked with AllowForWeb.
        /// </summary>
        public void AddWebAllowedObject(string name, object pObject)
        {
            _allowedObjects[name] = pObject;
        }
    }
}
