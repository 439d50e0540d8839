// Api and AppSettings are the names the view models and the logic services use for what
// ApplicationManagerClass holds (setup state, AppInfo and AppKey).
global using Api = SeldaLor.ApplicationManagerClass;
global using AppSettings = SeldaLor.ApplicationManagerClass;

namespace SeldaLor
{
    /// <summary>
    /// The SDK's entry class, ApplicationManagerClass, implements this; its members are static.
    /// </summary>
    public interface IApplicationManagerClass
    {
    }
}
