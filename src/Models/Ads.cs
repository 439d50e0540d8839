using Windows.UI.Xaml;

namespace SeldaLor.Models
{
    internal enum AdType
    {
        PreRoll,
        Start,
        Pause,
        Next,
        Browse,
        Reward
    }

    /// <summary>
    /// What the game asks of an ad break: the ad unit, the channel, the kind of break, a tag of its
    /// own and whether the ad is a test ad.
    /// </summary>
    internal class GameAdRequestCommand
    {
        public string AdUnitId { get; set; }

        public string ChannelId { get; set; }

        public AdType AdType { get; set; }

        public string Tag { get; set; }

        public bool IsTest { get; set; }
    }

    /// <summary>
    /// Size and alignment of a content ad.
    /// </summary>
    internal class AdOptions
    {
        public double Width { get; set; } = double.NaN;

        public double Height { get; set; } = double.NaN;

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }
    }

    /// <summary>
    /// Options of a game ad; the game ad view model reads none yet.
    /// </summary>
    internal class GameAdOptions
    {
    }
}
