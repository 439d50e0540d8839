/*
 * Hosts the sign-in view and hands its lifecycle to a SignInViewModel it creates, which every
 * markup binding reaches through Vm. Load, unload and navigation events are forwarded unchanged,
 * and cleanup runs only on back navigation. Pointer events from saved-user rows are routed to the
 * ComboUser behind each row.
 */
using SeldaLor.Helper;
using SeldaLor.Models;
using SeldaLor.ViewModels;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;

namespace SeldaLor.Controls.User
{
    internal sealed partial class SignInPage : Page
    {
        private SignInViewModel vm;
        public SignInViewModel Vm { get { return this.vm; } set { this.vm = value; } }

        public SignInPage()
        {
            this.InitializeComponent();
            // Created in the constructor, so Vm is already set before the page loads and its
            // x:Bind paths are evaluated.
            this.Vm = new SignInViewModel(this);
            this.Loaded += (sender, e) =>
            {
                this.Vm?.OnLoaded();
            };
            this.Unloaded += (sender, e) =>
            {
                this.Vm?.OnUnloaded();
            };
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.Vm?.OnNavigatedTo(e.NavigationMode, e.Parameter, e.SourcePageType);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            this.Vm?.OnNavigatedFrom(e.NavigationMode, e.Parameter, e.SourcePageType);
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
            // Only back navigation triggers OnCleanUp; navigating forward away leaves the view
            // model's state in place for a return to this page.
            if (e.NavigationMode == NavigationMode.Back)
            {
                this.Vm?.OnCleanUp();
            }
        }

        #region PointerEvents

        /// <summary>
        /// A row whose DataContext is not a ComboUser is ignored through the as cast and the null
        /// check.
        /// </summary>
        private void ComboBoxItemOnPointerEntered(object sender, PointerRoutedEventArgs e)
        {
            (((FrameworkElement)sender).DataContext as ComboUser)?.OnPointerEntered(sender, e);
        }

        private void ComboBoxItemOnPointerExited(object sender, PointerRoutedEventArgs e)
        {
            (((FrameworkElement)sender).DataContext as ComboUser)?.OnPointerExited(sender, e);
        }
        #endregion
    }
}
