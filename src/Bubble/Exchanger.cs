using System;
using Windows.UI.Xaml.Controls;

namespace SeldaLor.Bubble
{
    /// <summary>
    /// The ad events the page's script reports.
    /// </summary>
    internal enum Method
    {
        BeforeAd,
        AfterAd,
        BeforeReward,
        AdDismissed,
        AdViewed,
        AdBreakDone
    }

    internal class FromExchangerArgs
    {
        public Method Method { get; set; }

        public string Data { get; set; }
    }

    internal class ExchangeEventArgs : EventArgs
    {
        public ExchangeEventArgs(FromExchangerArgs args)
        {
            Args = args;
        }

        public FromExchangerArgs Args { get; }
    }

    /// <summary>
    /// The object an ad page's script calls as window.external: Notify("adBreakDone", data) raises
    /// GoogleAdEvent. A method name the SDK does not know is ignored.
    /// </summary>
    internal sealed class Exchanger
    {
        public Exchanger(WebView webView)
        {
            WebView = webView;
        }

        public WebView WebView { get; }

        public event EventHandler<ExchangeEventArgs> GoogleAdEvent;

        public void Notify(string method, string data)
        {
            if (Enum.TryParse(method, true, out Method value) && Enum.IsDefined(value))
            {
                GoogleAdEvent?.Invoke(this, new ExchangeEventArgs(new FromExchangerArgs { Method = value, Data = data }));
            }
        }
    }
}
