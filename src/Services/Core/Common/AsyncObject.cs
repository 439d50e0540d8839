using System;
using System.Collections.Concurrent;
using SeldaLor.Services.Core;

namespace SeldaLor.Services.Core.Common
{
    /// <summary>
    /// A requester of backend calls: Host names the server its requests go to.
    /// </summary>
    internal abstract class AsyncObject
    {
        public string Host { get; set; }
    }

    /// <summary>
    /// Hands out one instance of each logic service.
    /// </summary>
    internal static class MServiceManager
    {
        private static readonly ConcurrentDictionary<Type, MService> Services = new ConcurrentDictionary<Type, MService>();

        public static T GetService<T>() where T : MService, new()
        {
            return (T)Services.GetOrAdd(typeof(T), _ => new T());
        }
    }
}
