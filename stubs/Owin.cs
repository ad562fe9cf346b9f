// Stand-in for Microsoft.Owin and Microsoft.AspNet.Identity (not served by any registry here): an
// OWIN context over the request's environment dictionary, whose authentication manager reads the
// signed-in principal the authentication middleware left under "server.User", and the claim lookup
// the identity library adds to ClaimsIdentity.
using System.Collections.Generic;
using System.Security.Claims;
using Microsoft.Owin.Security;

namespace Microsoft.Owin
{
    public class OwinContext
    {
        public OwinContext(IDictionary<string, object> environment)
        {
            Authentication = new AuthenticationManager(environment);
        }

        public IAuthenticationManager Authentication { get; private set; }
    }
}

namespace Microsoft.Owin.Security
{
    public interface IAuthenticationManager
    {
        ClaimsPrincipal User { get; }
    }

    public class AuthenticationManager : IAuthenticationManager
    {
        private readonly IDictionary<string, object> _environment;

        public AuthenticationManager(IDictionary<string, object> environment)
        {
            _environment = environment;
        }

        public ClaimsPrincipal User
        {
            get
            {
                object user;
                return _environment.TryGetValue("server.User", out user) ? user as ClaimsPrincipal : null;
            }
        }
    }
}

namespace Microsoft.AspNet.Identity
{
    public static class IdentityExtensions
    {
        public static string FindFirstValue(this ClaimsIdentity identity, string claimType)
        {
            var claim = identity.FindFirst(claimType);
            return claim != null ? claim.Value : null;
        }
    }
}
