using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using SeldaLor.Models;
using SeldaLor.Services.Core.Common;
using SeldaLor.Services.Core.Transport;

namespace SeldaLor.Services.Core
{
    /// <summary>
    /// A logic service: it builds transports and parses each answer with the parser registered for
    /// the transport's ParseCommand.
    /// </summary>
    internal abstract class MService : AsyncObject
    {
        private readonly Dictionary<string, Func<MTransport, object, Result>> _parsers = new Dictionary<string, Func<MTransport, object, Result>>();

        /// <summary>
        /// The signed-in user.
        /// </summary>
        protected UserInfo UserInfo => UserManagerClass.UserInfo;

        protected void RegisterCommand(string command, Func<MTransport, object, Result> parser)
        {
            _parsers[command] = parser;
        }

        internal Result Parse(MTransport transport, object target)
        {
            return _parsers[transport.ParseCommand](transport, target);
        }

        /// <summary>
        /// Sends keyValues (key, value, key, value, ...) with the token and the signature to
        /// http://{sender.Host}/{path}; the answer goes to the parser registered under path.
        /// </summary>
        protected Task<Result> RequestAsync(AsyncObject sender, string path, params string[] keyValues)
        {
            var transport = MTransport.Create(this, MTransportType.Normal);
            transport.Sender = sender;
            transport.ParseCommand = path;
            transport.Path = path;
            for (int i = 0; i < keyValues.Length; i += 2)
            {
                transport.Parameters.Add(keyValues[i], keyValues[i + 1]);
            }
            transport.TryAddTokenParameter();
            transport.TryAddSignParameter();
            return transport.RequestAsync();
        }

        protected static Result ParseNone(MTransport transport, object target)
        {
            return new Result();
        }

        /// <summary>
        /// For answers of one value, such as &lt;Value&gt;true&lt;/Value&gt;.
        /// </summary>
        protected static string ReadValue(object target)
        {
            return XElement.Parse((string)target).Value;
        }

        protected static T FromXml<T>(object target, string root = null)
        {
            var serializer = root == null ? new XmlSerializer(typeof(T)) : new XmlSerializer(typeof(T), new XmlRootAttribute(root));
            using (var reader = new StringReader((string)target))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
