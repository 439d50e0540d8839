/*
 * Posts account, verification-code, phone and e-mail binding and rating requests, each through
 * MService.RequestAsync with a path constant that also keys the parser registered in the
 * constructor. The sender argument supplies Host, so the MAuthentication object passed in decides
 * which server is called. The sign-in, sign-up and binding parsers hand the parsed user to
 * UserManagerClass.SignedIn, and the sign-out parser hands it an empty UserInfo. The signed-in
 * state therefore changes while the answer is parsed, before the caller sees the result.
 */
using System.Threading.Tasks;
using SeldaLor.Models;
using SeldaLor.Services.Apis;
using SeldaLor.Services.Core;
using SeldaLor.Services.Core.Common;
using SeldaLor.Utilities;

namespace SeldaLor.Services.LogicService
{
    /// <summary>
    /// Account calls to the backend. A call that signs a user in makes that user the signed-in one;
    /// passwords travel as their MD5.
    /// </summary>
    internal class AuthenticationService : MService
    {
        /// <summary>
        /// Each constant is both the URL path and the parser key. A path with no registration below
        /// makes Parse's dictionary lookup throw inside MTransport's catch, which gives a 0xFFFFFF
        /// error result.
        /// </summary>
        private const string SIGNIN = "user/signin";
        private const string SIGNOUT = "user/signout";
        private const string SIGNUP = "user/signup";
        private const string PHONESIGNUP = "user/phonesignup";
        private const string PROFILE = "user/profile";
        private const string ALLOWREGISTER = "user/allowregister";
        private const string CODE = "user/code";
        private const string BINDPHONECODE = "user/bindphonecode";
        private const string BINDEMAILCODE = "user/bindemailcode";
        private const string BINDPHONE = "user/bindphone";
        private const string BINDEMAIL = "user/bindemail";
        private const string NEWACCOUNT = "user/newaccount";
        private const string BINDING = "user/binding";
        private const string RATING = "rating/review";
        private const string ISRATING = "rating/isreviewed";

        public AuthenticationService()
        {
            foreach (var command in new[] { SIGNIN, SIGNUP, PHONESIGNUP, BINDPHONE, BINDEMAIL })
            {
                RegisterCommand(command, ParseSignedIn);
            }
            // Signing out passes SignedIn a new UserInfo whose fields are all null, not a null
            // reference.
            RegisterCommand(SIGNOUT, (transport, target) =>
            {
                UserManagerClass.SignedIn(new UserInfo());
                return new Result();
            });
            RegisterCommand(NEWACCOUNT, (transport, target) => new Result { Tag = FromXml<UserInfo>(target) });
            RegisterCommand(PROFILE, (transport, target) => new Result { Tag = ReadValue(target) });
            // bool.Parse accepts "true" or "False" in any letter case but throws on "1";
            // MTransport turns that exception into a 0xFFFFFF error result.
            RegisterCommand(ALLOWREGISTER, ParseFlag);
            RegisterCommand(BINDING, ParseFlag);
            // An answer of <Value>2</Value> gives Tag as a boxed int 2. An empty or non-numeric
            // value throws and becomes a 0xFFFFFF error result.
            RegisterCommand(ISRATING, (transport, target) => new Result { Tag = int.Parse(ReadValue(target)) });
            // These answers carry nothing the code reads, so the HTTP status alone decides the
            // outcome.
            foreach (var command in new[] { CODE, BINDPHONECODE, BINDEMAILCODE, RATING })
            {
                RegisterCommand(command, ParseNone);
            }
        }

        private static Result ParseSignedIn(Core.Transport.MTransport transport, object target)
        {
            // With no root given, the XML root must be named UserInfo. AssetsList is marked
            // XmlIgnore and stays null here.
            var user = FromXml<UserInfo>(target);
            UserManagerClass.SignedIn(user);
            return new Result { Tag = user };
        }

        private static Result ParseFlag(Core.Transport.MTransport transport, object target)
        {
            return new Result { Tag = bool.Parse(ReadValue(target)) };
        }

        public Task<Result> SignInAsync(MAuthentication sender, string account, string password)
        {
            // Only the MD5 of the password goes into Parameters, so the signature added afterwards
            // covers the hash, not the plain text.
            return RequestAsync(sender, SIGNIN, "account", account, "password", SecurityHelper.Md5(password));
        }

        public Task<Result> SignOutAsync(MAuthentication sender)
        {
            return RequestAsync(sender, SIGNOUT);
        }

        public Task<Result> NormalSignUpAsync(MAuthentication sender, string account, string password)
        {
            return RequestAsync(sender, SIGNUP, "account", account, "password", SecurityHelper.Md5(password));
        }

        public Task<Result> PhoneSignUpAsync(MAuthentication sender, string phone, string code)
        {
            // The code is sent as given, without hashing.
            return RequestAsync(sender, PHONESIGNUP, "phone", phone, "code", code);
        }

        /// <summary>
        /// Tag: the address of the signed-in user's profile page.
        /// </summary>
        public Task<Result> GetUserProfileAsync(MAuthentication sender)
        {
            return RequestAsync(sender, PROFILE);
        }

        /// <summary>
        /// Tag: whether this app takes new sign-ups.
        /// </summary>
        public Task<Result> AllowRegisterAsync(MAuthentication sender)
        {
            return RequestAsync(sender, ALLOWREGISTER);
        }

        public Task<Result> GetCodeAsync(MAuthentication sender, string phone)
        {
            return RequestAsync(sender, CODE, "phone", phone);
        }

        public Task<Result> GetCodeInBindPhoneAsync(MAuthentication sender, string phone)
        {
            return RequestAsync(sender, BINDPHONECODE, "phone", phone);
        }

        public Task<Result> GetCodeInBindEmailAsync(MAuthentication sender, string email)
        {
            return RequestAsync(sender, BINDEMAILCODE, "email", email);
        }

        public Task<Result> BindPhoneAndSignInAsync(MAuthentication sender, string phone, string code)
        {
            return RequestAsync(sender, BINDPHONE, "phone", phone, "code", code);
        }

        public Task<Result> BindEmailAndSignInAsync(MAuthentication sender, string email, string code)
        {
            return RequestAsync(sender, BINDEMAIL, "email", email, "code", code);
        }

        /// <summary>
        /// Tag: a new guest account with its password; it is not signed in.
        /// </summary>
        public Task<Result> GetNewAccountAsync(MAuthentication sender)
        {
            return RequestAsync(sender, NEWACCOUNT);
        }

        /// <summary>
        /// Tag: true when the account has neither a phone nor an e-mail bound.
        /// </summary>
        public Task<Result> QueryBindingAsync(MAuthentication sender, string account)
        {
            return RequestAsync(sender, BINDING, "account", account);
        }

        public Task<Result> RatingReviewAsync(MAuthentication sender, string appKey, string userId)
        {
            // A null userId becomes an empty string, so the userid key is still posted and signed.
            return RequestAsync(sender, RATING, "appkey", appKey, "userid", userId ?? string.Empty);
        }

        /// <summary>
        /// Tag: how many reviews the user has recorded for the app.
        /// </summary>
        public Task<Result> IsRatingReviewAsync(MAuthentication sender, string appKey, string userId)
        {
            // The same empty-string rule applies here; the ISRATING parser turns the answer into
            // the count.
            return RequestAsync(sender, ISRATING, "appkey", appKey, "userid", userId ?? string.Empty);
        }
    }
}
