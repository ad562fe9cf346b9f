/*
 * Drives RequestStart.CurrentProfile the way a host would: a NancyContext carries the signed-in
 * principal and the request's host name. Each test checks the profile that results: user, role,
 * company, subscriptions, expiry and permissions. Companies built with Stores.Company(false) are
 * set up by saving users, roles, permission rows and subscriptions with Stores.Save. Companies
 * built with Stores.Company(true) get a cached company profile and a user profile registered as
 * the SetUserProfileFunctionName Lambda answer. Permission strings come from Bits, and
 * HasPermission and GetPermissions then show which bits survive the plan's modules, expiry, user
 * count and the owner flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Dallanix;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Extensions;
using Dallanix.Subscription;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;
using ApplicationId = Dallanix.ApplicationId;

namespace Backend.Tests
{
    /// <summary>
    /// Requests through the start, as a host makes them: the signed-in identity in the OWIN
    /// environment, the stores holding the data each test puts in.
    /// </summary>
    public class CurrentProfileTests
    {
        /// <summary>
        /// Bearer identities carry the user and company under sub and currentCompanyId, cookie
        /// identities under NameIdentifier and lowercase currentcompanyid, so both spellings get
        /// exercised. The principal goes under server.User in a dictionary stored at the OWIN
        /// environment key, which is where the OWIN stub's authentication manager reads it.
        /// </summary>
        private static CurrentProfile Request(string userId, string companyId, bool bearer = true)
        {
            var identity = bearer
                ? new ClaimsIdentity(new[] { new Claim("sub", userId), new Claim("currentCompanyId", companyId) }, "Bearer")
                : new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, userId), new Claim("currentcompanyid", companyId) }, "ApplicationCookie");
            var context = new NancyContext { Request = new Request { Url = new Url { HostName = "books.test" } } };
            context.Items[NancyContextExtensions.OwinEnvironmentKey] = new Dictionary<string, object> { { "server.User", new ClaimsPrincipal(identity) } };
            return new RequestStart().CurrentProfile(context, null);
        }

        /// <summary>
        /// A permission string granting the given permissions of one enum.
        /// </summary>
        private static string Bits(params Enum[] granted)
        {
            // Each enum value indexes one character of a 120-character string of zeros. Granting
            // values 0 and 2 gives "101" followed by 117 zeros, and a value of 120 or more throws
            // IndexOutOfRangeException.
            var bits = Enumerable.Repeat('0', 120).ToArray();
            foreach (var permission in granted)
            {
                bits[Convert.ToInt32(permission)] = '1';
            }
            return new string(bits);
        }

        private static ProductSubscription Plan(int application, DateTime expiration, int maxUsers, int version, params DallaNixModules[] modules)
        {
            // InternalName App{application} lets a test tell which plan a subscription came from
            // by its package name, and MaxUsers and Modules are the values the user-count and
            // permission assertions expect. CreatedOn twenty days back puts every plan before an
            // extension created today.
            return new ProductSubscription
            {
                Id = Stores.NewId(), ExpirationDate = expiration, CreatedOn = DateTime.Today.AddDays(-20),
                Plan = new Plan { Id = 1, Version = version, InternalName = "App" + application, Application = new Application { Id = application }, Configuration = JObject.FromObject(new { MaxUsers = maxUsers, Modules = modules }) }
            };
        }

        /// <summary>
        /// An Advance company whose profile is cached in Redis, and a user whose profile Lambda builds.
        /// </summary>
        private static CurrentProfile Advance(IEnumerable<ProductSubscription> plans, bool owner, string advance, string payroll = null, List<CompanyExtend> extends = null, DateTime? userExpiry = null, bool bearer = true)
        {
            var company = Stores.Company(true);
            Stores.Cache("Company:" + company.Id + ":profile", new CompanyProfile { Company = company, ProductSubscription = plans.ToList(), CompanyExtends = extends });
            var userId = Stores.NewId();
            // Application 1 always gets the advance string; application 2 gets the payroll string
            // only when one is passed, even an empty one.
            var permissions = new List<ApplicationPermission> { new ApplicationPermission { Application = 1, Permission = advance } };
            if (payroll != null)
            {
                permissions.Add(new ApplicationPermission { Application = 2, Permission = payroll });
            }
            // The user's list names this company, with role Staff, the given owner flag and an
            // expiry of today unless one is given, plus a second company that expired yesterday.
            Stores.Lambda("SetUserProfileFunctionName", userId, new UserProfile
            {
                Id = userId, UserName = "user" + userId,
                CompanyList = new[]
                {
                    new CompanyListViewModel { Company_Id = company.Id, Company_Role = "Staff", isOwner = owner, ExpirationDate = userExpiry ?? DateTime.Today, ApplicationPermission = permissions },
                    new CompanyListViewModel { Company_Id = Stores.NewId(), ExpirationDate = DateTime.Today.AddDays(-1) },
                }
            });
            return Request(userId.ToString(), company.Id.ToString(), bearer);
        }

        [Fact]
        public void BearerIdentityOnAClassicCompanyIsReadFromTheDatabase()
        {
            // The role grants receipt_READ and receipt_CREATE. The older plan runs 90 days, but
            // the live one, ending today with 3 users and the Receipts module, is the one
            // expected; the third is expired.
            var role = new Role { Id = Stores.NewId(), Name = "Clerk", PermissionAdvance = Bits(ModulePermissionAdvance.receipt_READ, ModulePermissionAdvance.receipt_CREATE) };
            var older = Stores.Subscription(0, DateTime.Today.AddDays(90));
            var live = Stores.Subscription(0, DateTime.Today, 3, DallaNixModules.Receipts);
            var company = Stores.Company(false, older, live, Stores.Subscription(PackageStatus.Expired, DateTime.Today.AddDays(-1)));
            var user = new User { Id = Stores.NewId(), IsActive = 1, UserName = "clerk", SecurityStamp = "" };
            var guid = Guid.NewGuid();
            // The CompanyMigrations row is what GetIsMigration is expected to find; the next test
            // saves none and gets false.
            Stores.Save(new CompanyUser { Id = Stores.NewId(), User = user, Company = company, Role = role, IsActive = true, IsDefault = true, Status = CompanyUserStatus.Active, Guid = guid },
                new CompanyUserPermission { Id = Stores.NewId(), UserId = user.Id, CompanyId = company.Id, ApplicationId = ApplicationId.Advance, Permission = "0" },
                new CompanyMigrations { Id = Stores.NewId(), CompanyId = company.Id, ModifiedOn = DateTime.Today });

            var profile = Request(user.Id.ToString(), company.Id.ToString());

            Assert.Equal("clerk", profile.User.UserName);
            Assert.Equal("Clerk", profile.Role.Name);
            Assert.False(profile.isOwner);
            Assert.Equal(guid, profile.Guid);
            // The company never set these document titles, so defaults are expected to be filled
            // in.
            Assert.Equal("ใบกำกับภาษี", profile.Company.CompanyPreferences.InvoiceTitleTH);
            Assert.Equal("Bill", profile.Company.CompanyPreferences.InvoiceTitleEN);
            Assert.True(profile.GetIsMigration());
            Assert.Equal("https://books.test", profile.AbsoluteHostUrl);
            Assert.Equal(live.Id, profile.GetSubscription(ApplicationId.Advance).Id);
            Assert.Equal(live.PackageList.PackageName, profile.GetSubscription(ApplicationId.Advance).PackageList.PackageName);
            Assert.Equal(2, profile.GetSubscriptions().Count);
            // A plan ending today still counts as live here, while the next test's plan, which
            // ended yesterday, is expired.
            Assert.False(profile.IsExpired(ApplicationId.Advance));
            Assert.Equal(3, profile.GetMaxUser(ApplicationId.Advance));
            Assert.True(profile.HasPermission(ModulePermissionAdvance.receipt_READ));
            Assert.False(profile.HasPermission(ModulePermissionAdvance.expense_READ));
        }

        [Fact]
        public void ClassicRulesUseThePerUserStringAndExpireAfterTheExpiryDay()
        {
            // The role and per-user strings are opposite, "10" against "01", so the two expense
            // assertions show which one the permission check reads.
            var role = new Role { Id = Stores.NewId(), Name = "Clerk", PermissionAdvance = "10" };
            var company = Stores.Company(false, Stores.Subscription(0, DateTime.Today.AddDays(-1)));
            var user = new User { Id = Stores.NewId(), IsActive = 1, UserName = "clerk", SecurityStamp = "" };
            Stores.Save(new CompanyUser { Id = Stores.NewId(), User = user, Company = company, Role = role, IsActive = true, Status = CompanyUserStatus.Active },
                new CompanyUserPermission { Id = Stores.NewId(), UserId = user.Id, CompanyId = company.Id, ApplicationId = ApplicationId.Advance, Permission = "01" });

            var profile = Request(user.Id.ToString(), company.Id.ToString());

            Assert.False(profile.HasPermission(ModulePermissionAdvance.expense_READ));
            Assert.True(profile.HasPermission(ModulePermissionAdvance.expense_CREATE));
            Assert.True(profile.IsExpired(ApplicationId.Advance));
            Assert.False(profile.GetIsMigration());
            Assert.Equal("ใบวางบิล", profile.Company.CompanyPreferences.BillingNoteTitleTH);
        }

        [Fact]
        public void CookieIdentityOnAnAdvanceCompanyUsesTheCachedProfiles()
        {
            var advancePlan = Plan(1, DateTime.Today.AddDays(10), 5, 4, DallaNixModules.Receipts);
            var payrollPlan = Plan(2, DateTime.Today.AddDays(-1), 2, 1);
            // The extension's CompanyId is 0, not this company's id, and the user's expiry passed
            // two days ago.
            var extension = new CompanyExtend { CompanyId = 0, IsActive = true, Modules = new[] { (int)DallaNixModules.Report }, ExpirationDate = DateTime.Today.AddDays(4), CreatedOn = DateTime.Today };
            var advance = Bits(ModulePermissionAdvance.receipt_READ, ModulePermissionAdvance.report_VIEW, ModulePermissionAdvance.expense_READ);

            var profile = Advance(new[] { advancePlan, payrollPlan }, false, advance, payroll: "", extends: new List<CompanyExtend> { extension }, userExpiry: DateTime.Today.AddDays(-2), bearer: false);

            Assert.Equal("Staff", profile.Role.Name);
            Assert.Equal(advance, profile.Role.PermissionAdvance);
            // Neither company's flag is cleared; the current one's stays because the extension's
            // CompanyId does not match, unlike the next test, where it does.
            Assert.Equal(new[] { true, true }, profile.CompanyList.Select(c => c.isExpired));
            // These four pin what each application resolves to when only the two cached plans
            // exist: a payroll plan that ended yesterday with 2 users, and the App1 plan with 5.
            Assert.False(profile.IsExpired(ApplicationId.Payroll));
            Assert.Equal("App1", profile.GetSubscription(ApplicationId.Payroll).PackageList.PackageName);
            Assert.Equal(2, profile.GetMaxUser(ApplicationId.Payroll));
            Assert.Equal(5, profile.GetMaxUser(ApplicationId.Connect));
            // Payroll was given an empty permission string, so no payroll bit is set.
            Assert.False(profile.HasPermission(ModulePermissionPayroll.hrm_READ));
            var permissions = profile.GetPermissions();
            // All three bits are set, but only receipt_READ has a plan module. report_VIEW passes
            // through the extension's Report module, and expense_READ fails for lack of any.
            Assert.True(permissions[ModulePermissionAdvance.receipt_READ]);
            Assert.True(permissions[ModulePermissionAdvance.report_VIEW]);
            Assert.False(permissions[ModulePermissionAdvance.expense_READ]);
            // The extension, created today after the plan, pulls the Advance expiry in from the
            // plan's 10 days to its own 4.
            Assert.Equal(extension.ExpirationDate, profile.GetSubscription(ApplicationId.Advance).ExpirationDate);
        }

        [Fact]
        public void ALiveExtensionClearsTheCurrentCompanysExpiredFlag()
        {
            var company = Stores.Company(true);
            // Here the extension's CompanyId matches, so the current company's flag clears even
            // though the user's expiry passed two days ago.
            var extension = new CompanyExtend { CompanyId = company.Id, IsActive = true, Modules = new int[0], ExpirationDate = DateTime.Today.AddDays(4), CreatedOn = DateTime.Today };
            Stores.Cache("Company:" + company.Id + ":profile", new CompanyProfile { Company = company, ProductSubscription = new List<ProductSubscription> { Plan(1, DateTime.Today.AddDays(9), 5, 1) }, CompanyExtends = new List<CompanyExtend> { extension } });
            var userId = Stores.NewId();
            Stores.Lambda("SetUserProfileFunctionName", userId, new UserProfile { Id = userId, CompanyList = new[] { new CompanyListViewModel { Company_Id = company.Id, ExpirationDate = DateTime.Today.AddDays(-2), ApplicationPermission = new List<ApplicationPermission>() } } });

            var profile = Request(userId.ToString(), company.Id.ToString());

            Assert.False(Assert.Single(profile.CompanyList).isExpired);
        }

        [Fact]
        public void PermissionsNeedBothTheRoleBitAndASubscribedOrFreeModule()
        {
            var bits = Bits(ModulePermissionAdvance.receipt_READ, ModulePermissionAdvance.utilityActs_APPROVE, ModulePermissionAdvance.expense_READ);

            var permissions = Advance(new[] { Plan(1, DateTime.Today.AddDays(9), 5, 1, DallaNixModules.Receipts) }, false, bits).GetPermissions();

            // receipt_READ has both its bit and the subscribed Receipts module.
            // utilityActs_APPROVE comes out true with its bit but no module, and ViewTransfer with
            // neither. expense_READ lacks the module and receipt_CREATE the bit.
            Assert.True(permissions[ModulePermissionAdvance.receipt_READ]);
            Assert.True(permissions[ModulePermissionAdvance.utilityActs_APPROVE]);
            Assert.False(permissions[ModulePermissionAdvance.expense_READ]);
            Assert.False(permissions[ModulePermissionAdvance.receipt_CREATE]);
            Assert.True(permissions[ModulePermissionAdvance.ViewTransfer]);
            // payroll_READ, though a value of the Advance enum, is left out of the map rather than
            // set false.
            Assert.DoesNotContain(ModulePermissionAdvance.payroll_READ, permissions.Keys);
        }

        [Fact]
        public void AnExpiredOrSingleUserPlanLeavesNonOwnersOnlyViewPermissions()
        {
            var bits = Bits(ModulePermissionAdvance.report_VIEW, ModulePermissionAdvance.report_CREATE);
            ProductSubscription Expired() => Plan(1, DateTime.Today.AddDays(-1), 5, 1, DallaNixModules.Report);

            // Non-owners keep only VIEW when the plan ended yesterday or allows a single user,
            // while an owner on the same expired plan keeps CREATE.
            var expired = Advance(new[] { Expired() }, false, bits).GetPermissions();
            var singleUser = Advance(new[] { Plan(1, DateTime.Today.AddDays(9), 1, 1, DallaNixModules.Report) }, false, bits).GetPermissions();
            var owner = Advance(new[] { Expired() }, true, bits).GetPermissions();

            Assert.True(expired[ModulePermissionAdvance.report_VIEW] && singleUser[ModulePermissionAdvance.report_VIEW]);
            Assert.False(expired[ModulePermissionAdvance.report_CREATE] || singleUser[ModulePermissionAdvance.report_CREATE]);
            Assert.True(owner[ModulePermissionAdvance.report_CREATE]);
        }

        [Fact]
        public void POPayFullyPaidLeavesOnlyReadOnlyPermissions()
        {
            var bits = Bits(ModulePermissionAdvance.report_VIEW, ModulePermissionAdvance.report_CREATE, ModulePermissionAdvance.POPayFullyPaid);

            // Even an owner on a live plan loses CREATE once the POPayFullyPaid bit is set, while
            // VIEW stays.
            var permissions = Advance(new[] { Plan(1, DateTime.Today.AddDays(9), 5, 1, DallaNixModules.Report) }, true, bits).GetPermissions();

            Assert.True(permissions[ModulePermissionAdvance.report_VIEW]);
            Assert.False(permissions[ModulePermissionAdvance.report_CREATE]);
        }

        [Fact]
        public void WithoutACompanyClaimOnlyTheUserProfileIsLoaded()
        {
            var userId = Stores.NewId();
            // Only the user profile is cached, under User:{id}:profile, and the company claim is
            // empty.
            Stores.Cache("User:" + userId + ":profile", new UserProfile { Id = userId, UserName = "solo", CompanyList = new[] { new CompanyListViewModel { Company_Id = 3 } } });

            var profile = Request(userId.ToString(), "");

            Assert.Equal("solo", profile.User.UserName);
            Assert.Single(profile.CompanyList);
            Assert.Null(profile.Company);
            Assert.False(profile.HasPermission(ModulePermissionAdvance.receipt_READ));
        }

        [Fact]
        public void ANonNumericUserIdLeavesTheProfileEmpty()
        {
            // A user id that is not a number gives an empty profile rather than an exception, even
            // with a company id present.
            var profile = Request("someone", "5");

            Assert.Null(profile.User);
            Assert.Null(profile.Company);
        }

        [Fact]
        public void ACompanyWithoutAPlanThrows()
        {
            // An empty subscription list on the cached company makes the request itself fail,
            // inside the helper, with this message.
            var error = Assert.Throws<Exception>(() => Advance(new ProductSubscription[0], true, "1"));

            Assert.Equal("CurrentProfile No Subscription", error.Message);
        }

        [Fact]
        public void ACompanyMissingFromTheUsersProfileIsRefetchedOnceThenThrows()
        {
            var company = Stores.Company(true);
            Stores.Cache("Company:" + company.Id + ":profile", new CompanyProfile { Company = company, ProductSubscription = new List<ProductSubscription> { Plan(1, DateTime.Today, 5, 1) } });
            var userId = Stores.NewId();
            // Both the cached user profile and the Lambda's rebuilt one lack the company. After
            // one refetch the request throws, and the stale cache entry is expected to be gone.
            Stores.Cache("User:" + userId + ":profile", new UserProfile { Id = userId, CompanyList = new CompanyListViewModel[0] });
            Stores.Lambda("SetUserProfileFunctionName", userId, new UserProfile { Id = userId, CompanyList = new CompanyListViewModel[0] });

            var error = Assert.Throws<Exception>(() => Request(userId.ToString(), company.Id.ToString()));

            Assert.Equal("CurrentProfile No company", error.Message);
            Assert.False(RedisService.Connect().KeyExists("User:" + userId + ":profile"));
        }

        [Fact]
        public void AUserOutsideAnUncachedCompanyIsRejected()
        {
            var company = Stores.Company(true);
            Stores.Save(company);

            // The company is only saved, not cached, and the new user id has no cached profile, no
            // Lambda answer and no saved CompanyUser, so the request is rejected with the same
            // message.
            var error = Assert.Throws<Exception>(() => Request(Stores.NewId().ToString(), company.Id.ToString()));

            Assert.Equal("CurrentProfile No company", error.Message);
        }
    }
}
