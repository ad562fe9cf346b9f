/*
 * Loads a company profile, trying the primary Redis first, then the replica Redis, then the
 * database. GetCompanyProfile reads JSON from Redis under a per-company key. If there is no cached
 * value, it loads the active company. It then either asks LambdaSubscriptionService for a full
 * profile (advanced companies) or builds one through ToRedisCompany from the newest live classic
 * subscription. ValidateCompanyExtend runs last, so any non-null profile it returns has a non-null
 * CompanyExtends list with no deleted entries. DeleteCompany removes the same cache key. Nothing
 * here writes the profile into Redis.
 */
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Data.MongoDocumentModels;
using Dallanix.Subscription;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Dallanix
{
    public class CompanyService
    {
        private SettingMongoDataHandler _settingMongoDataHandler;
        private IDataHandler<Company> _companyHandler;
        private LambdaSubscriptionService _subscriptionService;
        public CompanyService(SettingMongoDataHandler settingMongoDataHandler, IDataHandler<Company> companyHandler,
            LambdaSubscriptionService subscriptionService)
        {
            _settingMongoDataHandler = settingMongoDataHandler;
            _companyHandler = companyHandler;
            _subscriptionService = subscriptionService;
        }

        /// <summary>
        /// Settings that don't exist are created with defaults from the company's preference
        /// remarks. Settings without DocumentsRemark are handed back to SetDefaultSettings to be
        /// filled in. _company.CompanyPreferences must be loaded for both paths. When no
        /// subscriptions are passed, they are fetched through the Lambda subscription call.
        /// </summary>
        public virtual CompanyProfile ToRedisCompany(Company _company, List<ProductSubscription> productSubscription = null)
        {
            CompanyGlobalSetting companyGlobalSetting = _settingMongoDataHandler.FindSettings(_company.Id);
            if (companyGlobalSetting == null)
            {
                companyGlobalSetting = _settingMongoDataHandler.SetDefaultSettings(_company.Id, _company.CompanyPreferences.Remarks, null);
            }
            else if (companyGlobalSetting != null && companyGlobalSetting.DocumentsRemark == null)
            {
                companyGlobalSetting = _settingMongoDataHandler.SetDefaultSettings(_company.Id, _company.CompanyPreferences.Remarks, companyGlobalSetting);
            }
            CompanyProfile fsCompany = new CompanyProfile
            {
                Company = _company,
                CompanyGlobalSettings = companyGlobalSetting,
                ProductSubscription = productSubscription
            };


            if (productSubscription == null)
            {
                fsCompany.ProductSubscription = _subscriptionService.GetSubscription(_company.Id);
            }


            return fsCompany;
        }

        public virtual CompanyProfile GetCompanyProfile(long _companyId)
        {

            CompanyProfile fsCompany = null;
            // For company 42 the key is "Company:42:profile"; DeleteCompany builds the same key.
            string cacheKey = "Company:" + _companyId.ToString() + ":profile";
            bool isException = false;
            try
            {
                RedisValue rValue = RedisService.Connect().StringGet(cacheKey, CommandFlags.None);
                if (rValue.HasValue)
                {
                    fsCompany = Core.CustomJavaScriptSerializer.Deserialize<CompanyProfile>(rValue);
                }
            }
            catch (Exception ex)
            {
                Logger.Write($"RedisPrimaryFailed CompanyId: {_companyId}");
                Logger.Write(ex);
                isException = true;
            }





            // The replica is consulted only when the primary threw, not when it simply had no
            // value. A replica failure is logged and swallowed, leaving the profile null so the
            // database path runs.
            if (isException == true)
            {
                try
                {

                    RedisValue rValue = RedisReplicaService.Connect().StringGet(cacheKey, CommandFlags.None);

                    if (rValue.HasValue)
                    {
                        fsCompany = Core.CustomJavaScriptSerializer.Deserialize<CompanyProfile>(rValue);
                    }

                }

                catch (Exception ex)
                {
                    Logger.Write($"RedisReplicaFailed CompanyId: {_companyId}");
                    Logger.Write(ex);

                }
            }

            // A companyId of 0 skips the lookup, so the method returns null.
            if (fsCompany == null)
            {
                if (_companyId != 0)
                {
                    // Only active companies are found, with their preferences, subscriptions and
                    // each subscription's package list loaded.
                    Company _company = _companyHandler.Find(c => c.Id == _companyId && c.IsActive,
                        cp => cp.CompanyPreferences,
                        cp => cp.PayrollPreferences,
                        cs => cs.CompanySubscription,
                        cs => cs.CompanySubscription.Select(p => p.PackageList)
                        );
                    if (_company == null)
                    {
                        // An inactive or missing company surfaces as a plain Exception to the
                        // caller.
                        throw new Exception("Compay does not exist.");
                    }
                    if (_company.IsAdvance == true)
                    {
                        fsCompany = SetCompany(_company);
                    }
                    else
                    {
                        // Expired and canceled subscriptions are dropped and the rest are ordered
                        // newest Id first. First throws InvalidOperationException if none are
                        // left.
                        _company.CompanySubscription = _company.CompanySubscription.Where(c => c.PackageStatus != PackageStatus.Expired
                         && c.PackageStatus != PackageStatus.Canceled
                         && c.PackageStatus != PackageStatus.SubscriptionCanceled
                         ).OrderByDescending(o => o.Id).ToList();
                        List<ProductSubscription> productSubscription =
                            _generateProductSubscriptionForClassic(_company.CompanySubscription.First());
                        fsCompany = ToRedisCompany(_company, productSubscription);
                    }
                }
            }



            if (fsCompany != null)
            {

                // A cached classic profile that lacks ProductSubscription is rebuilt from its
                // newest live subscription in the same way. The result is not written back to
                // Redis here.
                if (fsCompany.Company.IsAdvance == false && fsCompany.ProductSubscription == null
                       && fsCompany.Company.CompanySubscription != null)
                {
                    fsCompany.Company.CompanySubscription =
                                            fsCompany.Company.CompanySubscription.Where(c => c.PackageStatus != PackageStatus.Expired
                                             && c.PackageStatus != PackageStatus.Canceled
                                             && c.PackageStatus != PackageStatus.SubscriptionCanceled
                                             ).OrderByDescending(o => o.Id).ToList();
                    fsCompany.ProductSubscription =
                        _generateProductSubscriptionForClassic(fsCompany.Company.CompanySubscription.First());
                }
            }

            ValidateCompanyExtend(fsCompany);
            return fsCompany;
        }

        /// <summary>
        /// Deleted extensions are removed in place. A null or empty list is replaced by a new empty
        /// list, and a null profile is ignored.
        /// </summary>
        public void ValidateCompanyExtend(CompanyProfile company)
        {
            if (company == null)
            {
                return;
            }

            if (company.CompanyExtends != null && company.CompanyExtends.Count > 0)
            {
                company.CompanyExtends.RemoveAll(c => c.IsDelete == true);
            }
            else
            {
                company.CompanyExtends = new List<CompanyExtend>();
            }
        }

        /// <summary>
        /// Advanced companies get their whole profile from the Lambda function, not from
        /// ToRedisCompany.
        /// </summary>
        public virtual CompanyProfile SetCompany(Company _company)
        {
            return _subscriptionService.GenerateCompanyProfile(_company.Id);
        }

        /// <summary>
        /// Returns true only when the key existed and was removed. Connection errors are logged and
        /// reported as false.
        /// </summary>
        public virtual bool DeleteCompany(long _companyId)
        {
            bool redisResponse = false;
            try
            {
                string cacheKey = "Company:" + _companyId.ToString() + ":profile";
                redisResponse = RedisService.Connect().KeyDelete(cacheKey);
            }

            catch (Exception ex)
            {
                Logger.Write(ex);
            }
            return redisResponse;
        }

        /// <summary>
        /// Wraps a classic subscription as a single ProductSubscription with Id 0. Its
        /// configuration is parsed from the package list's JSON text, so PackageList must be
        /// loaded. JObject.Parse throws if that text is not a JSON object.
        /// </summary>
        private List<ProductSubscription> _generateProductSubscriptionForClassic(Data.CompanySubscription companySubscription)
        {
            return new List<ProductSubscription>
            {
                new ProductSubscription
                {
                    Id = 0,
                    ExpirationDate = companySubscription.ExpirationDate,
                    TransactionDate = companySubscription.TransactionDate,
                    Plan = new Plan{ Configuration = JObject.Parse(companySubscription.PackageList.Configuration)}
                }
            };
        }
    }

   
}
