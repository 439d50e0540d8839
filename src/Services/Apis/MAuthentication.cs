/*
 * Wraps the authentication service for the account screens. Each async method looks up
 * AuthenticationService from MServiceManager at call time, passes this instance first along with
 * its own arguments, and returns the service's ServiceResult unchanged. The constructor sets Host
 * before any method can run. Apart from that, this class stores nothing and does not check or
 * transform inputs, so null or empty strings reach the service as given.
 */
using SeldaLor.Services.Core.Common;
using SeldaLor.Services.LogicService;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.ApplicationModel;

namespace SeldaLor.Services.Apis
{
    /// 用户逻辑
    internal sealed class MAuthentication : AsyncObject
    {
        //接口
        public MAuthentication()
        {
            // Set in the constructor so that every forwarded call hands the service an instance
            // whose Host already holds this value.
            Host = "api.gameservice.example";
        }

        /// <summary>
        /// The service is fetched anew on each call rather than cached, so whichever instance the
        /// manager returns at that moment handles the request. ConfigureAwait(false) costs nothing
        /// here because no code after the await needs the caller's context.
        /// </summary>
        public async Task<ServiceResult> SignInAsync(string account, string password)
        {
            return await MServiceManager.GetService<AuthenticationService>().SignInAsync(this, account, password).ConfigureAwait(false);
        }
        /// <summary>
        /// Takes no credentials, so the service gets only this instance to act on.
        /// </summary>
        public async Task<ServiceResult> SignOutAsync()
        {
            return await MServiceManager.GetService<AuthenticationService>().SignOutAsync(this).ConfigureAwait(false);
        }
        public async Task<ServiceResult> NormalSignUpAsync(string account, string password)
        {
            return await MServiceManager.GetService<AuthenticationService>().NormalSignUpAsync(this, account, password).ConfigureAwait(false);
        }
        public async Task<ServiceResult> PhoneSignUpAsync(string phone, string code)
        {
            return await MServiceManager.GetService<AuthenticationService>().PhoneSignUpAsync(this, phone, code).ConfigureAwait(false);
        }
        public async Task<ServiceResult> GetUserProfileAsync()
        {
            return await MServiceManager.GetService<AuthenticationService>().GetUserProfileAsync(this).ConfigureAwait(false);
        }
        public async Task<ServiceResult> AllowRegisterAsync()
        {
            return await MServiceManager.GetService<AuthenticationService>().AllowRegisterAsync(this).ConfigureAwait(false);
        }
        /// <summary>
        /// Codes for sign-up, phone binding and e-mail binding are requested through three separate
        /// service methods.
        /// </summary>
        public async Task<ServiceResult> GetCodeAsync(string phone)
        {
            return await MServiceManager.GetService<AuthenticationService>().GetCodeAsync(this, phone).ConfigureAwait(false);
        }
        public async Task<ServiceResult> GetCodeInBindPhoneAsync(string phone)
        {
            return await MServiceManager.GetService<AuthenticationService>().GetCodeInBindPhoneAsync(this, phone).ConfigureAwait(false);
        }
        public async Task<ServiceResult> GetCodeInBindEmailAsync(string email)
        {
            return await MServiceManager.GetService<AuthenticationService>().GetCodeInBindEmailAsync(this, email).ConfigureAwait(false);
        }
        /// <summary>
        /// Binding and sign-in happen in one service call, with the phone and code forwarded as
        /// given.
        /// </summary>
        public async Task<ServiceResult> BindPhoneAndSignInAsync(string phone, string code)
        {
            return await MServiceManager.GetService<AuthenticationService>().BindPhoneAndSignInAsync(this, phone, code).ConfigureAwait(false);
        }
        public async Task<ServiceResult> BindEmailAndSignInAsync(string email, string code)
        {
            return await MServiceManager.GetService<AuthenticationService>().BindEmailAndSignInAsync(this, email, code).ConfigureAwait(false);
        }
        public async Task<ServiceResult> GetNewAccountAsync()
        {
            return await MServiceManager.GetService<AuthenticationService>().GetNewAccountAsync(this).ConfigureAwait(false);
        }
        /// <summary>
        /// Unlike the profile and sign-out calls, this passes an explicit account instead of
        /// relying on the instance alone.
        /// </summary>
        public async Task<ServiceResult> QueryBindingAsync(string account)
        {
            return await MServiceManager.GetService<AuthenticationService>().QueryBindingAsync(this, account).ConfigureAwait(false);
        }
        /// <summary>
        /// Both rating methods forward the same appKey and userId pair unchanged, each to its own
        /// service method.
        /// </summary>
        public async Task<ServiceResult> RatingReviewAsync(string appKey, string userId)
        {
            return await MServiceManager.GetService<AuthenticationService>().RatingReviewAsync(this, appKey, userId).ConfigureAwait(false);
        }
        public async Task<ServiceResult> IsRatingReviewAsync(string appKey, string userId)
        {
            return await MServiceManager.GetService<AuthenticationService>().IsRatingReviewAsync(this, appKey, userId).ConfigureAwait(false);
        }
    }
}
