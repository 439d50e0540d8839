/*
 * Everything the sign-in page binds. The page's pivots are, by index: sign in, saved accounts,
 * sign up, guest, bind e-mail, bind phone and mobile sign-in. A successful sign-in of any kind
 * saves the account, completes the TaskCompletionSource the page was navigated to with, and shows
 * the saved-accounts pivot, where Continue signs the chosen account in and goes back to the game,
 * and the bind links show while the account has neither phone nor e-mail. Backend calls run
 * through Run, which keeps the loading flag and Pending, and turn a refusal into the error tip.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SeldaLor.Controls.User;
using SeldaLor.Models;
using SeldaLor.Services.Apis;
using SeldaLor.Services.Core.Common;
using Windows.Storage;
using Windows.System;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace SeldaLor.ViewModels
{
    /// <summary>
    /// SignInPage is expected to drive this view model through OnLoaded, OnNavigatedTo,
    /// OnNavigatedFrom, OnUnloaded and OnCleanUp. The country list, saved accounts and language
    /// list are filled only in OnLoaded, the result channel is picked up only in OnNavigatedTo, and
    /// running countdowns are stopped only in OnUnloaded.
    /// </summary>
    internal class SignInViewModel : ViewModelBase
    {
        /// <summary>
        /// These numbers must match the order of the page's pivot items, because SelectedIndex is
        /// set straight to them. Reordering the pivots means renumbering these.
        /// </summary>
        private const int NormalLoginIndex = 0;
        private const int HistoryLoginIndex = 1;
        private const int SignUpIndex = 2;
        private const int GuestLoginIndex = 3;
        private const int BindEmailIndex = 4;
        private const int BindPhoneIndex = 5;
        private const int MobileLoginIndex = 6;
        /// <summary>
        /// Local-settings key for the saved accounts. The value is JSON: an array of [id, account,
        /// password] string triples, written by SaveHistoryUsers and read back by OnLoaded.
        /// </summary>
        private const string HistoryUsersKey = "HistoryUsers";
        /// <summary>
        /// Idle label of all three code buttons; CountDown puts it back when a countdown ends or is
        /// cancelled.
        /// </summary>
        private const string GetCodeText = "Get code";
        /// <summary>
        /// Launch appends ?language= with the current display language to both links before opening
        /// them.
        /// </summary>
        private const string AgreementUrl = "http://api.gameservice.example/user/agreement";
        private const string ForgotPasswordUrl = "http://api.gameservice.example/user/forgotpassword";
        /// <summary>
        /// Entries are split on ';' and fields on '|', as code, dialling prefix, country name.
        /// OnLoaded indexes fields 0 to 2, so every entry needs exactly three, and the first entry
        /// becomes the default choice. For example "GB|+44|United Kingdom" gives Code GB and
        /// TelAreaCode +44.
        /// </summary>
        private const string CountryCodes = "US|+1|United States;GB|+44|United Kingdom;CN|+86|China;JP|+81|Japan;KR|+82|Korea;DE|+49|Germany;FR|+33|France;RU|+7|Russia;IN|+91|India;BR|+55|Brazil";

        private static readonly (UserInputType Type, Regex Pattern)[] InputPatterns =
        {
            (UserInputType.Account, new Regex(@"^[A-Za-z][A-Za-z0-9_]{3,19}$")),
            (UserInputType.Mobile, new Regex(@"^\+?\d{5,15}$")),
            (UserInputType.Email, new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
        };

        /// <summary>
        /// Kept for its Frame, which drives GoBack and IsGoBackVisible.
        /// </summary>
        private readonly SignInPage _page;
        private readonly MAuthentication _api = new MAuthentication();
        /// <summary>
        /// Shared by every running countdown. OnUnloaded cancels it and puts a fresh source in its
        /// place, so countdowns started later are not born cancelled.
        /// </summary>
        private CancellationTokenSource _countdowns = new CancellationTokenSource();
        /// <summary>
        /// Set in OnNavigatedTo. It is completed by the first successful SignedInAsync or by
        /// OnCleanUp with a cancel result; TrySetResult makes every later completion a no-op.
        /// </summary>
        private TaskCompletionSource<DefaultResult> _tcs;

        private bool _isGoBackVisible;
        private bool _isLoading;
        private bool _isNormalToggleReveal;
        private bool _isToggleReveal;
        private bool _isShowThirdLogins;
        private bool _isComboOpen;
        private bool _isUserBindable;
        private bool _isUserProfileEnable;
        private bool _isAgreementChecked;
        private bool _isTipsEnable;
        /// <summary>
        /// The code buttons start enabled; CountDown turns one off for its 60 seconds.
        /// </summary>
        private bool _isEmailCodeBtnEnable = true;
        private bool _isMobileCodeBtnEnable = true;
        private bool _isMobileLoginCodeBtnEnable = true;
        private int _selectedIndex;
        private string _account;
        private string _password;
        private string _signUpAccount;
        private string _signUpPassword;
        private string _guestAccount;
        private string _guestPassword;
        private string _errorTipsContent;
        private string _bindEmailValue;
        private string _emailValidationCode;
        private string _bindPhoneValue;
        private string _mobileValidationCode;
        private string _mobilePhone;
        private string _mobileLoginValidationCode;
        private string _emailCodeBtnContent = GetCodeText;
        private string _mobileCodeBtnContent = GetCodeText;
        private string _mobileLoginCodeBtnContent = GetCodeText;
        /// <summary>
        /// The Normal pair belongs to the sign-in password box and the other pair to a second
        /// password box. NormalTogglePassword and TogglePassword flip each pair on its own.
        /// </summary>
        private PasswordRevealMode _normalRevealMode = PasswordRevealMode.Hidden;
        private PasswordRevealMode _revealMode = PasswordRevealMode.Hidden;
        private UiLanguageItem _selectedUiLanguage;
        private ThirdLoginInfo[] _thirdLogins;
        private ComboUser _selectedUser;
        private CountryCode _selectedCountryCode;

        /// <summary>
        /// Only stores the page; every collection stays empty until OnLoaded.
        /// </summary>
        public SignInViewModel(SignInPage page)
        {
            _page = page;
        }

        /// <summary>
        /// The last backend work a handler started; Run sets it.
        /// </summary>
        internal Task Pending { get; private set; } = Task.CompletedTask;

        public bool IsGoBackVisible
        {
            get { return _isGoBackVisible; }
            set { SetProperty(ref _isGoBackVisible, value); }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        /// <summary>
        /// Drives the page's pivot; the values are the index constants above.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set { SetProperty(ref _selectedIndex, value); }
        }

        public string Account
        {
            get { return _account; }
            set { SetProperty(ref _account, value); }
        }

        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public PasswordRevealMode NormalRevealMode
        {
            get { return _normalRevealMode; }
            set { SetProperty(ref _normalRevealMode, value); }
        }

        public bool IsNormalToggleReveal
        {
            get { return _isNormalToggleReveal; }
            set { SetProperty(ref _isNormalToggleReveal, value); }
        }

        public PasswordRevealMode RevealMode
        {
            get { return _revealMode; }
            set { SetProperty(ref _revealMode, value); }
        }

        public bool IsToggleReveal
        {
            get { return _isToggleReveal; }
            set { SetProperty(ref _isToggleReveal, value); }
        }

        public bool IsShowThirdLogins
        {
            get { return _isShowThirdLogins; }
            set { SetProperty(ref _isShowThirdLogins, value); }
        }

        public ThirdLoginInfo[] ThirdLogins
        {
            get { return _thirdLogins; }
            set { SetProperty(ref _thirdLogins, value); }
        }

        /// <summary>
        /// Filled by OnLoaded and SignedInAsync, both through AddHistoryUser, which also wires up
        /// each item's removal.
        /// </summary>
        public ObservableCollection<ComboUser> HistoryUsers { get; } = new ObservableCollection<ComboUser>();

        public ComboUser SelectedUser
        {
            get { return _selectedUser; }
            set { SetProperty(ref _selectedUser, value); }
        }

        public bool IsComboOpen
        {
            get { return _isComboOpen; }
            set { SetProperty(ref _isComboOpen, value); }
        }

        public bool IsUserBindable
        {
            get { return _isUserBindable; }
            set { SetProperty(ref _isUserBindable, value); }
        }

        public bool IsUserProfileEnable
        {
            get { return _isUserProfileEnable; }
            set { SetProperty(ref _isUserProfileEnable, value); }
        }

        public string SignUpAccount
        {
            get { return _signUpAccount; }
            set { SetProperty(ref _signUpAccount, value); }
        }

        public string SignUpPassword
        {
            get { return _signUpPassword; }
            set { SetProperty(ref _signUpPassword, value); }
        }

        public bool IsAgreementChecked
        {
            get { return _isAgreementChecked; }
            set { SetProperty(ref _isAgreementChecked, value); }
        }

        public string GuestAccount
        {
            get { return _guestAccount; }
            set { SetProperty(ref _guestAccount, value); }
        }

        public string GuestPassword
        {
            get { return _guestPassword; }
            set { SetProperty(ref _guestPassword, value); }
        }

        public string BindEmailValue
        {
            get { return _bindEmailValue; }
            set { SetProperty(ref _bindEmailValue, value); }
        }

        public string EmailValidationCode
        {
            get { return _emailValidationCode; }
            set { SetProperty(ref _emailValidationCode, value); }
        }

        public string EmailCodeBtnContent
        {
            get { return _emailCodeBtnContent; }
            set { SetProperty(ref _emailCodeBtnContent, value); }
        }

        public bool IsEmailCodeBtnEnable
        {
            get { return _isEmailCodeBtnEnable; }
            set { SetProperty(ref _isEmailCodeBtnEnable, value); }
        }

        public ObservableCollection<CountryCode> CountryCodeList { get; } = new ObservableCollection<CountryCode>();

        public CountryCode SelectedCountryCode
        {
            get { return _selectedCountryCode; }
            set { SetProperty(ref _selectedCountryCode, value); }
        }

        public string BindPhoneValue
        {
            get { return _bindPhoneValue; }
            set { SetProperty(ref _bindPhoneValue, value); }
        }

        public string MobileValidationCode
        {
            get { return _mobileValidationCode; }
            set { SetProperty(ref _mobileValidationCode, value); }
        }

        public string MobileCodeBtnContent
        {
            get { return _mobileCodeBtnContent; }
            set { SetProperty(ref _mobileCodeBtnContent, value); }
        }

        public bool IsMobileCodeBtnEnable
        {
            get { return _isMobileCodeBtnEnable; }
            set { SetProperty(ref _isMobileCodeBtnEnable, value); }
        }

        public string MobilePhone
        {
            get { return _mobilePhone; }
            set { SetProperty(ref _mobilePhone, value); }
        }

        public string MobileLoginValidationCode
        {
            get { return _mobileLoginValidationCode; }
            set { SetProperty(ref _mobileLoginValidationCode, value); }
        }

        public string MobileLoginCodeBtnContent
        {
            get { return _mobileLoginCodeBtnContent; }
            set { SetProperty(ref _mobileLoginCodeBtnContent, value); }
        }

        public bool IsMobileLoginCodeBtnEnable
        {
            get { return _isMobileLoginCodeBtnEnable; }
            set { SetProperty(ref _isMobileLoginCodeBtnEnable, value); }
        }

        public bool IsTipsEnable
        {
            get { return _isTipsEnable; }
            set { SetProperty(ref _isTipsEnable, value); }
        }

        public string ErrorTipsContent
        {
            get { return _errorTipsContent; }
            set { SetProperty(ref _errorTipsContent, value); }
        }

        /// <summary>
        /// Reads the assembly version of this view model's own assembly and puts "SDK " before it.
        /// </summary>
        public string DisplaySdkVersion
        {
            get { return $"SDK {typeof(SignInViewModel).Assembly.GetName().Version}"; }
        }

        public ObservableCollection<UiLanguageItem> UiLanguageList { get; } = new ObservableCollection<UiLanguageItem>();

        /// <summary>
        /// Choosing a language makes it the display language and loads its third-party login list.
        /// </summary>
        public UiLanguageItem SelectedUiLanguage
        {
            get { return _selectedUiLanguage; }
            set
            {
                // Stops when SetProperty reports no change or the new item is null, so only
                // picking a different language reloads anything.
                if (!SetProperty(ref _selectedUiLanguage, value) || value == null)
                {
                    return;
                }
                // The display language is set first, then InitLanguage is awaited, and only then
                // is AppInfo read for the third-party logins. Run keeps the loading flag on for
                // the whole sequence.
                Run(async () =>
                {
                    ApplicationManagerClass.DisplayLanguage = LanguageTag(value.LanguageCode);
                    await ApplicationManagerClass.InitLanguage();
                    ThirdLogins = ApplicationManagerClass.AppInfo?.ThirdLoginList;
                    // With no list, ThirdLogins?.Length is null, and null > 0 is false, so the
                    // third-party area hides.
                    IsShowThirdLogins = ThirdLogins?.Length > 0;
                });
            }
        }

        #region Page lifecycle

        public void OnLoaded()
        {
            // Each entry from CountryCodes becomes one CountryCode, in the order of the constant.
            foreach (var code in CountryCodes.Split(';').Select(entry => entry.Split('|')))
            {
                CountryCodeList.Add(new CountryCode { Code = code[0], TelAreaCode = code[1], Country = code[2] });
            }
            SelectedCountryCode = CountryCodeList.First();
            // Null when nothing has been saved yet or the value is not a string; both cases give
            // no saved accounts.
            var saved = ApplicationData.Current.LocalSettings.Values[HistoryUsersKey] as string;
            foreach (var user in saved == null ? new string[0][] : JsonSerializer.Deserialize<string[][]>(saved))
            {
                // Each triple must have three items: id, account, then password, which may be
                // empty for accounts saved without one.
                AddHistoryUser(new ComboUser { Id = user[0], Account = user[1], Password = user[2] });
            }
            SelectedUser = HistoryUsers.FirstOrDefault();
            // With at least one saved account the page opens on the saved-accounts pivot,
            // otherwise on plain sign-in.
            SelectedIndex = SelectedUser == null ? NormalLoginIndex : HistoryLoginIndex;
            // One item per enum value. LanguageTag turns an underscore in the member name into a
            // hyphen, and CultureInfo must accept that tag, or OnLoaded throws.
            foreach (MSAEnums.LanguageCode code in Enum.GetValues(typeof(MSAEnums.LanguageCode)))
            {
                UiLanguageList.Add(new UiLanguageItem { LanguageCode = code, LanguageName = new System.Globalization.CultureInfo(LanguageTag(code)).NativeName });
            }
            // Matching runs in three steps. First an exact tag match ignoring case. Then a display
            // language that starts with an item's tag, so "en-GB" would match an item tagged "en".
            // Otherwise the first item. Setting the property runs its setter, which loads that
            // language's third-party logins.
            SelectedUiLanguage = UiLanguageList.FirstOrDefault(item => string.Equals(ApplicationManagerClass.DisplayLanguage, LanguageTag(item.LanguageCode), StringComparison.OrdinalIgnoreCase))
                ?? UiLanguageList.FirstOrDefault(item => ApplicationManagerClass.DisplayLanguage.StartsWith(LanguageTag(item.LanguageCode), StringComparison.OrdinalIgnoreCase))
                ?? UiLanguageList.First();
        }

        /// <summary>
        /// Stops the code buttons' countdowns.
        /// </summary>
        public void OnUnloaded()
        {
            // Each running CountDown catches the cancellation and resets its button at once.
            _countdowns.Cancel();
            // A fresh source, so countdowns started after the page comes back can run.
            _countdowns = new CancellationTokenSource();
        }

        /// <summary>
        /// The navigation parameter is the TaskCompletionSource that receives the sign-in result.
        /// </summary>
        public void OnNavigatedTo(NavigationMode mode, object parameter, Type sourcePageType)
        {
            // A parameter that is not a TaskCompletionSource, for example on a back navigation,
            // keeps the channel already held.
            _tcs = parameter as TaskCompletionSource<DefaultResult> ?? _tcs;
            IsGoBackVisible = _page.Frame?.CanGoBack == true;
        }

        public void OnNavigatedFrom(NavigationMode mode, object parameter, Type sourcePageType)
        {
            // Closes the saved-accounts drop-down so it is not left open across navigation.
            IsComboOpen = false;
        }

        /// <summary>
        /// Leaving the page before a sign-in tells the game that none happened.
        /// </summary>
        public void OnCleanUp()
        {
            // Has no effect if a sign-in already completed the channel, since TrySetResult only
            // succeeds once.
            _tcs?.TrySetResult(ErrorHandler.MakeErrorResult(0xFFFFFF, "Sign-in was cancelled."));
        }

        public void GoBack()
        {
            if (_page.Frame?.CanGoBack == true)
            {
                _page.Frame.GoBack();
            }
        }

        #endregion

        #region Sign in, saved accounts, sign up, guest

        public void SignIn()
        {
            // The sign-in account box accepts an account name, a phone number or an e-mail. The
            // account is checked before the password, and only the first failing check shows its
            // tip.
            if (CheckInput(Account, UserInputType.AccountOrMobileOrEmail, "account") && CheckPassword(Password))
            {
                // Copied so the password saved with the account is the one sent, even if the box
                // changes during the call.
                var password = Password;
                Run(async () => await SignedInAsync(await _api.SignInAsync(Account, password), password));
            }
        }

        /// <summary>
        /// Signs the selected saved account in and goes back to the game; an account saved without a
        /// password (made by mobile sign-in) is led to mobile sign-in instead.
        /// </summary>
        public void ContinueSignIn()
        {
            // Captured so a selection change during the call does not change which account is
            // signed in.
            var user = SelectedUser;
            if (user == null)
            {
                ShowTips("Choose an account.");
                return;
            }
            // An empty saved password marks an account made by mobile sign-in or binding, which
            // SaveHistoryUsers stored with an empty string.
            if (string.IsNullOrEmpty(user.Password))
            {
                SelectedIndex = MobileLoginIndex;
                return;
            }
            Run(async () =>
            {
                // On failure the tip is already shown by SignedInAsync and the page stays.
                if (!await SignedInAsync(await _api.SignInAsync(user.Account, user.Password), user.Password))
                {
                    return;
                }
                GoBack();
            });
        }

        public void ShowNormalLoginContainer()
        {
            SelectedIndex = NormalLoginIndex;
        }

        public void ShowSignUpContainer()
        {
            Run(async () =>
            {
                var result = await _api.AllowRegisterAsync();
                if (Check(result))
                {
                    // Only a boxed true in Tag opens sign-up; null or any other value counts as
                    // closed.
                    if (result.Tag is true)
                    {
                        SelectedIndex = SignUpIndex;
                    }
                    else
                    {
                        ShowTips("Sign-up is closed for this game.");
                    }
                }
            });
        }

        public void SignUp()
        {
            // Sign-up accepts only the account-name pattern, not a phone or e-mail, and asks for
            // the agreement before anything else.
            if (CheckAgreement() && CheckInput(SignUpAccount, UserInputType.Account, "account") && CheckPassword(SignUpPassword))
            {
                var password = SignUpPassword;
                Run(async () => await SignedInAsync(await _api.NormalSignUpAsync(SignUpAccount, password), password));
            }
        }

        /// <summary>
        /// Shows the guest pivot with a new guest account from the backend.
        /// </summary>
        public void ShowGuestLoginContainer()
        {
            // The pivot switches before the backend answers. The guest fields stay as they were
            // until the call returns, and keep their old values if it fails.
            SelectedIndex = GuestLoginIndex;
            Run(async () =>
            {
                var result = await _api.GetNewAccountAsync();
                if (Check(result))
                {
                    // A successful result carries the new guest as a UserInfo in Tag.
                    var user = (UserInfo)result.Tag;
                    GuestAccount = user.Account;
                    GuestPassword = user.Password;
                }
            });
        }

        public void GuestLogin()
        {
            if (!CheckAgreement())
            {
                return;
            }
            // Empty when the guest account has not arrived yet or the request failed.
            if (string.IsNullOrEmpty(GuestAccount))
            {
                ShowTips("No guest account yet.");
                return;
            }
            var password = GuestPassword;
            Run(async () => await SignedInAsync(await _api.SignInAsync(GuestAccount, password), password));
        }

        public void ThirdLoginItemClick(object sender, ItemClickEventArgs e)
        {
            // Only the mobile provider is handled; any other provider just gets a tip.
            if (e.ClickedItem is ThirdLoginInfo info)
            {
                if (info.IsMobileProvider)
                {
                    SelectedIndex = MobileLoginIndex;
                }
                else
                {
                    ShowTips($"{info.Id} sign-in is not available.");
                }
            }
        }

        #endregion

        #region Mobile sign-in and binding

        public void GetMobileSignInCode()
        {
            // The raw number is checked before FullPhone adds a prefix. With +44 chosen,
            // "7700900123" becomes "+447700900123", while "+17700900123" is sent unchanged.
            if (CheckInput(MobilePhone, UserInputType.Mobile, "phone number"))
            {
                var phone = FullPhone(MobilePhone);
                Run(async () =>
                {
                    if (Check(await _api.GetCodeAsync(phone)))
                    {
                        // The countdown starts only after the backend accepts the request, so a
                        // refused request leaves the button usable.
                        CountDown((text, enable) => { MobileLoginCodeBtnContent = text; IsMobileLoginCodeBtnEnable = enable; });
                    }
                });
            }
        }

        public void MobileLogin()
        {
            if (CheckInput(MobilePhone, UserInputType.Mobile, "phone number") && CheckCode(MobileLoginValidationCode))
            {
                var phone = FullPhone(MobilePhone);
                // A null password makes SignedInAsync keep any saved password, so a new account
                // from this path is saved without one and ContinueSignIn later sends it back here.
                Run(async () => await SignedInAsync(await _api.PhoneSignUpAsync(phone, MobileLoginValidationCode), null));
            }
        }

        public void ShowBindPhoneContainter()
        {
            SelectedIndex = BindPhoneIndex;
        }

        public void ShowBindEmailContainer()
        {
            SelectedIndex = BindEmailIndex;
        }

        public void GetPhoneBindCode()
        {
            if (CheckInput(BindPhoneValue, UserInputType.Mobile, "phone number"))
            {
                var phone = FullPhone(BindPhoneValue);
                Run(async () =>
                {
                    if (Check(await _api.GetCodeInBindPhoneAsync(phone)))
                    {
                        CountDown((text, enable) => { MobileCodeBtnContent = text; IsMobileCodeBtnEnable = enable; });
                    }
                });
            }
        }

        public void BindMobile()
        {
            if (CheckInput(BindPhoneValue, UserInputType.Mobile, "phone number") && CheckCode(MobileValidationCode))
            {
                var phone = FullPhone(BindPhoneValue);
                // Binding also signs in, so it goes through SignedInAsync with no password,
                // keeping whatever password the saved entry had.
                Run(async () => await SignedInAsync(await _api.BindPhoneAndSignInAsync(phone, MobileValidationCode), null));
            }
        }

        public void GetEmailBindCode()
        {
            if (CheckInput(BindEmailValue, UserInputType.Email, "e-mail"))
            {
                Run(async () =>
                {
                    // The e-mail is sent as typed; only the pattern check in CheckInput guards it.
                    if (Check(await _api.GetCodeInBindEmailAsync(BindEmailValue)))
                    {
                        CountDown((text, enable) => { EmailCodeBtnContent = text; IsEmailCodeBtnEnable = enable; });
                    }
                });
            }
        }

        public void BindEmail()
        {
            if (CheckInput(BindEmailValue, UserInputType.Email, "e-mail") && CheckCode(EmailValidationCode))
            {
                Run(async () => await SignedInAsync(await _api.BindEmailAndSignInAsync(BindEmailValue, EmailValidationCode), null));
            }
        }

        #endregion

        #region Links, toggles, tips

        public void ViewUserProfile()
        {
            Run(async () =>
            {
                var result = await _api.GetUserProfileAsync();
                if (Check(result))
                {
                    // A successful result must carry the profile address as a string in Tag.
                    await Launcher.LaunchUriAsync(new Uri((string)result.Tag));
                }
            });
        }

        public void ViewAgreement()
        {
            Launch(AgreementUrl);
        }

        public void ViewForgotPassword()
        {
            Launch(ForgotPasswordUrl);
        }

        public void NormalTogglePassword()
        {
            IsNormalToggleReveal = !IsNormalToggleReveal;
            // The mode always follows the flag, so the two stay in step however often the toggle
            // runs.
            NormalRevealMode = IsNormalToggleReveal ? PasswordRevealMode.Visible : PasswordRevealMode.Hidden;
        }

        public void TogglePassword()
        {
            IsToggleReveal = !IsToggleReveal;
            RevealMode = IsToggleReveal ? PasswordRevealMode.Visible : PasswordRevealMode.Hidden;
        }

        public void CloseTips()
        {
            IsTipsEnable = false;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Whether value is one of the kinds that type names (AccountOrEmail: an account or an
        /// e-mail); the CheckResult says which kind it is, or what is wrong, and a failed check shows
        /// its message as the tip.
        /// </summary>
        internal static CheckResult Check(string value, UserInputType type, string name)
        {
            // Empty or whitespace input fails with the caller's type kept, before any pattern is
            // tried.
            if (string.IsNullOrWhiteSpace(value))
            {
                return new CheckResult { Message = $"Please enter your {name}.", UserInputType = type };
            }
            // A kind is tried when its enum name occurs inside the requested type's name.
            // AccountOrMobileOrEmail tries all three, while Account tries only the account
            // pattern. For "+15550100" the account pattern fails on the '+' and the mobile pattern
            // matches, so the result says Mobile.
            foreach (var (kind, pattern) in InputPatterns)
            {
                if (type.ToString().Contains(kind.ToString()) && pattern.IsMatch(value))
                {
                    return new CheckResult { IsPass = true, UserInputType = kind };
                }
            }
            // No allowed kind matched, so the result keeps the requested type and gives no kind.
            return new CheckResult { Message = $"The {name} is not valid.", UserInputType = type };
        }

        private bool CheckInput(string value, UserInputType type, string name)
        {
            var result = Check(value, type, name);
            if (!result.IsPass)
            {
                ShowTips(result.Message);
            }
            return result.IsPass;
        }

        private bool CheckPassword(string password)
        {
            // Allows 6 to 20 characters inclusive. A null password fails, because null >= 6 is
            // false.
            return Require(password?.Length >= 6 && password.Length <= 20, "The password must have 6 to 20 characters.");
        }

        private bool CheckCode(string code)
        {
            return Require(!string.IsNullOrWhiteSpace(code), "Please enter the verification code.");
        }

        private bool CheckAgreement()
        {
            return Require(IsAgreementChecked, "Please agree to the User Agreement first.");
        }

        private bool Require(bool condition, string message)
        {
            if (!condition)
            {
                ShowTips(message);
            }
            return condition;
        }

        private bool Check(Result result)
        {
            // A refused backend result shows its own ErrorMessage as the tip.
            return Require(result.ReturnValue, result.ErrorMessage);
        }

        private void ShowTips(string message)
        {
            ErrorTipsContent = message;
            IsTipsEnable = true;
        }

        /// <summary>
        /// Saves the account, hands the result to the game and shows the saved-accounts pivot.
        /// </summary>
        private async Task<bool> SignedInAsync(Result result, string password)
        {
            // A refusal is shown as a tip and nothing is saved or handed over.
            if (!Check(result))
            {
                return false;
            }
            // Every sign-in call used here must carry a UserInfo in Tag on success.
            var user = (UserInfo)result.Tag;
            // Saved accounts are matched by Id, so signing in again updates the existing entry
            // instead of adding a duplicate.
            var saved = HistoryUsers.FirstOrDefault(item => item.Id == user.Id);
            if (saved == null)
            {
                saved = AddHistoryUser(new ComboUser { Id = user.Id, Account = user.Account });
            }
            // Null, from the code-based paths, keeps the password already saved. A sign-in with a
            // password replaces it.
            saved.Password = password ?? saved.Password;
            // Saved before the result is handed on, so the account is kept even if the page closes
            // right after.
            SaveHistoryUsers();
            SelectedUser = saved;
            IsUserProfileEnable = true;
            // Awaited before the pivot switches, so the bind links are settled when the
            // saved-accounts pivot appears.
            var binding = await _api.QueryBindingAsync(user.Account);
            IsUserBindable = binding.Tag is true;
            SelectedIndex = HistoryLoginIndex;
            // Only the first success reaches the game. Later sign-ins on the same page still
            // update the saved accounts, but the awaited result stays the first one.
            _tcs?.TrySetResult(result);
            return true;
        }

        private ComboUser AddHistoryUser(ComboUser user)
        {
            // Removing an account deletes it, saves the list and reselects the first one left.
            // When none are left, the page falls back to plain sign-in.
            user.Removed += (sender, e) =>
            {
                HistoryUsers.Remove(user);
                SaveHistoryUsers();
                if (SelectedUser == user)
                {
                    SelectedUser = HistoryUsers.FirstOrDefault();
                }
                if (SelectedUser == null)
                {
                    SelectedIndex = NormalLoginIndex;
                }
            };
            HistoryUsers.Add(user);
            return user;
        }

        private void SaveHistoryUsers()
        {
            // A missing password is stored as an empty string, which ContinueSignIn reads as "use
            // mobile sign-in".
            ApplicationData.Current.LocalSettings.Values[HistoryUsersKey] = JsonSerializer.Serialize(HistoryUsers.Select(user => new[] { user.Id, user.Account, user.Password ?? string.Empty }));
        }

        /// <summary>
        /// The number with the chosen country code before it, unless it was typed with one.
        /// </summary>
        private string FullPhone(string number)
        {
            // A number typed with '+' is kept as is. With no country chosen, no prefix is added.
            return number.StartsWith("+") ? number : (SelectedCountryCode?.TelAreaCode ?? string.Empty) + number;
        }

        private static string LanguageTag(MSAEnums.LanguageCode code)
        {
            // Turns an enum name into a culture tag by swapping underscores for hyphens, as used
            // for CultureInfo and DisplayLanguage.
            return code.ToString().Replace('_', '-');
        }

        private void Launch(string url)
        {
            // The launch is started without awaiting it, so the handler returns at once.
            Launcher.LaunchUriAsync(new Uri($"{url}?language={ApplicationManagerClass.DisplayLanguage}"));
        }

        /// <summary>
        /// A code button stays off for 60 seconds, showing the seconds left.
        /// </summary>
        private async void CountDown(Action<string, bool> show)
        {
            // The token is read once, so this loop ends only through the source that was current
            // when it began.
            var token = _countdowns.Token;
            try
            {
                // Shows "60s" down to "1s", one second apart, with the button off the whole time.
                for (int seconds = 60; seconds > 0; seconds--)
                {
                    show($"{seconds}s", false);
                    await Task.Delay(1000, token);
                }
            }
            catch (OperationCanceledException)
            {
            }
            // Runs after the last tick or straight after a cancellation, turning the button back
            // on with its idle label.
            show(GetCodeText, true);
        }

        private void Run(Func<Task> work)
        {
            // Each call replaces Pending, so only the newest work is tracked; earlier work keeps
            // running.
            Pending = RunAsync(work);
        }

        private async Task RunAsync(Func<Task> work)
        {
            IsLoading = true;
            try
            {
                // An exception from the work is not caught here and ends up in the task kept in
                // Pending.
                await work();
            }
            finally
            {
                // Clears the flag whether the work finished or threw.
                IsLoading = false;
            }
        }

        #endregion
    }
}
