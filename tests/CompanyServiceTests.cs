/*
 * Runs CompanyService.GetCompanyProfile, ToRedisCompany and DeleteCompany against the stores that
 * the Stores helper fills. Those are a Redis cache keyed Company:{id}:profile, a store written by
 * Save, the settings read through SettingMongoDataHandler, and canned Lambda answers registered
 * per function name and id. Tests that seed the cache expect the profile from there. Tests that
 * only save the company expect it built from its subscriptions or, for Stores.Company(true), from
 * the SetCompanyProfileFunctionName Lambda.
 */
using System;
using System.Collections.Generic;
using Dallanix;
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Data.MongoDocumentModels;
using Dallanix.Subscription;
using Xunit;

namespace Backend.Tests
{
    public class CompanyServiceTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test has its own service from a fresh
        /// RequestStart.
        /// </summary>
        private readonly CompanyService _service = new RequestStart().CompanyService;

        [Fact]
        public void CachedProfileIsReadFromRedisWithoutDeletedExtensions()
        {
            var company = Stores.Company(true);
            // The cached profile holds two extensions, and the one with IsDelete set must be
            // dropped on the way out.
            Stores.Cache("Company:" + company.Id + ":profile", new CompanyProfile
            {
                Company = company,
                ProductSubscription = new List<ProductSubscription> { new ProductSubscription { Id = 3 } },
                CompanyExtends = new List<CompanyExtend> { new CompanyExtend { Id = 1 }, new CompanyExtend { Id = 2, IsDelete = true } }
            });

            var profile = _service.GetCompanyProfile(company.Id);

            Assert.Equal(company.NameLocal, profile.Company.NameLocal);
            Assert.Equal(3, Assert.Single(profile.ProductSubscription).Id);
            Assert.Equal(1, Assert.Single(profile.CompanyExtends).Id);
        }

        [Fact]
        public void CachedClassicProfileWithoutSubscriptionsTakesItsNewestLivePackage()
        {
            // Status 0 with an expiry nine days out is the live package, and the third argument is
            // its MaxUsers, read back as 4 below. The Expired one ended yesterday.
            var live = Stores.Subscription(0, DateTime.Today.AddDays(9), 4);
            var company = Stores.Company(false, live, Stores.Subscription(PackageStatus.Expired, DateTime.Today.AddDays(-1)));
            // The cached profile has no subscription list and no extensions. The service must fill
            // the first and give an empty, not null, second.
            Stores.Cache("Company:" + company.Id + ":profile", new CompanyProfile { Company = company });

            var profile = _service.GetCompanyProfile(company.Id);

            var subscription = Assert.Single(profile.ProductSubscription);
            Assert.Equal(live.ExpirationDate, subscription.ExpirationDate);
            Assert.Equal(4, (int)subscription.Plan.Configuration["MaxUsers"]);
            Assert.Empty(profile.CompanyExtends);
        }

        [Fact]
        public void ClassicCompanyIsBuiltFromItsNewestLivePackageWithDefaultSettings()
        {
            // Both of the first two subscriptions are live, yet the one ending in 20 days is
            // expected over the one ending in 40, so the pick does not go by the later expiry. The
            // two cancelled statuses are passed over despite ending 60 days out, and so is the
            // expired one.
            var olderLive = Stores.Subscription(0, DateTime.Today.AddDays(40));
            var newestLive = Stores.Subscription(0, DateTime.Today.AddDays(20), 7);
            var company = Stores.Company(false, olderLive, newestLive,
                Stores.Subscription(PackageStatus.Canceled, DateTime.Today.AddDays(60)), Stores.Subscription(PackageStatus.SubscriptionCanceled, DateTime.Today.AddDays(60)),
                Stores.Subscription(PackageStatus.Expired, DateTime.Today.AddDays(-3)));
            Stores.Save(company);

            var profile = _service.GetCompanyProfile(company.Id);

            var subscription = Assert.Single(profile.ProductSubscription);
            Assert.Equal(newestLive.ExpirationDate, subscription.ExpirationDate);
            Assert.Equal(7, (int)subscription.Plan.Configuration["MaxUsers"]);
            Assert.Equal(newestLive.Id, Assert.Single(profile.Company.CompanySubscription, s => s.Id == newestLive.Id).Id);
            // No settings were stored for this company, so building the profile is expected to
            // create defaults whose remark names the company id. It is also expected to write
            // them, as the next line reads them back from the settings store.
            Assert.Equal("Remarks of " + company.Id, profile.CompanyGlobalSettings.DocumentsRemark);
            Assert.Equal("Remarks of " + company.Id, new SettingMongoDataHandler(Stores.Mongo()).FindSettings(company.Id).DocumentsRemark);
        }

