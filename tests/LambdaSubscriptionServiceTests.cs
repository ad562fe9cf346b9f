/*
 * These tests check that LambdaSubscriptionService answers from JSON documents that Stores.Lambda
 * writes, one file per id, in a folder named by the function that a setting names. Each test
 * writes a document for a fresh id, calls the service with that id and checks the parsed fields.
 * The user-profile test also covers an id with no document.
 */
using Dallanix;
using Xunit;

namespace Backend.Tests
{
    public class LambdaSubscriptionServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance of the test class for each test, so each test gets its own
        /// service.
        /// </summary>
        private readonly LambdaSubscriptionService _service = new LambdaSubscriptionService();

        [Fact]
        public void GetSubscriptionReadsTheCompanysProductSubscriptions()
        {
            var companyId = Stores.NewId();
            // The anonymous object goes to JSON unchanged, so the service must read the nested
            // ProductSubscriptions, Plan, Application and Configuration shape as written here.
            Stores.Lambda("GetSubscriptionFunctionName", companyId, new { ProductSubscriptions = new[] { new { Id = 7, Plan = new { Application = new { Id = 2 }, Configuration = new { MaxUsers = 3 } } } } });

            var subscription = Assert.Single(_service.GetSubscription(companyId));

            Assert.Equal(7, subscription.Id);
            Assert.Equal(2, subscription.Plan.Application.Id);
            // Configuration is indexed by key and cast, so the service keeps it as a keyed JSON
            // value rather than a typed object.
            Assert.Equal(3, (int)subscription.Plan.Configuration["MaxUsers"]);
        }

        [Fact]
        public void GenerateCompanyProfileBuildsTheCompanysProfile()
        {
            var companyId = Stores.NewId();
            Stores.Lambda("SetCompanyProfileFunctionName", companyId, new { Company = new { Id = companyId, IsAdvance = true }, ProductSubscription = new[] { new { Id = 1 } } });

            var profile = _service.GenerateCompanyProfile(companyId);

            Assert.Equal(companyId, profile.Company.Id);
            Assert.True(profile.Company.IsAdvance);
            Assert.Single(profile.ProductSubscription);
        }

        [Fact]
        public void GenerateUserProfileBuildsTheUsersProfileOrNothing()
        {
            var userId = Stores.NewId();
            Stores.Lambda("SetUserProfileFunctionName", userId, new { Id = userId, UserName = "somchai", CompanyList = new[] { new { Company_Id = 5 } } });

            var profile = _service.GenerateUserProfile(userId);

            Assert.Equal("somchai", profile.UserName);
            Assert.Equal(5, Assert.Single(profile.CompanyList).Company_Id);
            // No document was written for this fresh id, and the service returns null instead of
            // throwing.
            Assert.Null(_service.GenerateUserProfile(Stores.NewId()));
        }
    }
}
