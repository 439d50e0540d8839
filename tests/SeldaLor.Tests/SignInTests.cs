/*
 * Drives the sign-in page's view model through a Frame against the local backend, as a host game
 * would: it passes a completion source on navigation and reads the game's result from it. Each
 * action is awaited through the model's Pending task before the test asserts anything. The tests
 * cover sign-up and password sign-in, input checks made before any request, and guest accounts
 * kept across setups. They also cover phone and email codes, language choice, launcher links, and
 * that every name the page markup binds exists on the model.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SeldaLor.Backend;
using SeldaLor.Controls.User;
using SeldaLor.Models;
using SeldaLor.ViewModels;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;
using Xunit;

namespace SeldaLor.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// Counts the accounts made in this run. Together with the process id modulo 1000 it builds
        /// names such as 'tester242x1' for process 4242's first account.
        /// </summary>
        private static int _accounts;

        /// <summary>
        /// Opens the page as a host does: through a Frame, with the completion source for the result.
        /// </summary>
        private static async Task<(Frame Frame, SignInViewModel Vm, TaskCompletionSource<DefaultResult> Result)> OpenAsync()
        {
            await Stage.ReadyAsync();
            var frame = new Frame();
            var result = new TaskCompletionSource<DefaultResult>();
            // The completion source is the navigation parameter; the page's view model completes
            // it with the sign-in result.
            frame.Navigate(typeof(SignInPage), result);
            var vm = ((SignInPage)frame.Content).Vm;
            // Pending covers the model's load work, such as filling HistoryUsers, so the test
            // starts from a loaded model.
            await vm.Pending;
            return (frame, vm, result);
        }

        private static async Task Do(SignInViewModel vm, Action action)
        {
            // Cleared first, so that an IsTipsEnable of true afterwards can only come from this
            // action.
            vm.IsTipsEnable = false;
            action();
            await vm.Pending;
        }

        [Fact]
        public async Task PageSignsInASignedUpAccountAndRefusesAWrongPassword()
        {
            var (_, vm, result) = await OpenAsync();
            var account = $"tester{Environment.ProcessId % 1000}x{++_accounts}";
            await Do(vm, vm.ShowSignUpContainer);
            Assert.Equal(2, vm.SelectedIndex);
            vm.SignUpAccount = account;
            vm.SignUpPassword = "secret9";
            // With the agreement box unchecked, sign-up only shows a tip and leaves the result
            // open.
            await Do(vm, vm.SignUp);
            Assert.True(vm.IsTipsEnable);
            Assert.False(result.Task.IsCompleted);
            vm.IsAgreementChecked = true;
            // Once the box is checked, sign-up completes the result, switches to view 1 and
            // reports the new account as bindable.
            await Do(vm, vm.SignUp);
            Assert.True((await result.Task).ReturnValue);
            Assert.Equal(1, vm.SelectedIndex);
            Assert.True(vm.IsUserBindable);

            // A second page finds the account saved and asks the backend again.
            (_, vm, result) = await OpenAsync();
            Assert.Contains(vm.HistoryUsers, user => user.Account == account);
            vm.Account = account;
            vm.Password = "wrong99";
            await Do(vm, vm.SignIn);
            Assert.Equal("Wrong account or password.", vm.ErrorTipsContent);
            vm.Password = "secret9";
            await Do(vm, vm.SignIn);
            Assert.Equal(account, ((UserInfo)(await result.Task).Tag).Account);

            // The backend records each code it sends under its target. '5550001' is stored under
            // '+15550001', so the page adds the +1 country code before sending, and the code
            // button stays disabled afterwards.
            vm.BindPhoneValue = "5550001";
            await Do(vm, vm.GetPhoneBindCode);
            Assert.False(vm.IsMobileCodeBtnEnable);
            vm.MobileValidationCode = BackendServer.SentCodes["+15550001"];
            await Do(vm, vm.BindMobile);
            Assert.False(vm.IsTipsEnable);
            // A successful bind leaves no tip, and the account is no longer offered for binding.
            Assert.False(vm.IsUserBindable);

            // The bound phone, typed with its country code, signs the account in.
            await new SeldaLor.Services.Apis.MAuthentication().SignOutAsync();
            vm.Account = "+15550001";
            await Do(vm, vm.SignIn);
            Assert.Equal(account, UserManagerClass.UserInfo.Account);
        }

        [Fact]
        public async Task InputIsCheckedBeforeAnyRequest()
        {
            // Check is static and needs no page. For the combined input type it reports which kind
            // matched, and a value of digits only fails the Account type.
            Assert.Equal(UserInputType.Email, SignInViewModel.Check("p@example.com", UserInputType.AccountOrMobileOrEmail, "account").UserInputType);
            Assert.False(SignInViewModel.Check("5551234", UserInputType.Account, "account").IsPass);
            var (_, vm, result) = await OpenAsync();
            var sent = BackendServer.Received.Count;
            // Each case fails on a different rule: an empty account, an account starting with a
            // digit, and a five-character password outside the 6-to-20 range.
            foreach (var (account, password, tip) in new[] { ("", "secret1", "Please enter your account."), ("1player", "secret1", "The account is not valid."), ("player1", "12345", "The password must have 6 to 20 characters.") })
            {
                vm.Account = account;
                vm.Password = password;
                await Do(vm, vm.SignIn);
                Assert.Equal(tip, vm.ErrorTipsContent);
            }
            // The request count has not changed, so all three inputs were refused before anything
            // reached the backend.
            Assert.Equal(sent, BackendServer.Received.Count);
            Assert.False(result.Task.IsCompleted);
        }

        [Fact]
        public async Task GuestAccountIsSavedContinuedAndRemoved()
        {
            var (frame, vm, result) = await OpenAsync();
            await Do(vm, vm.ShowGuestLoginContainer);
            // The guest view is index 3 and proposes an account name starting with 'guest'.
            Assert.Equal(3, vm.SelectedIndex);
            Assert.StartsWith("guest", vm.GuestAccount);
            vm.IsAgreementChecked = true;
            await Do(vm, vm.GuestLogin);
            Assert.True((await result.Task).ReturnValue);
            var guest = vm.SelectedUser;
            Assert.Equal(vm.GuestAccount, guest.Account);

            // After a restart the new setup knows the guest's id but its token has no user: Continue
            // signs the saved account in with its saved password, hands the game the result and goes back.
            Assert.True((await ApplicationManagerClass.SetupAsync(Stage.AppKey)).ReturnValue);
            var again = new TaskCompletionSource<DefaultResult>();
            frame.Navigate(typeof(SignInPage), again);
            vm = ((SignInPage)frame.Content).Vm;
            await vm.Pending;
            vm.SelectedUser = vm.HistoryUsers.Single(user => user.Account == guest.Account);
            await Do(vm, vm.ContinueSignIn);
            Assert.True(again.Task.IsCompleted);
            Assert.True((await again.Task).ReturnValue);
            Assert.Equal(guest.Account, UserManagerClass.UserInfo.Account);
            // Continue navigates the frame back, so the frame now holds a different page and view
            // model.
            Assert.NotSame(vm, ((SignInPage)frame.Content).Vm);

            // OnRemove removes the account from the list and from the saved accounts, since a
            // fresh page no longer lists it.
            vm.HistoryUsers.Single(user => user.Account == guest.Account).OnRemove();
            Assert.DoesNotContain(vm.HistoryUsers, user => user.Account == guest.Account);
            (_, vm, _) = await OpenAsync();
            Assert.DoesNotContain(vm.HistoryUsers, user => user.Account == guest.Account);
        }

        [Fact]
        public async Task PhoneEntryOpensMobileSignInWithASentCode()
        {
            ApplicationManagerClass.DisplayLanguage = "zh-TW";
            var (frame, vm, result) = await OpenAsync();
            // The language set before the page opened is still in place after the page loads.
            Assert.Equal("zh-TW", ApplicationManagerClass.DisplayLanguage);
            // Choosing Japanese changes the display language and reports it to the backend through
            // init/language.
            vm.SelectedUiLanguage = vm.UiLanguageList.First(item => item.LanguageCode.ToString().StartsWith("ja"));
            await vm.Pending;
            Assert.StartsWith("ja", ApplicationManagerClass.DisplayLanguage);
            Assert.Equal(ApplicationManagerClass.DisplayLanguage, BackendServer.Received.Last(r => r.Path == "init/language").Form["language"]);
            var phone = vm.ThirdLogins.Single(item => item.IsMobileProvider);
            // Clicking the mobile provider among the third-party logins opens the mobile sign-in
            // view, index 6.
            vm.ThirdLoginItemClick(null, new ItemClickEventArgs(phone));
            Assert.Equal(6, vm.SelectedIndex);

            vm.MobilePhone = "5552468";
            await Do(vm, vm.GetMobileSignInCode);
            Assert.False(vm.IsMobileLoginCodeBtnEnable);
            vm.MobileLoginValidationCode = "wrong";
            await Do(vm, vm.MobileLogin);
            Assert.Equal("Wrong code.", vm.ErrorTipsContent);
            // The right code completes the result with the user, whose Mobile carries the +1
            // country code.
            vm.MobileLoginValidationCode = BackendServer.SentCodes["+15552468"];
            await Do(vm, vm.MobileLogin);
            var mobile = (UserInfo)(await result.Task).Tag;
            Assert.Equal("+15552468", mobile.Mobile);

            vm.BindEmailValue = "mobile@example.com";
            await Do(vm, vm.GetEmailBindCode);
            vm.EmailValidationCode = BackendServer.SentCodes["mobile@example.com"];
            await Do(vm, vm.BindEmail);
            Assert.Equal("mobile@example.com", UserManagerClass.UserInfo.Email);

            // Leaving the page stops the countdowns.
            frame.Navigate(typeof(SignInPage), null);
            await Task.Delay(100);
            Assert.True(vm.IsMobileLoginCodeBtnEnable);

            // The account saved by mobile sign-in has no password: Continue opens mobile sign-in.
            vm = ((SignInPage)frame.Content).Vm;
            vm.SelectedUser = vm.HistoryUsers.Single(user => user.Id == mobile.Id);
            await Do(vm, vm.ContinueSignIn);
            Assert.Equal(6, vm.SelectedIndex);
        }

        [Fact]
        public async Task ProfileAndLinksOpenThroughTheLauncher()
        {
            var (_, vm, _) = await OpenAsync();
            await new SeldaLor.Services.Apis.MAuthentication().SignInAsync("player1", "secret1");
            // Launcher calls write 'Launcher: <url>' to the console here, so the output is
            // captured. The finally block puts Console.Out back so that later tests write to the
            // real console.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                await Do(vm, vm.ViewUserProfile);
                vm.ViewAgreement();
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains($"Launcher: http://www.gameportal.example/user/{UserManagerClass.UserInfo.Id}", output.ToString());
            Assert.Contains($"Launcher: http://api.gameservice.example/user/agreement?language={ApplicationManagerClass.DisplayLanguage}", output.ToString());

            await new SeldaLor.Services.Apis.MAuthentication().SignOutAsync();
            // Once signed out, viewing the profile only sets an error tip.
            await Do(vm, vm.ViewUserProfile);
            Assert.Equal("Not signed in.", vm.ErrorTipsContent);
        }

        [Fact]
        public void EveryBindingOfTheMarkupExists()
        {
            // Walks up from the test binaries to the first folder that holds src/SeldaLor.csproj.
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, "src", "SeldaLor.csproj")))
            {
                directory = directory.Parent;
            }
            var xaml = File.ReadAllText(Path.Combine(directory.FullName, "src", "Controls", "User", "SignInPage.xaml"));
            // Collects each distinct member name written after 'Vm.' in the markup; for example,
            // 'Vm.SignIn' gives 'SignIn'. Each name must resolve through GetMember on the view
            // model, so renaming a member breaks this test rather than a binding.
            var members = Regex.Matches(xaml, @"\bVm\.(\w+)").Select(m => m.Groups[1].Value).Distinct().ToList();
            // Requiring more than 50 names keeps the check from passing when the pattern matches
            // nothing.
            Assert.True(members.Count > 50);
            Assert.All(members, name => Assert.NotEmpty(typeof(SignInViewModel).GetMember(name)));
            // ComboUser.OnRemove is not reached by the 'Vm.' pattern, so it is checked by name.
            Assert.NotNull(typeof(ComboUser).GetMethod("OnRemove"));
            // Each '<helper:Name' element must name a type in SeldaLor.Helper that implements
            // IValueConverter, and exactly five such elements are expected.
            var converters = Regex.Matches(xaml, @"<helper:(\w+)").Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(5, converters.Count);
            Assert.All(converters, name => Assert.True(typeof(IValueConverter).IsAssignableFrom(typeof(SignInViewModel).Assembly.GetType("SeldaLor.Helper." + name))));
        }
    }
}