        [Fact]
        public void AdvanceCompanyIsBuiltByLambda()
        {
            var company = Stores.Company(true);
            Stores.Save(company);
            // The Lambda answer keyed by this company id carries a different name, so the
            // assertions show the profile came from it and not from the saved company.
            Stores.Lambda("SetCompanyProfileFunctionName", company.Id, new { Company = new { Id = company.Id, IsAdvance = true, NameLocal = "From Lambda" }, ProductSubscription = new[] { new { Id = 8 } } });

            var profile = _service.GetCompanyProfile(company.Id);

            Assert.Equal("From Lambda", profile.Company.NameLocal);
            Assert.Equal(8, Assert.Single(profile.ProductSubscription).Id);
            Assert.Empty(profile.CompanyExtends);
        }

        [Fact]
        public void MissingOrInactiveCompanyThrowsAndIdZeroGivesNull()
        {
            var inactive = Stores.Company(false, Stores.Subscription(0, DateTime.Today.AddDays(5)));
            inactive.IsActive = false;
            Stores.Save(inactive);

            // An inactive company and an id never saved both throw a plain Exception, the first
            // with this exact message. Id 0 returns null instead.
            Assert.Equal("Compay does not exist.", Assert.Throws<Exception>(() => _service.GetCompanyProfile(inactive.Id)).Message);
            Assert.Throws<Exception>(() => _service.GetCompanyProfile(Stores.NewId()));
            Assert.Null(_service.GetCompanyProfile(0));
        }

        [Fact]
        public void ToRedisCompanyCompletesSettingsAndAsksLambdaForSubscriptions()
        {
            var company = Stores.Company(true);
            var settings = new SettingMongoDataHandler(Stores.Mongo());
            // Settings exist before the call, made with null arguments, and ToRedisCompany is
            // expected to fill in the remark both in the profile and in the stored settings.
            settings.SetDefaultSettings(company.Id, null, null);
            Stores.Lambda("GetSubscriptionFunctionName", company.Id, new { ProductSubscriptions = new[] { new { Id = 4 } } });

            // The subscriptions are expected from the GetSubscriptionFunctionName answer
            // registered for this company.
            var profile = _service.ToRedisCompany(company);

            Assert.Equal("Remarks of " + company.Id, profile.CompanyGlobalSettings.DocumentsRemark);
            Assert.Equal("Remarks of " + company.Id, settings.FindSettings(company.Id).DocumentsRemark);
            Assert.Equal(4, Assert.Single(profile.ProductSubscription).Id);
        }

        [Fact]
        public void DeleteCompanyRemovesTheCachedProfile()
        {
            var company = Stores.Company(true);
            Stores.Cache("Company:" + company.Id + ":profile", new CompanyProfile { Company = company });

            // The first delete finds the cached key and returns true. The second finds nothing and
            // returns false.
            Assert.True(_service.DeleteCompany(company.Id));
            Assert.False(RedisService.Connect().KeyExists("Company:" + company.Id + ":profile"));
            Assert.False(_service.DeleteCompany(company.Id));
        }
    }
}
