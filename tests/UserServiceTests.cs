/*
 * These tests run UserService against live stores seeded through Stores: PostgreSQL rows, Lambda
 * documents, Mongo documents and Redis entries. The main test builds a profile from several
 * memberships and checks the current company, merged permissions and expiry flags. The others
 * cover reading a profile from Redis with a Lambda fallback, creating user settings once, finding
 * only active users, and deleting cached profiles.
 */
using System;
using System.Linq;
using Dallanix;
using Dallanix.Data;
using Dallanix.Data.Handlers;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Backend.Tests
{
    public class UserServiceTests
    {
        /// <summary>
        /// Each test gets a new class instance, and with it a new RequestStart and UserService.
        /// </summary>
        private readonly UserService _service = new RequestStart().UserService;

        private static User NewUser(int isActive = 1)
        {
            var id = Stores.NewId();
            // The profile test expects IsNewly to be true for a user built this way, with a
            // "newly-" security stamp and today's creation date.
            return new User { Id = id, IsActive = isActive, UserName = "user" + id, SecurityStamp = "newly-" + id, Createdon = DateTime.Today };
        }

        private static CompanyUser Member(User user, Company company, Role role, bool isDefault = false, bool isActive = true, bool lockedOut = false)
        {
            // The role may be null; the lookup and deletion tests pass null.
            return new CompanyUser { Id = Stores.NewId(), User = user, Company = company, Role = role, IsDefault = isDefault, IsActive = isActive, LockoutEnabled = lockedOut, Status = CompanyUserStatus.Active, Guid = Guid.NewGuid(), SignupDate = DateTime.Today };
        }

        [Fact]
        public void ToRedisProfileBuildsTheUsersActiveCompanies()
        {
            var user = NewUser();
            var role = new Role { Id = Stores.NewId(), Name = "Accountant", PermissionAdvance = "10011" };
            var settled = Stores.Subscription(0, DateTime.Today.AddDays(3));
            var classic = Stores.Company(false, settled, Stores.Subscription(PackageStatus.PaymentSendEmail, DateTime.Today.AddDays(-9)));
            var advance = Stores.Company(true);
            var left = Stores.Company(false);
            // The user is a default member of both the advance and classic companies, yet the test
            // expects classic as the current company. The inactive membership in left keeps that
            // company out of CompanyIds.
            Stores.Save(Member(user, advance, role, isDefault: true), Member(user, classic, role, isDefault: true), Member(user, left, role, isActive: false),
                new CompanyUserPermission { Id = Stores.NewId(), UserId = user.Id, CompanyId = classic.Id, ApplicationId = Dallanix.ApplicationId.Account, Permission = "01" });
            // The advance company's subscriptions come from this Lambda document: one expired
            // yesterday, one ends in nine days. The test still expects the advance entry marked
            // expired and not in use.
            Stores.Lambda("GetSubscriptionFunctionName", advance.Id, new { ProductSubscriptions = new[] { new { Id = 2, ExpirationDate = DateTime.Today.AddDays(-1) }, new { Id = 1, ExpirationDate = DateTime.Today.AddDays(9) } } });
            // The UserLog document is where the profile gets FreshChatRestoreId.
            Stores.Mongo().GetCollection<BsonDocument>("UserLog").InsertOne(new BsonDocument { { "UserId", user.Id }, { "FreshChatRestoreId", "chat-1" } });

            var profile = _service.ToRedisProfile(_service.FidUserById(user.Id));

            Assert.Equal(classic.Id, profile.CurrentCompanyId);
            Assert.Equal("Accountant", profile.Role);
            // The user has no preferences, and the profile falls back to "th".
            Assert.Equal("th", profile.Language);
            Assert.True(profile.IsNewly);
            Assert.Equal("chat-1", profile.FreshChatRestoreId);
            Assert.Equal(new[] { advance.Id, classic.Id }.OrderBy(i => i), profile.CompanyIds.OrderBy(i => i));
            var classicEntry = profile.CompanyList.Single(c => c.Company_Id == classic.Id);
            Assert.True(classicEntry.isUse);
            // The classic entry takes its expiry from the subscription that ends in three days,
            // not the one that expired nine days ago.
            Assert.Equal(settled.ExpirationDate, classicEntry.ExpirationDate);
            Assert.False(classicEntry.isExpired);
            Assert.Equal("01011", classicEntry.Company_RolePermissionAdvance);
            Assert.NotNull(classicEntry.UserSetting);
            var advanceEntry = profile.CompanyList.Single(c => c.Company_Id == advance.Id);
            Assert.False(advanceEntry.isUse);
            Assert.True(advanceEntry.isExpired);
            // No permission row exists for the advance company, so its entry keeps the role string
            // unmerged.
            Assert.Equal("10011", advanceEntry.Company_RolePermissionAdvance);
        }

        [Fact]
        public void GetProfileReadsRedisAndBuildsByLambdaOnAMiss()
        {
            var cached = Stores.NewId();
            // The first id is served from Redis; the second has only a Lambda document, so it is
            // built on the miss.
            Stores.Cache("User:" + cached + ":profile", new UserProfile { Id = cached, UserName = "cached" });
            var missing = Stores.NewId();
            Stores.Lambda("SetUserProfileFunctionName", missing, new { Id = missing, UserName = "built" });

            Assert.Equal("cached", _service.GetProfile(cached).UserName);
            Assert.Equal("built", _service.GetProfile(missing).UserName);
        }

        [Fact]
        public void GetUserSettingCreatesTheDefaultsOnce()
        {
            long companyId = Stores.NewId(), userId = Stores.NewId();
            var handler = new UserSettingMongoDataHandler(Stores.Mongo());
            Assert.Null(handler.FindSettings(companyId, userId));

            var created = _service.GetUserSetting(companyId, userId);
            // The second call must find the saved settings; the count below fails if it inserts
            // another document.
            _service.GetUserSetting(companyId, userId);

            Assert.Equal(userId, created.UserId);
            Assert.Equal(companyId, handler.FindSettings(companyId, userId).CompanyId);
            Assert.Single(Stores.Mongo().GetCollection<BsonDocument>("UserSetting").Find(new BsonDocument { { "CompanyId", companyId }, { "UserId", userId } }).ToList());
        }

        [Fact]
        public void FidUserByIdFindsOnlyActiveUsers()
        {
            var active = NewUser();
            active.UserPreferences = new UserPreferences { Language = "en" };
            var inactive = NewUser(0);
            // FidUserById returns the active user with its one membership and preferences, and
            // returns null for a user with IsActive 0.
            Stores.Save(active, inactive, Member(active, Stores.Company(false), null));

            var found = _service.FidUserById(active.Id);

            Assert.Equal("en", found.UserPreferences.Language);
            Assert.Single(found.CompanyUser);
            Assert.Null(_service.FidUserById(inactive.Id));
        }

        [Fact]
        public void DeleteProfilesRemoveTheCachedProfiles()
        {
            var company = Stores.Company(false);
            User first = NewUser(), second = NewUser(), lockedOut = NewUser();
            // Only the third membership is locked out.
            Stores.Save(Member(first, company, null), Member(second, company, null), Member(lockedOut, company, null, lockedOut: true));
            foreach (var user in new[] { first, second, lockedOut })
            {
                Stores.Cache("User:" + user.Id + ":profile", new UserProfile { Id = user.Id });
            }

            // Deleting by company removes the profiles of the two members that are not locked out;
            // the locked-out member's key is still there afterwards.
            Assert.True(_service.DeleteAllUserProfileInCompany(company.Id));
            Assert.False(RedisService.Connect().KeyExists("User:" + first.Id + ":profile"));
            Assert.False(RedisService.Connect().KeyExists("User:" + second.Id + ":profile"));
            // DeleteProfile returns true while the key exists and false once it is gone.
            Assert.True(_service.DeleteProfile(lockedOut.Id));
            Assert.False(_service.DeleteProfile(lockedOut.Id));
        }
    }
}
