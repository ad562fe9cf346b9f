/*
 * Turns a company's extension records into extra module permissions and applies them to
 * subscription and user-profile data. GetModulePermissionFromCompanyExtends filters the extensions
 * and collects the module numbers that match DallaNixModules members.
 * OveridePackageConfigModuleFromCompanyExtendToProductSubscription runs its own filter, then calls
 * that method and rewrites the plan's JSON configuration and the subscription's expiration date.
 * OverideExpirationDetailFromCompanyExtendToUserProfile clears the expired flag on the current
 * company's entries. The two Overide methods change the objects passed in and return the same
 * instances. Every filter compares against today's local date, so results can change from one day
 * to the next.
 */
using Dallanix.Data;
using Dallanix.Subscription;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallanix
{
    public class CompanyExtendLogic
    {
        public CompanyExtendLogic()
        {

        }

        /// <summary>
        /// An extension counts only if it is not deleted, is active, has IsPurchase false and
        /// expires on a later calendar day than today. A null list gives an empty result. Module
        /// numbers with no DallaNixModules member are skipped, and repeats are skipped by the
        /// Contains check, so modules keep the order they first appear in. For example, modules [3,
        /// 3, x], where x is not a DallaNixModules member, give [3].
        /// </summary>
        public List<DallaNixModules> GetModulePermissionFromCompanyExtends(List<CompanyExtend> CompanyExtends)
        {
            List<DallaNixModules> companyExtendModules = new List<DallaNixModules>();

            if (CompanyExtends != null)
            {
                foreach (CompanyExtend companyExtend in CompanyExtends)
                {
                    if (companyExtend.IsDelete == false && companyExtend.IsActive)
                    {
                        // Both sides are cut to the date, so the time of day is ignored and an
                        // extension that expires today is already excluded.
                        if ((companyExtend).ExpirationDate.Date > DateTime.Now.Date && companyExtend.IsPurchase == false)
                        {
                            if ((companyExtend).Modules != null)
                            {
                                foreach (int module in companyExtend.Modules)
                                {
                                    if (Enum.IsDefined(typeof(DallaNixModules), module))
                                    {
                                        if (companyExtendModules.Contains((DallaNixModules)module) == false)
                                        {
                                            companyExtendModules.Add((DallaNixModules)module);
                                        }
                                    }

                                }
                            }

                        }
                    }
                }
            }

            return companyExtendModules.Distinct().ToList();
        }

        /// <summary>
        /// This filter does not check IsPurchase and needs the extension to be created after the
        /// subscription. The module list is not taken from this filtered set. It comes from the
        /// full CompanyExtends through GetModulePermissionFromCompanyExtends and its own rules. So
        /// once any later extension qualifies, modules from earlier extensions can still be added.
        /// A null CompanyExtends throws a NullReferenceException at FindAll.
        /// </summary>
        public ProductSubscription OveridePackageConfigModuleFromCompanyExtendToProductSubscription(ProductSubscription productSubscription, List<CompanyExtend> CompanyExtends)
        {
            List<CompanyExtend> activeCompanyExtends = CompanyExtends.FindAll(delegate (CompanyExtend c)
            {
                if (c.IsActive && c.IsDelete == false)
                {
                    if (c.ExpirationDate.Date > DateTime.Now.Date)
                    {
                        if (c.CreatedOn > productSubscription.CreatedOn)
                        {
                            return true;
                        }
                    }
                }
                return false;
            });


            if (activeCompanyExtends != null)
            {
                // The override runs only when at least one extension passes the filter.
                // Plan.Configuration must hold a JToken, because it is cast directly and turned
                // into a PackageConfiguration.
                if (activeCompanyExtends.Count > 0)
                {
                    //override module
                    Plan plan = productSubscription.Plan;
                    /// deserialize
                    PackageConfiguration packageConfiguration = ((Newtonsoft.Json.Linq.JToken)plan.Configuration).ToObject<PackageConfiguration>();

                    /// get module permission
                    List<DallaNixModules> companyExtendModules = GetModulePermissionFromCompanyExtends(CompanyExtends);
                    // Union keeps the plan's own modules first and appends new ones without
                    // repeats; for example [1, 2] with extension modules [2, 5] gives [1, 2, 5].
                    // packageConfiguration.Modules must not be null.
                    packageConfiguration.Modules = packageConfiguration.Modules.Union(companyExtendModules).Distinct().ToList();
                    // These four flags are forced to these values whatever the plan held before.
                    packageConfiguration.IsAllowAdvancePremiumFeature = true;
                    packageConfiguration.IsAllowPremiumFeature = true;
                    packageConfiguration.IsPremiumPackage = false;
                    packageConfiguration.IsFreeTrialExpired = false;

                    //assign into productsubscription
                    JsonSerializerSettings serializerSettings = new JsonSerializerSettings
                    {
                        DateFormatHandling = DateFormatHandling.MicrosoftDateFormat,
                        DateParseHandling = DateParseHandling.DateTimeOffset,
                        DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                    };
                    // The configuration is replaced with a new JObject written with
                    // Microsoft-style dates in UTC, and reference loops are ignored.
                    plan.Configuration = Newtonsoft.Json.Linq.JObject.FromObject(packageConfiguration, JsonSerializer.Create(serializerSettings));
                    productSubscription.Plan = plan;


                    /// override expirationdate
                    productSubscription.ExpirationDate = activeCompanyExtends.Min(delegate (CompanyExtend c) {
                        // The subscription now expires on the earliest expiration among the
                        // qualifying extensions. This can be earlier or later than its previous
                        // value.
                        return c.ExpirationDate;
                    });

                }
            }



            return productSubscription;
        }


        /// <summary>
        /// Qualifying extensions must be active, not deleted, expire after today and belong to
        /// currentCompanyId. Entries are cleared only when the list has an expired entry for that
        /// company and at least one qualifying extension exists. The array's elements are changed
        /// in place. A null companyExtends throws at FindAll; a null CompanyList leaves the profile
        /// unchanged.
        /// </summary>
        public UserProfile OverideExpirationDetailFromCompanyExtendToUserProfile(long currentCompanyId, UserProfile userProfile, List<CompanyExtend> companyExtends)
        {
            CompanyListViewModel[] companyList = userProfile.CompanyList;

            List<CompanyExtend> activeCompanyExtends = companyExtends.FindAll(delegate (CompanyExtend c)
            {
                if (c.IsActive && c.IsDelete == false)
                {
                    if (c.ExpirationDate.Date > DateTime.Now.Date)
                    {
                        return c.CompanyId == currentCompanyId;
                    }
                }
                return false;
            });

            if (companyList != null)
            {
                if (companyList.Count(c => c.Company_Id == currentCompanyId && c.isExpired == true) > 0 && activeCompanyExtends.Count() > 0)
                {
                    foreach (CompanyListViewModel company in companyList)
                    {
                        if (company.Company_Id == currentCompanyId && company.isExpired == true)
                        {
                            company.isExpired = false;
                        }
                    }
                    userProfile.CompanyList = companyList;
                }
            }


            return userProfile;
        }
    }
}
