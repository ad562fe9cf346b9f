using System;
using System.IO;
using System.Linq;
using Dallanix.Data;
using System.Threading;
using Core.Util;
using Dallanix;
using Dallanix.Data.Handlers;
using MongoDB.Driver;
using Newtonsoft.Json;

namespace Backend.Tests
{
    /// <summary>
    /// Test data in the stores the settings name: fresh ids for each run, rows saved through the
    /// program's own context, documents for the Lambda stand-in, Redis entries.
    /// </summary>
    static class Stores
    {
        private static long _id = DateTimeOffset.UtcNow.ToUnixTimeSeconds() % 20000000 * 100;
        public static readonly string LambdaDirectory = Path.Combine(Path.GetTempPath(), "lambda-standin-" + _id);

        static Stores()
        {
            Environment.SetEnvironmentVariable("LAMBDA_STANDIN_DIR", LambdaDirectory);
            // The start creates the schema, once.
            new RequestStart();
        }

        public static long NewId()
        {
            return Interlocked.Increment(ref _id);
        }

        public static DallanixContext Db()
        {
            return new DallanixContext(ConfigurationManager.GetConnectionString("PostgreSQL"));
        }

        public static void Save(params object[] entities)
        {
            using (var db = Db())
            {
                db.AddRange(entities);
                db.SaveChanges();
            }
        }

        public static IMongoDatabase Mongo()
        {
            var url = new MongoUrl(ConfigurationManager.GetConnectionString("Mongo"));
            return new MongoClient(url).GetDatabase(url.DatabaseName);
        }

        /// <summary>
        /// Stores what the Lambda function that the setting names answers for this id.
        /// </summary>
        public static void Lambda(string functionSetting, long id, object document)
        {
            var folder = Path.Combine(LambdaDirectory, ConfigurationManager.GetAppSetting(functionSetting));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, id + ".json"), JsonConvert.SerializeObject(document));
        }

        /// <summary>
        /// An active company with its preferences and the given subscription rows.
        /// </summary>
        public static Company Company(bool advance, params CompanySubscription[] subscriptions)
        {
            var id = NewId();
            return new Company
            {
                Id = id, IsActive = true, IsAdvance = advance, IsRegistered = true, NameLocal = "Company " + id,
                CompanyPreferences = new CompanyPreferences { Remarks = "Remarks of " + id, InvoiceTitleEN = "Bill" },
                PayrollPreferences = new PayrollPreferences(),
                CompanySubscription = subscriptions.ToList()
            };
        }

        /// <summary>
        /// A subscription row on a package allowing maxUsers users with the given modules.
        /// </summary>
        public static CompanySubscription Subscription(PackageStatus status, DateTime expiration, int maxUsers = 5, params DallaNixModules[] modules)
        {
            var packageId = (int)NewId();
            return new CompanySubscription
            {
                Id = NewId(), PackageStatus = status, ExpirationDate = expiration, TransactionDate = expiration.AddDays(-30), PackageId = packageId,
                PackageList = new PackageList { Id = packageId, PackageName = "Package " + packageId, Configuration = JsonConvert.SerializeObject(new { MaxUsers = maxUsers, Modules = modules }) }
            };
        }

        public static void Cache(string key, object value)
        {
            RedisService.Connect().StringSet(key, JsonConvert.SerializeObject(value, new JsonSerializerSettings
            {
                ContractResolver = new CompanyContractResolver(),
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            }));
        }
    }
}
