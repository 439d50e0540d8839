using System;
using System.Threading.Tasks;
using SeldaLor.Services.Core;
using SeldaLor.Services.Core.Common;

namespace SeldaLor
{
    /// <summary>
    /// Reports setup events to the backend, each with the session it belongs to. A report that
    /// fails is dropped: it never changes what setup returns.
    /// </summary>
    internal sealed class TrackEventManager : MService
    {
        private const string EVENT = "track/event";
        private static string _session = string.Empty;

        public TrackEventManager()
        {
            Host = "api.gameservice.example";
            RegisterCommand(EVENT, ParseNone);
        }

        public static void InitSession()
        {
            _session = Guid.NewGuid().ToString("N");
        }

        public static Task<Result> TrackEventAsync(string name, string value = "")
        {
            var service = MServiceManager.GetService<TrackEventManager>();
            return service.RequestAsync(service, EVENT, "session", _session, "event", name, "value", value,
                "appkey", ApplicationManagerClass.AppKey ?? string.Empty);
        }
    }
}
