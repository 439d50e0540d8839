/*
 * Holds the bindable item types that the sign-in page lists and selects: saved users, area codes,
 * third-party login entries, sign-up fields and display languages. Each of these derives from
 * ViewModelBase and stores every value through SetProperty in its setter. Two enums and the plain
 * CheckResult carry input-kind and language values without change notification. The page's item
 * templates read these objects directly, and the page calls ComboUser's pointer handlers when the
 * pointer crosses a saved-user row.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace SeldaLor.Models
{
    internal partial class ComboUser : ViewModels.ViewModelBase
    {
        private string _avatar;
        private string _id;
        private string _account;
        private string _password;
        private string _pinCode;
        /// <summary>
        /// Starts Collapsed, so a row has no overlay until the pointer enters it; in this file only
        /// the two pointer handlers below change it.
        /// </summary>
        private Visibility _userAvatarOverlay = Visibility.Collapsed;

        public string Avatar
        {
            get
            {
                return this._avatar;
            }
            set
            {
                this.SetProperty(ref this._avatar, value);
            }
        }

        public string Id
        {
            get
            {
                return this._id;
            }
            set
            {
                this.SetProperty(ref this._id, value);
            }
        }

        public string Account
        {
            get
            {
                return this._account;
            }
            set
            {
                this.SetProperty(ref this._account, value);
            }
        }

        /// <summary>
        /// The saved-account pivot binds its PasswordBox two-way to the selected user's Password,
        /// so whatever is typed there is written straight into this object.
        /// </summary>
        public string Password
        {
            get
            {
                return this._password;
            }
            set
            {
                this.SetProperty(ref this._password, value);
            }
        }

        public string PinCode
        {
            get
            {
                return this._pinCode;
            }
            set
            {
                this.SetProperty(ref this._pinCode, value);
            }
        }

        public Visibility UserAvatarOverlay
        {
            get
            {
                return this._userAvatarOverlay;
            }
            set
            {
                this.SetProperty(ref this._userAvatarOverlay, value);
            }
        }

        /// <summary>
        /// The page forwards PointerEntered from the saved-user row's Grid after reading this
        /// object from that Grid's DataContext; sender and args are not used.
        /// </summary>
        public void OnPointerEntered(object sender, PointerRoutedEventArgs args)
        {
            this.UserAvatarOverlay = Visibility.Visible;
        }

        /// <summary>
        /// Paired with OnPointerEntered: leaving the row collapses the overlay again, so it shows
        /// only while the pointer is over that row.
        /// </summary>
        public void OnPointerExited(object sender, PointerRoutedEventArgs args)
        {
            this.UserAvatarOverlay = Visibility.Collapsed;
        }
    }

    internal class CountryCode : ViewModels.ViewModelBase
    {
        private string _telAreaCode;
        private string _code;
        private string _country;
        private string _ucCountry;

        /// <summary>
        /// Both area-code templates show TelAreaCode; the item template places it between Code and
        /// Country in fixed columns 48 and 72 wide.
        /// </summary>
        public string TelAreaCode
        {
            get
            {
                return this._telAreaCode;
            }
            set
            {
                this.SetProperty(ref this._telAreaCode, value);
            }
        }

        public string Code
        {
            get
            {
                return this._code;
            }
            set
            {
                this.SetProperty(ref this._code, value);
            }
        }

        public string Country
        {
            get
            {
                return this._country;
            }
            set
            {
                this.SetProperty(ref this._country, value);
            }
        }

        public string UcCountry
        {
            get
            {
                return this._ucCountry;
            }
            set
            {
                this.SetProperty(ref this._ucCountry, value);
            }
        }
    }

    internal class ThirdLoginInfo : ViewModels.ViewModelBase
    {
        private string _title;
        private string _icon;
        private string _type;
        private string _path;
        private string _id;
        private bool _isMobileProvider;
        private bool _isUsed;
        private double _width;
        private double _height;

        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                this.SetProperty(ref this._title, value);
            }
        }

        public string Icon
        {
            get
            {
                return this._icon;
            }
            set
            {
                this.SetProperty(ref this._icon, value);
            }
        }

        public string Type
        {
            get
            {
                return this._type;
            }
            set
            {
                this.SetProperty(ref this._type, value);
            }
        }

        /// <summary>
        /// The sign-up pivot's path template binds this one-way to a Path shape's Data, while the
        /// first pivot's icon template binds Icon to an Image Source instead, so an entry needs
        /// whichever value its list reads.
        /// </summary>
        public string Path
        {
            get
            {
                return this._path;
            }
            set
            {
                this.SetProperty(ref this._path, value);
            }
        }

        public string Id
        {
            get
            {
                return this._id;
            }
            set
            {
                this.SetProperty(ref this._id, value);
            }
        }

        public bool IsMobileProvider
        {
            get
            {
                return this._isMobileProvider;
            }
            set
            {
                this.SetProperty(ref this._isMobileProvider, value);
            }
        }

        public bool IsUsed
        {
            get
            {
                return this._isUsed;
            }
            set
            {
                this.SetProperty(ref this._isUsed, value);
            }
        }

        public double Width
        {
            get
            {
                return this._width;
            }
            set
            {
                this.SetProperty(ref this._width, value);
            }
        }

        public double Height
        {
            get
            {
                return this._height;
            }
            set
            {
                this.SetProperty(ref this._height, value);
            }
        }
    }

    internal class SignUpField : ViewModels.ViewModelBase
    {
        private string _name;
        private Visibility _visibility = Visibility.Collapsed;

        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this.SetProperty(ref this._name, value);
            }
        }

        public Visibility Visibility
        {
            get
            {
                return this._visibility;
            }
            set
            {
                this.SetProperty(ref this._visibility, value);
            }
        }
    }

    /// <summary>
    /// Numbering starts at 1, so the default 0 matches no member; the rest follow on, from Mobile
    /// as 2 to AccountOrMobileOrEmail as 8.
    /// </summary>
    public enum UserInputType
    {
        Account = 1,
        Mobile,
        Email,
        QQ,
        AccountOrMobile,
        AccountOrEmail,
        MobileOrEmail,
        AccountOrMobileOrEmail
    }

    /// <summary>
    /// Every value is explicit and the values do not rise in declaration order, so code should
    /// compare against members rather than rely on ordering or ranges.
    /// </summary>
    public enum LanguageCode
    {
        en = 268435465,
        zh = 268435820,
        ru = 268435996,
        tr = 268435998,
        es = 268436000,
        pt = 268436008,
        de = 268435979,
        fr = 268435981,
        ko = 268435992,
        ja = 268435990,
        zh_TW = 268435821,
        id = 268435994,
        th = 268436001,
        vi = 268436002,
        fil = 268435980,
        hi = 268435987
    }

    /// <summary>
    /// Plain auto-properties with no change notification; a new instance has IsPass false, a null
    /// Message and UserInputType 0, which is no member.
    /// </summary>
    internal class CheckResult
    {
        public string Message
        {
            get;
            set;
        }

        public UserInputType UserInputType
        {
            get;
            set;
        }

        public bool IsPass
        {
            get;
            set;
        }
    }

    internal class UiLanguageItem : ViewModels.ViewModelBase
    {
        /// <summary>
        /// Typed as MSAEnums.LanguageCode, a different type from the LanguageCode enum above, so
        /// values of the two need conversion between them.
        /// </summary>
        private MSAEnums.LanguageCode _languageCode;
        private string _languageName;

        public MSAEnums.LanguageCode LanguageCode
        {
            get
            {
                return this._languageCode;
            }
            set
            {
                this.SetProperty(ref this._languageCode, value);
            }
        }

        /// <summary>
        /// LanguageName is the only text that the language picker's item template shows.
        /// </summary>
        public string LanguageName
        {
            get
            {
                return this._languageName;
            }
            set
            {
                this.SetProperty(ref this._languageName, value);
            }
        }
    }
}
