/*
 * Builds, for each request, the services and the profile that read the stores named in the
 * settings. Static fields read the PostgreSQL connection string once per process, open the Mongo
 * database lazily, and create the relational schema once. Each instance makes one DallanixContext
 * that every data handler it creates shares, so the services and the profile built by
 * CurrentProfile all read through the same context.
 */
using System;
using Core.Util;
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Data.Models;
using MongoDB.Driver;
using Nancy;

namespace Dallanix
{
    /// <summary>
    /// The start a Nancy host calls for each request: it creates the services on the stores that the
    /// settings name and builds the request's CurrentProfile. The host's modules are given its
    /// UserService and CompanyService.
    /// </summary>
    public class RequestStart
    {
        /// <summary>
        /// A missing "PostgreSQL" entry makes GetConnectionString throw inside the static
        /// initializer, so the first use of this type fails with a TypeInitializationException.
        /// </summary>
        private static readonly string PostgreSql = ConfigurationManager.GetConnectionString("PostgreSQL");
        private static readonly Lazy<IMongoDatabase> Mongo = new Lazy<IMongoDatabase>(() =>
        {
            // The database name is taken from the connection URL.
            var url = new MongoUrl(ConfigurationManager.GetConnectionString("Mongo"));
            return new MongoClient(url).GetDatabase(url.DatabaseName);
        });
        private static readonly Lazy<bool> Schema = new Lazy<bool>(() =>
        {
            using (var context = new DallanixContext(PostgreSql))
            {
                // EnsureCreated returns true only when it created the database, and Lazy runs it
                // at most once per process.
                return context.Database.EnsureCreated();
            }
        });

        private readonly DallanixContext _context;

        public RequestStart()
        {
            // Reading the value makes sure the schema exists before the first context is used.
            _ = Schema.Value;
            _context = new DallanixContext(PostgreSql);
            // A single subscription service is shared by the user and company services.
            var subscriptionService = new LambdaSubscriptionService();
            UserService = new UserService(Handler<PackageList>(), Handler<User>(), Handler<CompanyUser>(), Handler<CompanyUserPermission>(),
                new UserSettingMongoDataHandler(Mongo.Value), new UserLogMongoHandler(Mongo.Value), subscriptionService);
            CompanyService = new CompanyService(new SettingMongoDataHandler(Mongo.Value), Handler<Company>(), subscriptionService);
        }

        public UserService UserService { get; private set; }

        public CompanyService CompanyService { get; private set; }

        public CurrentProfile CurrentProfile(NancyContext context, IRootPathProvider rootPathProvider)
        {
            // Each handler is a new object, but all of them share this instance's context.
            return new CurrentProfile(new CurrentContext(context, rootPathProvider), Handler<CompanySubscription>(),
                Handler<CompanyUser>(), Handler<CompanyPreferences>(), Handler<Company>(), Handler<CompanyMigrations>(),
                Handler<PackageList>(), Handler<CompanyUserPermission>(), CompanyService, UserService);
        }

        private IDataHandler<T> Handler<T>() where T : class
        {
            return new DataHandler<T>(_context);
        }
    }
}
