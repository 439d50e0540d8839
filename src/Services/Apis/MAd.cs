/*
 * Passes ad fetches and show and click reports to the AdService logic service, handing over this
 * object as the request context. It also checks whether a folder named by pfn exists beside the
 * app's own package folder.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using SeldaLor.Services.LogicService;
using SeldaLor.Services.Core.Common;
using SeldaLor.Models;
using Windows.Storage;
using Windows.System;

namespace SeldaLor.Services.Apis
{
    internal class MAd : AsyncObject
    {
        public MAd()
        {
            Host = "api.gameportal.example";
        }

        public async Task<ApiResult> GetAdAsync(string adUnitId, bool bIsPic)
        {
            return await MServiceManager.GetService<AdService>().GetAdAsync(this, adUnitId, bIsPic);
        }

        public async Task<ApiResult> ReportShowAdAsync(string advertplaceKey, string adId, string adResourceId)
        {
            return await MServiceManager.GetService<AdService>().ReportShowAdAsync(this, advertplaceKey, adId, adResourceId);
        }

        public async Task<ApiResult> ReportClickAdAsync(string advertplaceKey, string adId, string pfn, string adResourceId, string exitAdUrl)
        {
            return await MServiceManager.GetService<AdService>().ReportClickAdAsync(this, advertplaceKey, adId, pfn, adResourceId, exitAdUrl);
        }

        /// <summary>
        /// Walks two levels up from the app's LocalFolder path and probes pfn as a sibling there.
        /// For a LocalFolder of X\Packages\App\LocalState, packagesFolder becomes X\Packages\, and
        /// the +1 keeps the trailing separator (a backslash on Windows).
        /// </summary>
        internal bool DetectInstall(string pfn)
        {
            try
            {
                if (String.IsNullOrEmpty(pfn))
                {
                    return false;
                }
                string localFolder = ApplicationData.Current.LocalFolder.Path;
                string appFolder = localFolder.Substring(0, localFolder.LastIndexOf(Path.DirectorySeparatorChar));
                string packagesFolder = appFolder.Substring(0, appFolder.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                Directory.GetDirectories(packagesFolder + pfn);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // Access denied means the folder exists but lies outside this app's reach, so it
                // counts as installed; any other failure, such as a missing folder, gives false.
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
