/*
 * Probes a fixed set of folder path templates, each filled in with the package identifier, and
 * reports the app as installed as soon as one probe finds its folder or is denied access to it.
 */
using System;
using System.IO;
using SeldaLor.Models;
using SeldaLor.Services.LogicService;
using SeldaLor.Utilities.DeviceInfo;
using Windows.Storage;

namespace SeldaLor.Services.Apis
{
    internal class MAdTsk
    {
        private const string Wp8Local = @"C:\Data\Users\DefApps\AppData\{0}\Local";
        private const string Wp8SdCard = @"D:\WPSystem\AppData\{0}\local";
        private const string Wp81Local = @"C:\Data\Users\DefApps\APPDATA\Local\Packages\{0}\LocalState";
        private const string Wp81SdCard = @"D:\WPSystem\AppData\Local\Packages\{0}\LocalState";

        public MAdTsk(string id, string pfn)
        {
            Id = id;
            Pfn = pfn;
        }

        public string Id { get; }

        public string Pfn { get; }

        public bool Check()
        {
            // Template 5 is always tried first. A GUID identifier is rewritten in braces form and
            // uppercased, so 1a2b...-... becomes {1A2B...}, and then tries templates 1 and 2
            // before 3 and 4; any other identifier tries 3 and 4 before 1 and 2.
            int[] templates;
            string folderName = Pfn;
            if (Guid.TryParse(Pfn, out Guid guid))
            {
                folderName = guid.ToString("B").ToUpper();
                templates = new int[] { 5, 1, 2, 3, 4 };
            }
            else
            {
                templates = new int[] { 5, 3, 4, 1, 2 };
            }

            bool isAppInstall = false;

            // Each case overwrites isAppInstall, so the loop must stop on the first true; going on
            // would let a later miss reset it to false.
            foreach (var template in templates)
            {
                switch (template)
                {
                    case 1:
                        isAppInstall = DetectCore(Wp8Local, folderName);
                        break;
                    case 2:
                        isAppInstall = DetectCore(Wp8SdCard, folderName);
                        break;
                    case 3:
                        isAppInstall = DetectCore(Wp81Local, folderName);
                        break;
                    case 4:
                        isAppInstall = DetectCore(Wp81SdCard, folderName);
                        break;
                    case 5:
                        isAppInstall = DetectCore(Info.Win10Local, folderName);
                        break;
                    default:
                        break;
                }
                if (isAppInstall)
                {
                    break;
                }
            }

            return isAppInstall;
        }

        /// <summary>
        /// Substitutes folderName for {0} in the template and lists subdirectories.
        /// UnauthorizedAccessException means the folder exists but is off-limits, so it counts as
        /// found, while any other exception counts as absent.
        /// </summary>
        private static bool DetectCore(string template, string folderName)
        {
            try
            {
                Directory.GetDirectories(string.Format(template, folderName));
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
