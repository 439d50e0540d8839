/*
 * Sets up the app against a backend service and keeps a small amount of local state in the app's
 * local settings: a first-run install timestamp and a persisted launch counter, both loaded by the
 * static constructor. SetupAsync is the entry point. It bumps the counter, records the app key,
 * logs setup events, registers the key and, on success, starts the market, campaign and
 * attribution setup in the background. Most other calls check SetupCompletedSuccessfully, which
 * depends on the token that setup leaves in AppInfo. The rating flow asks the backend whether a
 * review exists, shows the Store rating request on the UI thread and reports a completed review
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SeldaLor.Services.Core.Common;
using SeldaLor.Models;
using SeldaLor.Services.Apis;
using SeldaLor.Services.Core.Transport;
using Windows.Foundation;
using Windows.Services.Store;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Windows.Storage;

namespace SeldaLor
{
    internal sealed class ApplicationManagerClass : IApplicationManagerClass
    {
        public static string Cid { get; set; } = string.Empty;

        /// <summary>
        /// Runs before any static member is first used, so InstallDate and Counter already hold
        /// their stored values when SetupAsync reads or increments them.
        /// </summary>
        static ApplicationManagerClass()
        {
            SetupInstallDate();
            LoadCounter();
        }

        /// <summary>
        /// On the first run, stores the current UTC time with milliseconds, for example
        /// "2024-01-05T09:30:12.345". On later runs it reads that string back. A stored value that
        /// is not a string leaves InstallDate null.
        /// </summary>
        internal static void SetupInstallDate()
        {
            var settings = Windows.Storage.ApplicationData.Current.LocalSettings;
            if (!settings.Values.ContainsKey("InstallDate"))
            {
                ApplicationManagerClass.InstallDate = DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                settings.Values.Add("InstallDate", ApplicationManagerClass.InstallDate);
            }
            else
            {
                string value = settings.Values["InstallDate"] as string;
                if (value != null)
                {
                    ApplicationManagerClass.InstallDate = value;
                }
            }
        }

        /// <summary>
        /// Only an int stored under "Counter" is accepted. A missing key or a value of another type
        /// leaves _counter at its default of 0.
        /// </summary>
        internal static void LoadCounter()
        {
            var settings = Windows.Storage.ApplicationData.Current.LocalSettings;
            if (settings.Values.ContainsKey("Counter"))
            {
                var value = settings.Values["Counter"];
                if (value is int)
                {
                    _counter = (int)value;
                }
            }
        }
        
        /// <summary>
        /// Overwrites an existing key and adds a missing one, so the stored counter always matches
        /// _counter after each call.
        /// </summary>
        internal static void SaveCounter()
        {
            var settings = Windows.Storage.ApplicationData.Current.LocalSettings;
            if (settings.Values.ContainsKey("Counter"))
            {
                settings.Values["Counter"] = _counter;
            }
            else
            {
                settings.Values.Add("Counter", _counter);
            }
        }

        public static IAsyncOperation<Result> SetupAsync(string appKey)
        {
            return SetupAsync(appKey, false);
        }

        /// <summary>
        /// Runs on a thread-pool task and is exposed as a Windows Runtime async operation.
        /// </summary>
        public static IAsyncOperation<Result> SetupAsync(string appKey, bool enableLog)
        {
            Task<Result> task = Task.Run(async () =>
            {
                // The setter saves right away, so each setup call counts as one launch. For
                // example, a stored 4 becomes 5 and is written back before any network call.
                ApplicationManagerClass.Counter++;

                ApplicationManagerClass.AppKey = appKey;

                TrackEventManager.InitSession();
                await TrackEventManager.TrackEventAsync("init_req_start");

                // The user manager is initialised before the app key is registered. The rating
                // calls later read UserManagerClass.UserInfo.Id.
                await UserManagerClass.Init();
                MInitialization api = new MInitialization();
                Result result = await api.InitializeAsync(appKey).ConfigureAwait(false);
                if (result.ReturnValue)
                {
                    await TrackEventManager.TrackEventAsync("init_req_end");
                    // Not awaited. The returned result reflects only key registration, and market
                    // and attribution setup continue after the caller resumes.
                    InitMarket();
                }
                else
                {
                    //Send Error
                    await TrackEventManager.TrackEventAsync("init_req_fail", result.ErrorCode.ToString());
                }
                return result;
            });
            return task.AsAsyncOperation();
        }

        /// <summary>
        /// True only when setup has stored a non-empty token id in AppInfo. Later calls use it to
        /// skip backend work.
        /// </summary>
        public static bool SetupCompletedSuccessfully
        {
            get
            {
                return AppInfo?.Token?.Id != null && !string.IsNullOrEmpty(AppInfo.Token.Id);
            }
        }

        public static ApplicationInfo AppInfo
        {
            get; set;
        }

        public static string AppKey
        {
            get;
            private set;
        }

        public static string InstallDate
        {
            get; set;
        }

        static int _counter;
        /// <summary>
        /// Every assignment, including the increment in SetupAsync, is saved to local settings at
        /// once.
        /// </summary>
        public static int Counter
        {
            get
            {
                return _counter;
            }
            set
            {
                _counter = value;
                SaveCounter();
            }
        }

        internal static string DisplayLanguage
        {
            get
            {
                return SeldaLor.Utilities.DeviceInfo.Info.UiLanguage;
            }
            set
            {
                SeldaLor.Utilities.DeviceInfo.Info.UiLanguage = value;
            }
        }

        /// <summary>
        /// The starting result is an error result. It is returned unchanged when a review already
        /// exists, when the Store request does not report success, or when the request throws.
        /// </summary>
        public static IAsyncOperation<Result> ShowRatingReviewAsync()
        {
            var task = Task.Run(async () =>
            {
                Result result = ErrorHandler.MakeErrorResult(0xFFFFFF);
                var request = await IsRatingReviewedAsync();
                if (request.ReturnValue)
                {
                    return result;
                }

                // The dispatcher handler is a void delegate, so RunAsync completes once the async
                // lambda reaches its first await. This completion source lets the background task
                // wait for the real outcome of the Store request.
                var dialog = new TaskCompletionSource<bool>();
                // The Store request is sent from the main view's UI thread.
                await Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                    async () =>
                    {
                        StoreSendRequestResult storeResult = null;
                        bool status = false;
                        try
                        {
                            storeResult = await Windows.Services.Store.StoreRequestHelper.SendRequestAsync(StoreContext.GetDefault(), 16, string.Empty);
                            // Counted as a success only with no extended error and a response that
                            // contains both "success" and "status".
                            if (storeResult.ExtendedError == null && !string.IsNullOrEmpty(storeResult.Response) &&
                                    storeResult.Response.Contains("success") && storeResult.Response.Contains("status"))
                            {
                                status = true;
                            }
                            dialog.SetResult(status);
                        }
                        catch
                        {
                            dialog.SetResult(false);
                        }
                    });

                // Only a successful Store request is reported to the backend, and the backend's
                // answer then becomes the returned result.
                if (await dialog.Task)
                {
                    MAuthentication api = new MAuthentication();
                    result = await api.RatingReviewAsync(AppKey, UserManagerClass.UserInfo.Id);
                }
                return result;
            });

            return task.AsAsyncOperation();
        }

        /// <summary>
        /// Returns a result built from code 100 when setup has not completed. Otherwise it returns
        /// the backend response only when ReturnValue is true and its Tag, cast to int, is
        /// positive. In every other case it returns the preset error result, so ReturnValue true
        /// means a review is recorded.
        /// </summary>
        public static IAsyncOperation<Result> IsRatingReviewedAsync()
        {
            var task = Task.Run(async () =>
            {
                Result result = ErrorHandler.MakeErrorResult(0xFFFFFF);
                if (!SetupCompletedSuccessfully)
                {
                    result = ErrorHandler.MakeErrorResult(100);
                    return result;
                }
                MAuthentication api = new MAuthentication();
                Result request = await api.IsRatingReviewAsync(AppKey, UserManagerClass.UserInfo.Id).ConfigureAwait(false);
                if (request.ReturnValue && (int)request.Tag > 0)
                {
                    result = request;
                }
                return result;
            });
            return task.AsAsyncOperation();
        }

        /// <summary>
        /// Exceptions anywhere in this chain are caught and dropped, so callers that fire it
        /// without awaiting see no failure.
        /// </summary>
        internal static async void InitMarket()
        {
            try
            {
                if (!SetupCompletedSuccessfully) return;
                MInitialization api = new MInitialization();
                var result = await api.InitializeMarketAsync(AppKey).ConfigureAwait(false);
                if (result.ReturnValue)
                {
                    // With no campaign id, attribution starts directly. With one, the id is stored
                    // in Cid and registered first, and attribution starts only if that
                    // registration succeeds.
                    var cid = await Utilities.CampaignHelper.GetCidAsync().ConfigureAwait(false);
                    if (string.IsNullOrEmpty(cid))
                    {
                        InitAppsFlyer();
                    }
                    else
                    {
                        ApplicationManagerClass.Cid = cid;
                        var request = await api.InitializeCidAsync(cid).ConfigureAwait(false);
                        if (request.ReturnValue)
                        {
                            InitAppsFlyer();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        internal static async void InitAppsFlyer()
        {
            if (!SetupCompletedSuccessfully) return;
            // Skipped when the backend configuration has no attribution section or the section is
            // not switched on.
            if (AppInfo?.Config?.AppsFlyerConfig == null || !AppInfo.Config.AppsFlyerConfig.Open) return;
            try
            {
                var appId = AppInfo.Config.AppsFlyerConfig.AppId;
                var devKey = AppInfo.Config.AppsFlyerConfig.DevKey;
                var configuration = new Models.AppsFlyerConfig
                {
                    Timestamp = AppInfo?.Client?.Utc ?? DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fff"),
                    Ip = AppInfo?.Client?.Ip ?? string.Empty,
                    Lang = Utilities.DeviceInfo.Info.UiLanguage,
                    Ua = "Universal Client Store",
                    Os = Utilities.DeviceInfo.Info.OsVersion,
                    Type = Utilities.DeviceInfo.Info.DeviceManufacturer,
                    Counter = ApplicationManagerClass.Counter.ToString(),
                    Uid = Utilities.DeviceInfo.Info.DeviceId,
                    AdvertisingId = Utilities.DeviceInfo.Info.AdvertisingId,
                    Aie = "true",
                    InstallDate = ApplicationManagerClass.InstallDate
                };
                // Cid is passed as the referrer only when it begins with "af_tranid". Other
                // campaign ids are left out of the attribution payload.
                if (!string.IsNullOrEmpty(ApplicationManagerClass.Cid) && ApplicationManagerClass.Cid.StartsWith("af_tranid"))
                {
                    configuration.Referrer = ApplicationManagerClass.Cid;
                }
                MInitialization api = new MInitialization();
                await api.InitializeAppsFlyerAsync(appId, devKey, configuration).ConfigureAwait(false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Can run only after a successful setup, which also ensures AppInfo is set before
        /// ThirdLoginList is assigned.
        /// </summary>
        internal static async Task InitLanguage()
        {
            if (!SetupCompletedSuccessfully) return;
            var loginList = new List<Models.ThirdLoginInfo>();
            MInitialization api = new MInitialization();
            var result = await api.InitLanguageAsync().ConfigureAwait(false);
            if (result.ReturnValue)
            {
                var items = result.Tag as IList<Models.ThirdLoginItem>;
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        // Only the entry with id "Phone" is marked as a mobile provider.
                        var isMobileProvider = item.Id == "Phone";
                        Models.ThirdLoginInfo info = new Models.ThirdLoginInfo
                        {
                            Id = item.Id,
                            IsMobileProvider = isMobileProvider,
                            Icon = item.Icon,
                            IsUsed = item.Used,
                            Width = item.Width,
                            Height = item.Height
                        };
                        loginList.Add(info);
                    }
                }
            }
            // Assigned even when the request fails or its Tag is not a list of login items, in
            // which case the login list becomes empty.
            AppInfo.ThirdLoginList = loginList.ToArray();
        }
    }
}
