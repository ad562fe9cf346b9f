/*
 * Declares what a profile implementation must expose: a user together with its company, role,
 * settings, subscriptions and connection data, plus queries for expiry, migration and permissions.
 * Some members are read-only and the rest can be set.
 */
using Dallanix.Data;
using System;
using System.Collections.Generic;
using Dallanix.Data.MongoDocumentModels;
using Dallanix.Data.Models;
using Dallanix.Subscription;
using CompanySubscription = Dallanix.Data.CompanySubscription;

namespace Dallanix
{
    public interface ICurrentProfile
    {
        UserProfile User { get; set; }
        Company Company { get; set; }
        CompanySubscription Subscription { get; set; }
        PackageConfiguration PackageConfiguration { get; }
        Role Role { get; set; }
        CompanyMigrations CompanyMigrations { get; }
        UserSetting UserSetting { get; set; }
        CompanyGlobalSetting CompanyGlobalSetting { get; set; }
        List<ProductSubscription> ProductSubscription { get; set; }
        List<CompanyExtend> CompanyExtends { get; set; }
        Connect CompanyConnect { get; set; }
        PayrollPreferences PayrollPreferences { get; set; }
        string MediaFolder { get; }
        string MediaFolderInternal { get; }
        string AbsoluteHostUrl { get; }
        bool IsDebug { get; }
        bool isOwner { get; set; }
        /// <summary>
        /// Expiry is asked per application id, not for the company as a whole.
        /// </summary>
        bool IsExpired(ApplicationId appID);
        bool GetIsMigration();
        /// <summary>
        /// The keys are dynamic, so permission values of different types can share one dictionary.
        /// </summary>
        Dictionary<dynamic, bool> GetPermissions();
        bool HasPermission(ModulePermissionAdvance modulePermission);
        bool HasPermission(ModulePermissionPayroll modulePermission);
        bool HasPermission(ModulePermissionConnect modulePermission);
        Guid Guid { get; set; }
        /// <summary>
        /// Returns one package for a single application, while GetSubscriptions returns the whole
        /// list.
        /// </summary>
        CompanySubscriptionPackage GetSubscription(ApplicationId appID);
        List<CompanySubscription> GetSubscriptions();
    }
}
