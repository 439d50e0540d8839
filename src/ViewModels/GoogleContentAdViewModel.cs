/*
 * Configures a content ad view. It checks setup and its inputs, then copies the size and alignment
 * options into bindable properties. Last, it builds a page address under the given base URI with
 * the size, slot and client as query values. Failed checks go through the inherited Close with an
 * error result, which leaves Url and the size properties unchanged. Completion, the callback and
 * the view reference are shared with the base class.
 */
using System;
using System.Threading.Tasks;
using SeldaLor.Models;
using SeldaLor.Services.Core.Common;
using SeldaLor.Services.Core.Transport;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace SeldaLor.ViewModels
{
    class GoogleContentAdViewModel : BaseGoogleAdViewModel
    {
        #region Properties

        private HorizontalAlignment _controlHorizontalAlignment;
        public HorizontalAlignment ControlHorizontalAlignment
        {
            get { return _controlHorizontalAlignment; }
            set
            {
                if (_controlHorizontalAlignment == value)
                {
                    return;
                }

                SetProperty(ref _controlHorizontalAlignment, value);
            }
        }

        private VerticalAlignment _controlVerticalAlignment;
        public VerticalAlignment ControlVerticalAlignment
        {
            get { return _controlVerticalAlignment; }
            set
            {
                if (_controlVerticalAlignment == value)
                {
                    return;
                }

                SetProperty(ref _controlVerticalAlignment, value);
            }
        }

        public double AdWidth
        {
            get { return _adWidth; }
            set { SetProperty(ref _adWidth, value); }
        }
        /// <summary>
        /// Starts as NaN, which Xaml treats as automatic size when bound to a Width or Height,
        /// until Init copies the options in.
        /// </summary>
        private double _adWidth = double.NaN;

        public double AdHeight
        {
            get { return _adHeight; }
            set { SetProperty(ref _adHeight, value); }
        }
        private double _adHeight = double.NaN;

        #endregion

        public void Init(WebView webView, string adSenseUri, string adClient, string adSlot, TaskCompletionSource<DefaultResult> tcs, AdOptions options, Action behavior)
        {
            WebView = webView;
            Tcs = tcs;
            Behavior = behavior;

            if (!Api.SetupCompletedSuccessfully)
            {
                Close(ErrorHandler.MakeErrorResult(100));
                return;
            }

            // Any missing piece of the address closes with error result 8192 before the options
            // are applied.
            if (string.IsNullOrEmpty(adSenseUri) || string.IsNullOrEmpty(adClient) || string.IsNullOrEmpty(adSlot))
            {
                Close(ErrorHandler.MakeErrorResult(8192));
                return;
            }

            AdWidth = options.Width;
            AdHeight = options.Height;
            ControlHorizontalAlignment = options.HorizontalAlignment;
            ControlVerticalAlignment = options.VerticalAlignment;

            // The slot and client are escaped, and the doubles use the invariant culture, so a width
            // of 320.5 appears as "320.5" under a comma-decimal culture too.
            Url = FormattableString.Invariant($"{adSenseUri}/MgGoogleAd.html?width={options.Width}&height={options.Height}&data_ad_slot={Uri.EscapeDataString(adSlot)}&data_ad_client={Uri.EscapeDataString(adClient)}");
        }
    }
}
