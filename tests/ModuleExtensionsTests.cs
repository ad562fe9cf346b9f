/*
 * These tests pin the plain rules of the module extensions: merging a user permission string with
 * a role string, suffix checks on permission names, the permission lists per module, expiry
 * marking on a user profile, and which properties CompanyContractResolver drops in JSON. None of
 * them touch a store, so they run without setup.
 */
using System;
using Dallanix;
using Dallanix.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    public class ModuleExtensionsTests
    {
        [Fact]
        public void MergePermissionTakesTheMissingTailOfTheRoleString()
        {
            // The user string keeps its own characters and takes the role's characters past its
            // length: "110" plus the tail "11" of "10011" gives "11011". An empty role string adds
            // nothing, and a role string shorter than the user string adds nothing.
            Assert.Equal("11011", "110".MergePermission("10011"));
            Assert.Equal("110", "110".MergePermission(""));
            Assert.Equal("110011", "110011".MergePermission("10"));
        }

        [Fact]
        public void ViewAndReadOnlyFollowThePermissionName()
        {
            Assert.True("report_VIEW".isView());
            Assert.False("report_CREATE".isView());
            // Only EXPORT counts as read-only among these names; Update and Upload do not.
            Assert.True("expense_EXPORT".isReadOnly());
            Assert.False("fixedAsset_Update".isReadOnly());
            Assert.False("purchaseBilling_Upload".isReadOnly());
        }

        [Fact]
        public void ModulesMapToTheirPermissionsAndOthersToNone()
        {
            Assert.Equal(new[] { "receipt_READ", "receipt_CREATE" }, DallaNixModules.Receipts.GetModulePermission());
            Assert.Equal(new[] { "hrm_READ", "hrm_EDIT" }, DallaNixModules.Techancial.GetModulePermissionPayroll());
            // A module with no payroll mapping yields an empty sequence, not null.
            Assert.Empty(DallaNixModules.Receipts.GetModulePermissionPayroll());
            Assert.Equal(new[] { "document_UPLOAD", "stamp" }, DallaNixModules.AutoKey.GetModulePermissionAutoKey());
            Assert.Equal(new[] { "contact_CREATE" }, DallaNixModules.ConnectContact.GetModulePermissionConnect());
            Assert.Contains("utilityActs_APPROVE", ModuleExtensions.GetFreePermissions());
            Assert.DoesNotContain("hrm_READ", ModuleExtensions.GetFreePermissionsPayroll());
        }

        [Fact]
        public void SetIsExpiredKeepsTheExpiryDayValid()
        {
            // The first entry expires today but is flagged expired; the second expired yesterday
            // with the flag left false.
            var profile = new UserProfile
            {
                CompanyList = new[]
                {
                    new CompanyListViewModel { ExpirationDate = DateTime.Now.Date, isExpired = true },
                    new CompanyListViewModel { ExpirationDate = DateTime.Now.Date.AddDays(-1) },
                }
            };

            profile.SetIsExpired();

            // SetIsExpired overwrites the flag both ways: the expiry day still counts as valid,
            // and a past day marks the entry expired.
            Assert.False(profile.CompanyList[0].isExpired);
            Assert.True(profile.CompanyList[1].isExpired);
        }

        [Fact]
        public void CompanyContractResolverLeavesListedNavigationsOut()
        {
            var user = new User { Id = 1, UserPreferences = new UserPreferences { Language = "en" }, CompanyUser = new[] { new CompanyUser { Role = new Role() } } };

            // Serializing through CompanyContractResolver must drop the CompanyUser collection
            // while keeping UserPreferences with its values.
            var json = JObject.Parse(JsonConvert.SerializeObject(user, new JsonSerializerSettings { ContractResolver = new CompanyContractResolver() }));

            Assert.Null(json.Property("CompanyUser"));
            Assert.Equal("en", (string)json["UserPreferences"]["Language"]);
        }
    }
}
