// Stand-in for the Nancy web framework (not served by any registry here): only the members this
// project calls. The host puts the OWIN environment into Items and the request's URL into Request.
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Nancy
{
    public class NancyContext
    {
        public NancyContext()
        {
            Items = new Dictionary<string, object>();
        }

        public IDictionary<string, object> Items { get; set; }
        public Request Request { get; set; }
    }

    public class Request
    {
        public Url Url { get; set; }
    }

    public class Url
    {
        public string HostName { get; set; }
    }

    public interface IRootPathProvider
    {
    }

    public static class StaticConfiguration
    {
        /// <summary>
        /// True when the entry assembly was built with JIT tracking on, as a Debug build is.
        /// </summary>
        public static bool IsRunningDebug
        {
            get
            {
                var entry = Assembly.GetEntryAssembly();
                var debuggable = entry == null ? null : entry.GetCustomAttribute<DebuggableAttribute>();
                return debuggable != null && debuggable.IsJITTrackingEnabled;
            }
        }
    }
}

namespace Nancy.Security
{
    public interface IUserIdentity
    {
        string UserName { get; }
        IEnumerable<string> Claims { get; }
    }
}
