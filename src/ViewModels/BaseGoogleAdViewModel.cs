namespace SeldaLor.ViewModels
{
    /// <summary>
    /// The content and game ad view models share the url, completion, close and navigation
    /// handling that UniversalGoogleAdViewModel holds.
    /// </summary>
    internal class BaseGoogleAdViewModel : UniversalGoogleAdViewModel
    {
    }
}
