/*
 * Pins down how company extensions feed into module permissions, into a subscription's plan and
 * into a user profile's expired flags. It calls CompanyExtendLogic directly on objects built in
 * memory. Each test builds its extensions through the Extend helper and then checks what the logic
 * returns or changes in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dallanix;
using Dallanix.Data;
using Dallanix.Subscription;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    public class CompanyExtendLogicTests
    {
        /// <summary>
        /// xUnit builds the class anew for each Fact, so every test gets its own logic instance.
        /// </summary>
        private readonly CompanyExtendLogic _logic = new CompanyExtendLogic();

        /// <summary>
        /// By default an extension is active, unpurchased, undeleted, belongs to company 1 and is
        /// created at the moment of the call. That creation time is what makes it newer than a
        /// subscription bought days earlier in the plan test; pass created to put it before
        /// instead.
        /// </summary>
        private static CompanyExtend Extend(int[] modules, DateTime expiration, bool purchase = false, bool deleted = false, long companyId = 1, DateTime? created = null)
        {
            return new CompanyExtend { CompanyId = companyId, Modules = modules, IsActive = true, IsPurchase = purchase, IsDelete = deleted, ExpirationDate = expiration, CreatedOn = created ?? DateTime.Now };
        }

        [Fact]
        public void ModulesComeOnlyFromLiveUnpurchasedExtensionsAndKnownNumbers()
        {
            // The third extension expires at DateTime.Now taken while the list is built, so it is
            // already past when the logic runs. The fourth is purchased and the fifth deleted,
            // which leaves only the first two to supply modules.
            var extends = new List<CompanyExtend>
            {
                Extend(new[] { 1, 999, 2 }, DateTime.Now.AddDays(1)),
                Extend(new[] { 2, 3 }, DateTime.Now.AddDays(3)),
                Extend(new[] { 4 }, DateTime.Now),
                Extend(new[] { 5 }, DateTime.Now.AddDays(5), purchase: true),
                Extend(new[] { 6 }, DateTime.Now.AddDays(5), deleted: true),
            };

            var modules = _logic.GetModulePermissionFromCompanyExtends(extends);

            // The two live extensions carry five numbers, 2 among them twice, yet exactly three
            // modules are expected, in this order. A null list gives an empty result rather than
            // an exception.
            Assert.Equal(new[] { DallaNixModules.ExpensesMonitoring, DallaNixModules.Receipts, DallaNixModules.AccountList }, modules);
            Assert.Empty(_logic.GetModulePermissionFromCompanyExtends(null));
        }

        [Fact]
        public void PlanIsOverriddenOnlyByExtensionsCreatedAfterTheSubscription()
        {
            var bought = DateTime.Now.AddDays(-10);
            ProductSubscription Subscription() => new ProductSubscription
            {
                CreatedOn = bought,
                ExpirationDate = bought.AddDays(30),
                Plan = new Plan { Configuration = JObject.FromObject(new { Modules = new[] { DallaNixModules.Receipts }, IsPremiumPackage = true }) }
            };

            var older = Subscription();
            // This extension is created a day before the subscription, so it must change nothing,
            // even though it runs well past the plan's 30 days.
            _logic.OveridePackageConfigModuleFromCompanyExtendToProductSubscription(older, new List<CompanyExtend> { Extend(new[] { 9 }, DateTime.Now.AddDays(60), created: bought.AddDays(-1)) });
            Assert.Equal(bought.AddDays(30), older.ExpirationDate);
            Assert.Equal(new[] { DallaNixModules.Receipts }, older.Plan.Configuration.ToObject<PackageConfiguration>().Modules);

            var newer = Subscription();
            var firstEnd = DateTime.Now.AddDays(5);
            // Both extensions are created now, ten days after the subscription, so both apply. The
            // expiration becomes firstEnd, the earlier of their two ends (5 against 60 days out),
            // and their modules are expected after Receipts.
            _logic.OveridePackageConfigModuleFromCompanyExtendToProductSubscription(newer, new List<CompanyExtend>
            {
                Extend(new[] { 9 }, DateTime.Now.AddDays(60)),
                Extend(new[] { 11 }, firstEnd),
            });
            var configuration = newer.Plan.Configuration.ToObject<PackageConfiguration>();
            Assert.Equal(firstEnd, newer.ExpirationDate);
            Assert.Equal(new[] { DallaNixModules.Receipts, DallaNixModules.Report, DallaNixModules.Member }, configuration.Modules);
            // Applying extensions is also expected to set both allow-premium flags, clear the
            // IsPremiumPackage the plan had set, and leave IsFreeTrialExpired false.
            Assert.True(configuration.IsAllowAdvancePremiumFeature && configuration.IsAllowPremiumFeature);
            Assert.False(configuration.IsPremiumPackage || configuration.IsFreeTrialExpired);
        }

        [Fact]
        public void OnlyTheCurrentCompanysExpiredFlagIsClearedByItsOwnExtension()
        {
            UserProfile Profile() => new UserProfile
            {
                CompanyList = new[]
                {
                    new CompanyListViewModel { Company_Id = 1, isExpired = true },
                    new CompanyListViewModel { Company_Id = 2, isExpired = true },
                }
            };

            // Current company 1 has its own live extension here, so only its flag clears and
            // company 2 stays expired.
            var cleared = _logic.OverideExpirationDetailFromCompanyExtendToUserProfile(1, Profile(), new List<CompanyExtend> { Extend(new[] { 1 }, DateTime.Now.AddDays(2)) });
            Assert.Equal(new[] { false, true }, cleared.CompanyList.Select(c => c.isExpired));

            // The current company is still 1, but the extension belongs to company 2, so neither
            // flag clears, not even company 2's.
            var otherCompanys = _logic.OverideExpirationDetailFromCompanyExtendToUserProfile(1, Profile(), new List<CompanyExtend> { Extend(new[] { 1 }, DateTime.Now.AddDays(2), companyId: 2) });
            Assert.All(otherCompanys.CompanyList, c => Assert.True(c.isExpired));
        }
    }
}
