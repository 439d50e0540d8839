using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using SeldaLor.Services.Core.Common;
using SeldaLor.Utilities;

namespace SeldaLor.Services.Core.Transport
{
    internal enum MTransportType
    {
        /// <summary>
        /// The parameters are posted as a form.
        /// </summary>
        Normal
    }

    /// <summary>
    /// One backend request: posts Parameters to Url, or to http://{Sender.Host}/{Path} when Url is
    /// empty, and hands the answer to the service's parser for ParseCommand. A refusal (an HTTP
    /// error status) or a failure gives an error result.
    /// </summary>
    internal sealed class MTransport
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly MService _service;

        private MTransport(MService service)
        {
            _service = service;
        }

        public AsyncObject Sender { get; set; }

        public string ParseCommand { get; set; }

        public string Path { get; set; }

        public string Url { get; set; }

        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

        public static MTransport Create(MService service, MTransportType type)
        {
            return new MTransport(service);
        }

        /// <summary>
        /// Adds the token that setup received, when there is one.
        /// </summary>
        public void TryAddTokenParameter()
        {
            var token = ApplicationManagerClass.AppInfo?.Token?.Id;
            if (!string.IsNullOrEmpty(token))
            {
                Parameters["token"] = token;
            }
        }

        /// <summary>
        /// Signs the parameters added so far with the app key, when there is one.
        /// </summary>
        public void TryAddSignParameter()
        {
            if (!string.IsNullOrEmpty(ApplicationManagerClass.AppKey))
            {
                Parameters["sign"] = Sign(ApplicationManagerClass.AppKey, Parameters);
            }
        }

        /// <summary>
        /// MD5 of the parameters as key=value pairs in ordinal key order joined by '&amp;', followed
        /// by the key.
        /// </summary>
        public static string Sign(string key, IDictionary<string, string> parameters)
        {
            var text = string.Join("&", parameters.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
            return SecurityHelper.Md5(text + key);
        }

        public async Task<Result> RequestAsync()
        {
            try
            {
                var url = string.IsNullOrEmpty(Url) ? $"http://{Sender.Host}/{Path}" : Url;
                using (var response = await Client.PostAsync(url, new FormUrlEncodedContent(Parameters)).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        return ErrorHandler.MakeErrorResult((int)response.StatusCode, body);
                    }
                    return _service.Parse(this, body);
                }
            }
            catch (Exception e)
            {
                return ErrorHandler.MakeErrorResult(0xFFFFFF, e.Message);
            }
        }
    }
}
