/*
 * Builds a game ad address after the same setup and empty-code checks, which close with an error
 * result. It appends the encoded ad code to the configured GoogleAdUri prefix.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using SeldaLor.Models;
using SeldaLor.Services.Core.Common;
using SeldaLor.Services.Core.Transport;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace SeldaLor.ViewModels
{
    class GoogleGameAdViewModel : BaseGoogleAdViewModel
    {
        public void Init(WebView webView, string adCode, TaskCompletionSource<DefaultResult> tcs, GameAdOptions options, Action behavior)
        {
            Tcs = tcs;
            Behavior = behavior;
            WebView = webView;

            if (!Api.SetupCompletedSuccessfully)
            {
                Close(ErrorHandler.MakeErrorResult(100));
                return;
            }

            if (string.IsNullOrEmpty(adCode))
            {
                Close(ErrorHandler.MakeErrorResult(8192));
                return;
            }

            // WebUtility.UrlEncode turns spaces into '+' and escapes reserved characters, so "a
            // b/c" becomes "a+b%2Fc".
            Url = $"{Api.AppInfo.GoogleAdUri}{WebUtility.UrlEncode(adCode)}";
        }
    }
}
