/*
 * Groups the company, its settings, referrer, product subscriptions, extensions and Connect data
 * into one profile object that CompanyService caches in Redis and returns.
 */
using System.Collections.Generic;
using Dallanix.Data;
using Dallanix.Data.MongoDocumentModels;
using Dallanix.Data.Models;
using Dallanix.Subscription;

namespace Dallanix
{
    public class CompanyProfile
    {
        /// <summary>
        /// Company and Connect start as empty objects. The global settings are set to null on
        /// purpose, and the other members stay null until a caller fills them.
        /// </summary>
        public CompanyProfile()
        {
            Company = new Company();
            CompanyGlobalSettings = null;
            Connect = new Connect();
        }
        public virtual Company Company { get; set; }
        public virtual CompanyMigrations CompanyMigrations { get; set; }
        public virtual CompanyGlobalSetting CompanyGlobalSettings { get; set; }
        public virtual ReferrerMapping Referrer { get; set; }
        public virtual List<ProductSubscription> ProductSubscription { get; set; }
        public virtual List<CompanyExtend> CompanyExtends { get; set; }
        public virtual Connect Connect { get; set; }
    }
}
