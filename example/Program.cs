// What a game writes: set the SDK up with its app key, sign in through the sign-in page, ask
// whether the player has rated the game. Usage: <app key> <account> <password>
using System;
using System.Threading.Tasks;
using SeldaLor;
using SeldaLor.Controls.User;
using SeldaLor.Services.Core.Common;
using Windows.UI.Xaml.Controls;

internal static class Program
{
    private static async Task Main(string[] args)
    {
        Print("Setup", await ApplicationManagerClass.SetupAsync(args[0]));

        var signIn = new TaskCompletionSource<Result>();
        var frame = new Frame();
        frame.Navigate(typeof(SignInPage), signIn);
        var page = (SignInPage)frame.Content;
        page.Vm.Account = args[1];
        page.Vm.Password = args[2];
        page.Vm.SignIn();
        await page.Vm.Pending;
        if (signIn.Task.IsCompleted)
        {
            Print("Sign-in", await signIn.Task);
        }
        else
        {
            Console.WriteLine($"Sign-in: refused, {page.Vm.ErrorTipsContent}");
        }

        Print("Rating reviewed", await ApplicationManagerClass.IsRatingReviewedAsync());
    }

    private static void Print(string step, Result result)
    {
        var tag = result.Tag switch
        {
            SeldaLor.Models.ApplicationInfo info => $"token {info.Token.Id}",
            SeldaLor.Models.UserInfo user => $"user {user.Account} ({user.Id})",
            _ => result.Tag,
        };
        Console.WriteLine(result.ReturnValue ? $"{step}: ok {tag}" : $"{step}: error {result.ErrorCode} {result.ErrorMessage}");
    }
}
