/*
 * Declares plain data shapes for subscription records: applications, bundles, plans, package
 * configurations, per-company extensions and a company's list of product subscriptions. The types
 * hold properties only, with no behavior, so any rule about their values lives in the code that
 * fills or reads them. Plan links to one Application and keeps free-form settings in a JSON
 * object, while PackageConfiguration lists its modules as DallaNixModules values.
 */
using System;
using System.Collections.Generic;
using Dallanix.Data;
using Newtonsoft.Json.Linq;

namespace Dallanix.Subscription
{
    /// <summary>
    /// Plan.Application points to this type, tying each plan to one application.
    /// </summary>
    public class Application
    {
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual string Icon { get; set; }
    }

    public class Bundle
    {
        public virtual int Id { get; set; }
        public virtual string NameEN { get; set; }
        public virtual string NameTH { get; set; }
    }


    public class CompanyExtend
    {

        public long Id { get; set; }
        public long CampaignId { get; set; }
        public string CampaignName { get; set; }
        public long CompanyId { get; set; }
        public long PlanId { get; set; }
        /// <summary>
        /// Module ids as plain integers, unlike PackageConfiguration.Modules, which uses
        /// DallaNixModules values.
        /// </summary>
        public int[] Modules { get; set; }
        public int Type { get; set; }
        public string Remark { get; set; }

        public bool IsDelete { get; set; }
        public bool IsActive { get; set; }
        public bool IsPurchase { get; set; }
        /// <summary>
        /// Nullable, unlike ExpirationDate, so a record can carry an expiration without any
        /// purchase date.
        /// </summary>
        public DateTime? PurchasedDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }

    }
    public class CompanySubscription
    {
        /// <summary>
        /// Left null until assigned, since nothing here creates the list.
        /// </summary>
        public List<ProductSubscription> ProductSubscriptions { get; set; }
    }

    public class Plan
    {
        public virtual int Id { get; set; }
        public virtual int PackageId { get; set; }
        public virtual string ModulePermission { get; set; }
        public virtual decimal Price { get; set; }
        public virtual string InternalName { get; set; }
        public virtual string NameTH { get; set; }
        public virtual string NameEN { get; set; }
        public virtual int? Version { get; set; }
        public virtual DateTime CreatedOn { get; set; }
        public virtual DateTime ModifiedOn { get; set; }
        public virtual int Status { get; set; }
        public virtual int Level { get; set; }
        /// <summary>
        /// JObject accepts any JSON shape, so no schema is enforced on these settings here.
        /// </summary>
        public virtual JObject Configuration { get; set; }
        public virtual Application Application { get; set; }
    }

    public class PackageConfiguration
    {
        public virtual string Name { get; set; }
        public virtual decimal Price { get; set; }
        public virtual int Days { get; set; }
        public virtual bool IsPremiumPackage { get; set; }
        public virtual int MaxUsers { get; set; }
        public virtual List<DallaNixModules> Modules { get; set; }
        public virtual bool IsPackagePromotion { get; set; }
        public virtual int Storage { get; set; }
        public virtual bool IsAllowAdvancePremiumFeature { get; set; }
        public virtual bool IsAllowPremiumFeature { get; set; }
        public virtual bool IsFreeTrialExpired { get; set; }
    }
}
