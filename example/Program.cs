// The host's part of a signed-in request, and no more: the OWIN environment carrying the identity
// that the Bearer or cookie middleware would have signed in, the NancyContext, then the start, and
// what the request's profile answers.
// Usage: dotnet run --project example -- USER_ID [COMPANY_ID] [Bearer|Cookie]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Dallanix;
using Dallanix.Extensions;
using Nancy;
using ApplicationId = Dallanix.ApplicationId;

static class Program
{
    static int Main(string[] args)
    {
        // The user id is the only required argument, and it is read outside the try, so calling
        // with no arguments ends in an unhandled exception rather than exit code 1.
        var userId = args[0];
        // Without a second argument the company claim holds the empty string.
        var companyId = args.Length > 1 ? args[1] : string.Empty;
        // Bearer is the default: it is chosen with fewer than three arguments or a third equal to
        // "Bearer" in any letter case, and any other third value, such as "Cookie", chooses the
        // cookie shape.
        var bearer = args.Length < 3 || args[2].Equals("Bearer", StringComparison.OrdinalIgnoreCase);
        // The two shapes differ in both claim types and authentication type: "sub" and
        // "currentCompanyId" under "Bearer", against NameIdentifier and a lower-case
        // "currentcompanyid" under "ApplicationCookie".
        var identity = bearer
            ? new ClaimsIdentity(new[] { new Claim("sub", userId), new Claim("currentCompanyId", companyId) }, "Bearer")
            : new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, userId), new Claim("currentcompanyid", companyId) }, "ApplicationCookie");
        // The principal sits under "server.User", the OWIN environment key for the signed-in user,
        // and is the environment's only entry.
        var environment = new Dictionary<string, object> { { "server.User", new ClaimsPrincipal(identity) } };
        var context = new NancyContext { Request = new Request { Url = new Url { HostName = "localhost" } } };
        // GetAuthenticationManager looks the environment up under this key; without it, that
        // method returns null or throws.
        context.Items[NancyContextExtensions.OwinEnvironmentKey] = environment;

        try
        {
            // Constructing RequestStart opens the configured stores and creates the schema on
            // first use; no root path provider is given.
            var profile = new RequestStart().CurrentProfile(context, null);
            var user = profile.User;
            Console.WriteLine(user == null ? "User: none" : $"User: {user.Id} {user.UserName} ({user.FirstName} {user.LastName}), companies: {string.Join(", ", user.CompanyList.Select(c => c.Company_Id))}");
            // With no company there is nothing more to print, and the run still counts as a
            // success.
            if (profile.Company == null)
            {
                return 0;
            }
            Console.WriteLine($"Company: {profile.Company.Id} {profile.Company.NameLocal} ({(profile.Company.IsAdvance ? "Advance" : "classic")})");
            Console.WriteLine($"Role: {profile.Role?.Name}, owner: {profile.isOwner}");
            // Account and Advance share the value 1, so the "Advance" entry also covers Account.
            var applications = new Dictionary<string, ApplicationId>
            {
                { "Advance", ApplicationId.Advance }, { "Payroll", ApplicationId.Payroll }, { "AutoKey", ApplicationId.AutoKey }, { "Connect", ApplicationId.Connect }
            };
            foreach (var (name, app) in applications)
            {
                var subscription = profile.GetSubscription(app);
                // A missing subscription prints an empty package name and date instead of failing.
                Console.WriteLine($"{name}: expired {profile.IsExpired(app)}, package {subscription?.PackageList?.PackageName} until {subscription?.ExpirationDate:yyyy-MM-dd}, max users {profile.GetMaxUser(app)}");
            }
            Console.WriteLine($"Migration: {profile.GetIsMigration()}, host: {profile.AbsoluteHostUrl}");
            // Only permissions whose value is true are listed, by their keys.
            Console.WriteLine("Permissions: " + string.Join(", ", profile.GetPermissions().Where(p => p.Value).Select(p => p.Key)));
            return 0;
        }
        catch (Exception ex)
        {
            // Any failure while building or reading the profile is printed as its type and
            // message, with exit code 1.
            Console.WriteLine(ex.GetType().Name + ": " + ex.Message);
            return 1;
        }
    }
}
