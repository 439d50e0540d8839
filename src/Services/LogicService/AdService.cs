using System.Threading.Tasks;
using System.Xml.Linq;
using SeldaLor.Services.Apis;
using SeldaLor.Services.Core;
using SeldaLor.Services.Core.Common;

namespace SeldaLor.Services.LogicService
{
    /// <summary>
    /// Ad fetches and the show and click reports.
    /// </summary>
    internal class AdService : MService
    {
        private const string GETAD = "ad/get";
        private const string SHOWAD = "ad/show";
        private const string CLICKAD = "ad/click";

        public AdService()
        {
            // Tag of a fetch: the backend's Ad element (Id, ResourceId, Url, Pfn, Image or Video).
            RegisterCommand(GETAD, (transport, target) => new Result { Tag = XElement.Parse((string)target) });
            RegisterCommand(SHOWAD, ParseNone);
            RegisterCommand(CLICKAD, ParseNone);
        }

        public Task<Result> GetAdAsync(MAd sender, string adUnitId, bool bIsPic)
        {
            return RequestAsync(sender, GETAD, "advertplacekey", adUnitId, "ispic", bIsPic ? "1" : "0");
        }

        public Task<Result> ReportShowAdAsync(MAd sender, string advertplaceKey, string adId, string adResourceId)
        {
            return RequestAsync(sender, SHOWAD, "advertplacekey", advertplaceKey, "adid", adId, "resourceid", adResourceId);
        }

        /// <summary>
        /// Also reports whether the advertised app (pfn) is already installed.
        /// </summary>
        public Task<Result> ReportClickAdAsync(MAd sender, string advertplaceKey, string adId, string pfn, string adResourceId, string exitAdUrl)
        {
            return RequestAsync(sender, CLICKAD, "advertplacekey", advertplaceKey, "adid", adId, "pfn", pfn, "resourceid", adResourceId,
                "exitadurl", exitAdUrl, "installed", sender.DetectInstall(pfn) ? "1" : "0");
        }
    }
}
