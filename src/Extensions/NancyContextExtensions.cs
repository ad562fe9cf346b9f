using System;
using System.Collections.Generic;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Nancy;

namespace Dallanix.Extensions
{
    public static class NancyContextExtensions
    {
        /// <summary>
        /// The key under which the OWIN host puts the request's environment into the Nancy context.
        /// </summary>
        public const string OwinEnvironmentKey = "OWIN_REQUEST_ENVIRONMENT";

        /// <summary>
        /// The authentication manager of the request's OWIN environment; without one, null, or an
        /// exception when throwIfNotPresent is set.
        /// </summary>
        public static IAuthenticationManager GetAuthenticationManager(this NancyContext context, bool throwIfNotPresent)
        {
            object environment;
            if (context.Items.TryGetValue(OwinEnvironmentKey, out environment) && environment is IDictionary<string, object>)
            {
                return new OwinContext((IDictionary<string, object>)environment).Authentication;
            }
            if (throwIfNotPresent)
            {
                throw new InvalidOperationException("The request has no OWIN environment.");
            }
            return null;
        }
    }
}
