using System.Threading.Tasks;
using SeldaLor.Models;
using Windows.Storage;

namespace SeldaLor
{
    /// <summary>
    /// Holds the signed-in user. The last one is kept in local settings, so a later start knows the
    /// user's id before anyone signs in again.
    /// </summary>
    internal static class UserManagerClass
    {
        public static UserInfo UserInfo { get; private set; } = new UserInfo();

        public static Task Init()
        {
            var settings = ApplicationData.Current.LocalSettings.Values;
            UserInfo = new UserInfo { Id = settings["UserId"] as string, Account = settings["UserAccount"] as string };
            return Task.CompletedTask;
        }

        internal static void SignedIn(UserInfo user)
        {
            UserInfo = user;
            var settings = ApplicationData.Current.LocalSettings.Values;
            settings["UserId"] = user.Id ?? string.Empty;
            settings["UserAccount"] = user.Account ?? string.Empty;
        }
    }
}
