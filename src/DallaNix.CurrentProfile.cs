/*
 * Builds a per-request picture of the signed-in user and their current company, and answers
 * subscription, expiry, user-limit and permission questions from it. The main constructor reads
 * the user id and company id from the request's claims and calls Init. Init fills Company,
 * ProductSubscription, CompanyExtends, User, Role and the private Permissions map from a cached
 * company profile, the user profile service or database rows. Later members such as
 * GetSubscription, IsExpired, GetMaxUser, HasPermission and GetPermissions only read that state,
 * so they expect Init to have run with a nonzero company id. GetPermissions grants a permission
 * only when the role bit string allows it and some subscribed or free module lists it by name.
 */
using Core.Util;
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.MongoDocumentModels;
using Dallanix.Extensions;
using Dallanix.Subscription;
using Nancy;
using Nancy.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Microsoft.Owin.Security;
using Microsoft.AspNet.Identity;
using CompanySubscription = Dallanix.Data.CompanySubscription;
using Logger = Microsoft.Practices.EnterpriseLibrary.Logging.Logger;

namespace Dallanix
{
    /// <summary>
    /// Implements both ICurrentProfile and Nancy's IUserIdentity; UserName and Claims are the
    /// members that identity interface exposes.
    /// </summary>
    public class CurrentProfile : ICurrentProfile, IUserIdentity
    {
        private const int MODULE_BASIC_ID = 15;
        /// <summary>
        /// Source of the Nancy context; Context, AbsoluteHostUrl and the constructor's claim lookup
        /// all go through it.
        /// </summary>
        private ICurrentContext _context;
        private IDataHandler<CompanySubscription> _companySubscription;
        private IDataHandler<CompanyPreferences> _companyPreference;
        private IDataHandler<CompanyUser> _companyUserHandler;
        private IDataHandler<CompanyMigrations> _companyMigrationsHandler;
        private IDataHandler<PackageList> _packageListHandler;
        private IDataHandler<CompanyUserPermission> _companyUserPermissionHandler;
        /// <summary>
        /// Created in the constructor rather than injected; it applies company-extend overrides to
        /// profiles, subscriptions and module lists.
        /// </summary>
        private CompanyExtendLogic _companyExtendLogic;
        private UserService _userService;
        private CompanyService _companyService;

        #region Properties

        /// <summary>
        /// Nancy.Nancycontext object
        /// </summary>
        public virtual NancyContext Context
        {
            get
            {
                return _context.Context;
            }
        }

        /// <summary>
        /// The logged in Username
        /// </summary>
        public virtual string UserName
        {
            get
            {
                // Reads through User, so it throws when User is null, as after a skipped or failed
                // Init.
                return User.UserName;
            }
        }

        /// <summary>
        /// The logged in User's claims
        /// </summary>
        public virtual IEnumerable<string> Claims { get; set; }

        /// <summary>
        /// The logged in User's Profile
        /// </summary>
        public virtual UserProfile User { get; set; }

        /// <summary>
        /// The Current active company inside the user's profile
        /// </summary>
        public virtual Company Company { get; set; }

        /// <summary>
        /// Companies the user belongs to, copied from the user profile in every Init path that
        /// loads one.
        /// </summary>
        public virtual CompanyListViewModel[] CompanyList { get; set; }

        /// <summary>
        /// Current Subscription
        /// </summary>
        public virtual CompanySubscription Subscription { get; set; }

        /// <summary>
        /// Current User's Role
        /// </summary>
        public virtual Role Role { get; set; }

        /// <summary>
        /// Permission bit strings per application, set by Init with keys Advance, Payroll, AutoKey
        /// and Connect. A missing entry is stored as an empty string on the profile-service path
        /// and as "0" on the database path, and the HasPermission overloads treat those two values
        /// differently.
        /// </summary>
        private Dictionary<ApplicationId, string> Permissions { get; set; }

        /// <summary>
        /// True when the user owns the current company; it lifts the view-only limits in
        /// GetModulePermissions and adds free modules in SetExpiredModule.
        /// </summary>
        public virtual bool isOwner { get; set; }

        public virtual PayrollPreferences PayrollPreferences { get; set; }

        public virtual CompanyGlobalSetting CompanyGlobalSetting { get; set; }

        public virtual Connect CompanyConnect { get; set; }

        /// <summary>
        /// UserSetting and Guid come from the profile's company entry on the profile-service path
        /// and from the company-user row on the database path.
        /// </summary>
        public virtual UserSetting UserSetting { get; set; }

        public virtual Guid Guid { get; set; }

        public virtual PackageConfiguration PackageConfiguration
        {
            get
            {
                // For Advance companies the configuration comes from the first Advance application
                // subscription, and First throws if there is none; otherwise it is the first
                // subscription, which Init requires to exist before it finishes.
                if (Company.IsAdvance)
                {
                    return ((JToken)ProductSubscription.Where(p => p.Plan.Application.Id == (int)ApplicationId.Advance).First().Plan.Configuration).ToObject<PackageConfiguration>();
                }
                else
                {
                    return ((JToken)ProductSubscription[0].Plan.Configuration).ToObject<PackageConfiguration>();
                }
            }
        }

        /// <summary>
        /// Product subscriptions of the current company; most subscription members search or index
        /// this list.
        /// </summary>
        public virtual List<ProductSubscription> ProductSubscription { get; set; }

        /// <summary>
        /// Company extends; entries that are active and not deleted can override expiration
        /// details, package configuration and modules through CompanyExtendLogic.
        /// </summary>
        public virtual List<CompanyExtend> CompanyExtends { get; set; }

        /// <summary>
        /// Set from the cached profile or, failing that, from the latest non-deleted migration
        /// record; GetIsMigration only tests it for null.
        /// </summary>
        public virtual CompanyMigrations CompanyMigrations { get; set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Constructor for ICurrentprofile dependency injection.
        /// This class is called via ICurrentProfile interface registration.
        /// Contains:
        /// - Nancy context object
        /// - Init() with the user id and company id taken from the token claims
        /// </summary>
        /// <param name="context"></param>
        /// <param name="companyHandler"></param>
        /// <param name="companyUserHandler"></param>
        public CurrentProfile(ICurrentContext context, IDataHandler<CompanySubscription> companySubscription,
                                IDataHandler<CompanyUser> companyUserHandler, IDataHandler<CompanyPreferences> companyPreference,
                                IDataHandler<Company> companyHandler, IDataHandler<CompanyMigrations> companyMigrationsHandler,
                                IDataHandler<PackageList> packageListHandler, IDataHandler<CompanyUserPermission> companyUserPermissionHandler,
                                CompanyService companyService, UserService userService)
        {
            _context = context;
            _companyPreference = companyPreference;
            _companySubscription = companySubscription;
            _companyUserHandler = companyUserHandler;
            _companyMigrationsHandler = companyMigrationsHandler;
            _packageListHandler = packageListHandler;
            _companyUserPermissionHandler = companyUserPermissionHandler;
            _userService = userService;
            _companyService = companyService;
            _companyExtendLogic = new CompanyExtendLogic();

            // When no authentication manager is available, Init is never called and every property
            // keeps its default value.
            var authenManager = _context.Context.GetAuthenticationManager(false);
            if (authenManager != null)
            {
                string sub = string.Empty;
                string companyId = string.Empty;

                // A bearer token identity is preferred over the request's primary identity. The
                // two use different claim names: "sub" and "currentCompanyId" here, and
                // NameIdentifier and lowercase "currentcompanyid" below.
                ClaimsIdentity jwtToken = authenManager.User.Identities.Where(x => x.AuthenticationType == "Bearer").FirstOrDefault();

                if (jwtToken != null)
                {
                    sub = jwtToken.FindFirstValue("sub");
                    companyId = jwtToken.FindFirstValue("currentCompanyId");
                }
                else
                {
                    // Falls back to the request's primary identity, read as a ClaimsIdentity.
                    ClaimsIdentity statefulToken = authenManager.User.Identity as ClaimsIdentity;
                    sub = statefulToken.FindFirstValue(ClaimTypes.NameIdentifier);
                    companyId = statefulToken.FindFirstValue("currentcompanyid");
                }

                // A missing company claim becomes 0, which makes Init load only the user profile;
                // a non-numeric value makes long.Parse throw. Example: the claim "42" gives 42,
                // and an absent claim gives 0.
                var companyid = string.IsNullOrEmpty(companyId) ? 0 : long.Parse(companyId);
                // The user id is parsed leniently. A sub such as "abc" skips Init entirely,
                // leaving the profile unpopulated instead of failing the request.
                if (long.TryParse(sub, out long userid))
                {
                    Init(userid, companyid);
                }
            }
        }

        /// <summary>
        /// Constructor for UnitTest
        /// </summary>
        public CurrentProfile()
        {
        }

        /// <summary>
        /// Obsolete for New SubScription
        /// </summary>
        /// <param name="company"></param>
        /// <param name="user"></param>
        [Obsolete("Obsolete for New SubScription")]
        public CurrentProfile(Company company, UserProfile user)
        {
            User = user;
            Company = company;
        }

        /// <summary>
        /// Obsolete for New SubScription
        /// </summary>
        /// <param name="company"></param>
        /// <param name="user"></param>
        /// <param name="subscription"></param>
        [Obsolete("Obsolete for New SubScription")]
        public CurrentProfile(Company company, UserProfile user, CompanySubscription subscription)
        {
            this.User = user;
            this.Company = company;
            this.Subscription = subscription;
            // Runs after User, Company and Subscription are assigned because SetExpiredModule
            // reads Company.IsAdvance and the product subscriptions.
            this.SetExpiredModule(ApplicationId.Advance);
        }

        /// <summary>
        /// Obsolete for New SubScription
        /// </summary>
        /// <param name="company"></param>
        /// <param name="user"></param>
        /// <param name="subscription"></param>
        /// <param name="companyMigrations"></param>
        [Obsolete("Obsolete for New SubScription")]
        public CurrentProfile(Company company, UserProfile user, CompanySubscription subscription, CompanyMigrations companyMigrations)
        {
            this.User = user;
            this.Company = company;
            this.Subscription = subscription;
            this.CompanyMigrations = companyMigrations;
            // Same order as the three-argument constructor, with migrations also assigned before
            // the expiry adjustment.
            this.SetExpiredModule(ApplicationId.Advance);
        }

        #endregion Constructor

        /// <summary>
        /// Main Class Method that Initializes userprofile given the userid in the token.
        /// </summary>
        /// <param name="userId"></param>
        public virtual void Init(long userId, long currentCompanyId)
        {
            // Any failure is logged with both ids and then thrown again, so callers still receive
            // the exception.
            try
            {
                CompanyUser companyUserCurrent = null;
                // Company id 0 means no company is selected; only the user profile and company
                // list are loaded, in the else branch below.
                if (currentCompanyId != 0)
                {
                    // The cached company profile is tried first. It carries the company, global
                    // settings, product subscriptions, extends, Connect data and migrations in one
                    // object.
                    CompanyProfile cp = _companyService.GetCompanyProfile(currentCompanyId);
                    if (cp != null)
                    {
                        Company = cp.Company;
                        CompanyGlobalSetting = cp.CompanyGlobalSettings;
                        ProductSubscription = cp.ProductSubscription;
                        CompanyExtends = cp.CompanyExtends;
                        CompanyConnect = cp.Connect;
                        CompanyMigrations = cp.CompanyMigrations;
                    }
                    else
                    {
                        // Only a company-user row that is active and has Active status counts. A
                        // user removed from the company is not found here, and is rejected.
                        companyUserCurrent = _companyUserHandler.Find(c => c.UserId == userId && c.CompanyId == currentCompanyId && c.IsActive && c.Status == CompanyUserStatus.Active,
                                                                   c => c.User, c => c.Company, c => c.Company.CompanyPreferences, c => c.Company.PayrollPreferences, c => c.User.UserPreferences, c => c.Role);
                        // The database row supplies the company, and ToRedisCompany turns it into
                        // the same profile shape, so the later steps can read cp either way. This
                        // branch has no Connect data, so an empty Connect is used, and
                        // CompanyMigrations is left to the lookup further down.
                        if (companyUserCurrent != null)
                        {
                            Company = companyUserCurrent.Company;
                            cp = _companyService.ToRedisCompany(Company);
                            CompanyGlobalSetting = cp.CompanyGlobalSettings;
                            ProductSubscription = cp.ProductSubscription;
                            CompanyExtends = cp.CompanyExtends;
                            CompanyConnect = new Connect();
                        }
                        else
                        {
                            // Neither a cached profile nor an active membership exists, so the
                            // request fails through the catch block's logging.
                            throw new Exception("CurrentProfile No company");
                        }
                    }

                    // Advance companies take user, role and permissions from the user profile
                    // service. Other companies, and Advance companies with no stored profile, read
                    // them from the database.
                    if (cp.Company.IsAdvance)
                    {
                        var ipProfile = _userService.GetProfile(userId);
                        if (ipProfile != null)
                        {
                            var company = ipProfile.CompanyList.Where(u => u.Company_Id == currentCompanyId).FirstOrDefault();
                            // The stored profile may not list this company. It is deleted and
                            // fetched once more, and if the company is still absent the request
                            // fails.
                            if (company == null)
                            {
                                _userService.DeleteProfile(userId);
                                ipProfile = _userService.GetProfile(userId);
                                company = ipProfile.CompanyList.Where(u => u.Company_Id == currentCompanyId).FirstOrDefault();
                                if (company == null)
                                {
                                    throw new Exception("CurrentProfile No company");
                                }
                            }
                            // SetIsExpired returns the profile to use, and its result replaces
                            // ipProfile before permissions and extends are applied.
                            ipProfile = ipProfile.SetIsExpired();
                            var ipAdvancePermission = company.ApplicationPermission.Where(a => a.Application == (int)ApplicationId.Advance).FirstOrDefault();
                            var ipPayrollPermission = company.ApplicationPermission.Where(a => a.Application == (int)ApplicationId.Payroll).FirstOrDefault();
                            var ipAutoKeyPermission = company.ApplicationPermission.Where(a => a.Application == (int)ApplicationId.AutoKey).FirstOrDefault();
                            var ipConnectPermission = company.ApplicationPermission.Where(a => a.Application == (int)ApplicationId.Connect).FirstOrDefault();

                            // Applications with no permission entry get an empty string here,
                            // which makes the Payroll, AutoKey and Connect HasPermission overloads
                            // return false outright.
                            Permissions = new Dictionary<ApplicationId, string>();

                            Permissions[ApplicationId.Advance] = ipAdvancePermission != null ? ipAdvancePermission.Permission : string.Empty;
                            Permissions[ApplicationId.Payroll] = ipPayrollPermission != null ? ipPayrollPermission.Permission : string.Empty;
                            Permissions[ApplicationId.AutoKey] = ipAutoKeyPermission != null ? ipAutoKeyPermission.Permission : string.Empty;
                            Permissions[ApplicationId.Connect] = ipConnectPermission != null ? ipConnectPermission.Permission : string.Empty;
                            isOwner = company.isOwner;
                            // Only extends that are active, not deleted and not purchases trigger
                            // the override of the profile's expiration details.
                            if (CompanyExtends != null)
                            {
                                if (CompanyExtends.Any(c => c.IsActive && !c.IsDelete && !c.IsPurchase))
                                {
                                    ipProfile = _companyExtendLogic.OverideExpirationDetailFromCompanyExtendToUserProfile(currentCompanyId, ipProfile, CompanyExtends);
                                }
                            }
                            User = ipProfile;
                            // Role is built from the profile's company entry and carries the same
                            // per-application strings as Permissions.
                            Role = new Role { Id = company.Company_RoleId, Name = company.Company_Role, PermissionAdvance = Permissions[ApplicationId.Advance], PermissionPayroll = Permissions[ApplicationId.Payroll], PermissionAutoKey = Permissions[ApplicationId.AutoKey], PermissionConnect = Permissions[ApplicationId.Connect] };
                            UserSetting = company.UserSetting;
                            Guid = company.Guid;
                            CompanyList = ipProfile.CompanyList;
                        }
                        else
                        {
                            GetCompanyUserFromDB(currentCompanyId, userId);
                        }
                    }
                    else
                    {
                        GetCompanyUserFromDB(currentCompanyId, userId);
                    }
                    // Empty document titles on the company preferences get built-in defaults: a
                    // Thai and an English title for each of invoice, billing note, expense,
                    // withholding tax and cash invoice. Stored titles are kept. This changes the
                    // loaded Company object and needs CompanyPreferences to be non-null.
                    Company.CompanyPreferences.InvoiceTitleTH = string.IsNullOrEmpty(Company.CompanyPreferences.InvoiceTitleTH) ? "ใบกำกับภาษี" : Company.CompanyPreferences.InvoiceTitleTH;
                    Company.CompanyPreferences.InvoiceTitleEN = string.IsNullOrEmpty(Company.CompanyPreferences.InvoiceTitleEN) ? "Tax Invoice" : Company.CompanyPreferences.InvoiceTitleEN;
                    Company.CompanyPreferences.BillingNoteTitleTH = string.IsNullOrEmpty(Company.CompanyPreferences.BillingNoteTitleTH) ? "ใบวางบิล" : Company.CompanyPreferences.BillingNoteTitleTH;
                    Company.CompanyPreferences.BillingNoteTitleEN = string.IsNullOrEmpty(Company.CompanyPreferences.BillingNoteTitleEN) ? "Billing Note" : Company.CompanyPreferences.BillingNoteTitleEN;
                    Company.CompanyPreferences.ExpenseTitleTH = string.IsNullOrEmpty(Company.CompanyPreferences.ExpenseTitleTH) ? "ค่าใช้จ่าย" : Company.CompanyPreferences.ExpenseTitleTH;
                    Company.CompanyPreferences.ExpenseTitleEN = string.IsNullOrEmpty(Company.CompanyPreferences.ExpenseTitleEN) ? "Expense" : Company.CompanyPreferences.ExpenseTitleEN;
                    Company.CompanyPreferences.WithHoldingTaxTitleTH = string.IsNullOrEmpty(Company.CompanyPreferences.WithHoldingTaxTitleTH) ? "หัก ณ ที่จ่าย" : Company.CompanyPreferences.WithHoldingTaxTitleTH;
                    Company.CompanyPreferences.WithHoldingTaxTitleEN = string.IsNullOrEmpty(Company.CompanyPreferences.WithHoldingTaxTitleEN) ? "Withholding Tax" : Company.CompanyPreferences.WithHoldingTaxTitleEN;
                    Company.CompanyPreferences.CashInvoiceTitleTH = string.IsNullOrEmpty(Company.CompanyPreferences.CashInvoiceTitleTH) ? "ขายเงินสด" : Company.CompanyPreferences.CashInvoiceTitleTH;
                    Company.CompanyPreferences.CashInvoiceTitleEN = string.IsNullOrEmpty(Company.CompanyPreferences.CashInvoiceTitleEN) ? "Cash Sales" : Company.CompanyPreferences.CashInvoiceTitleEN;

                    // Migrations not supplied by the cached profile are looked up directly. The
                    // non-deleted record with the latest ModifiedOn wins, or the result is null
                    // when none exist.
                    if (CompanyMigrations == null)
                    {
                        var _companyMigrations = _companyMigrationsHandler.FindList(c => c.CompanyId == Company.Id && !c.IsDelete).OrderByDescending(c => c.ModifiedOn);
                        CompanyMigrations = _companyMigrations.Count() > 0 ? _companyMigrations.FirstOrDefault() : null;
                    }

                    // This check runs last, so a company without product subscriptions fails even
                    // though the rest of the profile was filled. Later members that index
                    // ProductSubscription[0] rely on it.
                    if (ProductSubscription == null || ProductSubscription.Count == 0)
                    {
                        throw new Exception("CurrentProfile No Subscription");
                    }
                }
                else
                {
                    // With no company, only User and CompanyList are set; Company, Role and
                    // Permissions stay null, so HasPermission returns false at its first guard.
                    User = _userService.GetProfile(userId);
                    CompanyList = User.CompanyList;
                }
            }
            catch (Exception ex)
            {
                Logger.Write("userId: " + userId + " companyId: " + currentCompanyId);
                Logger.Write(ex);
                throw ex;
            }
        }
        /// <summary>
        /// A company counts as migrated whenever a migration record was loaded, whatever the record
        /// contains.
        /// </summary>
        public virtual bool GetIsMigration()
        {
            if (CompanyMigrations == null)
            {
                return false;
            }
            return true;
        }

        public virtual string AbsoluteHostUrl
        {
            get
            {
                // Always builds an https URL from the request host name only; port and path are
                // not included.
                return "https://" + _context.Context.Request.Url.HostName;
            }
        }

        public virtual string MediaFolder
        {
            get
            {
                // Read on each access from the application setting "MediaDomain";
                // MediaFolderInternal does the same with "MediaDomainInternal".
                return ConfigurationManager.GetAppSetting("MediaDomain");
            }
        }

        public virtual string MediaFolderInternal
        {
            get
            {
                return ConfigurationManager.GetAppSetting("MediaDomainInternal");
            }
        }

        public virtual bool IsDebug
        {
            get
            {
                // Reflects Nancy's static debug flag, not a per-request value.
                return StaticConfiguration.IsRunningDebug;
            }
        }

        #region Function
        /// <summary>
        /// Builds a package view of one application's subscription. For Advance companies it picks
        /// a product subscription, may apply company-extend overrides, and copies plan details into
        /// a CompanySubscriptionPackage. For other companies it copies the first legacy
        /// CompanySubscription.
        /// </summary>
        public virtual CompanySubscriptionPackage GetSubscription(ApplicationId appId)
        {
            if (Company.IsAdvance)
            {
                var _appId = (int)appId;
                // Starts with the first subscription whose plan belongs to the requested
                // application; it may be replaced below.
                var productSub = ProductSubscription.FirstOrDefault(a => a.Plan.Application.Id == _appId);
                {
                    // For application ids 2 and 3, an Advance plan can stand in: the qualifying
                    // Advance subscription with the highest Id replaces the direct match.
                    if (_appId == 2 || _appId == 3)
                    {
                        var advaceSubscription = ProductSubscription.Where(p =>
                        {
                            if (p.Plan.Application.Id == (int)ApplicationId.Advance)
                            {
                                // An Advance plan qualifies when its Version is at least 2 with
                                // Level 3, or its Version is at least 4, or its plan Id is at
                                // least 121. Example: Version 2 with Level 3 qualifies, but
                                // Version 3 with Level 2 and Id 100 does not.
                                if ((p.Plan.Version >= 2 && p.Plan.Level == 3) || (p.Plan.Version >= 4) || p.Plan.Id >= 121)
                                {
                                    return true;
                                }
                            }
                            return false;
                        }).OrderByDescending(p => p.Id).FirstOrDefault();

                        if (advaceSubscription != null)
                        {
                            productSub = advaceSubscription;
                        }
                    }

                    if (productSub == null)
                    {
                        // When nothing matches, the subscription with the lowest application id is
                        // used.
                        productSub = ProductSubscription.OrderBy(a => a.Plan.Application.Id).FirstOrDefault();
                    }

                    if (productSub != null)
                    {
                        // The extend override is applied only when no extend is active, undeleted,
                        // expiring after today and created before this subscription; a single such
                        // extend keeps the subscription as it is. A null CompanyExtends also skips
                        // the override.
                        if (CompanyExtends != null && !CompanyExtends.Any(c => (c.IsActive && !c.IsDelete)
                                                            && c.ExpirationDate.Date > DateTime.Now.Date
                                                            && c.CreatedOn < productSub.CreatedOn))
                        {
                            productSub = _companyExtendLogic.OveridePackageConfigModuleFromCompanyExtendToProductSubscription(productSub, CompanyExtends);
                        }
                        var plan = productSub.Plan;
                        var packageConfiguration = ((JToken)plan.Configuration).ToObject<PackageConfiguration>();
                        var subscription = new CompanySubscriptionPackage() { CompanyId = Company.Id, TransactionDate = productSub.TransactionDate, ExpirationDate = productSub.ExpirationDate, PackageStatus = productSub.PackageStatus, PackageId = plan.PackageId };
                        subscription.PackageList = new PackageList();
                        subscription.PackageList.Id = plan.PackageId;
                        subscription.PackageList.PackageName = plan.InternalName;
                        subscription.PackageList.DisplayNameEN = plan.NameEN;
                        subscription.PackageList.DisplayNameTH = plan.NameTH;
                        subscription.PackageList.Configuration = JsonConvert.SerializeObject(plan.Configuration);
                        // A missing UpgradePackage becomes an empty one, so this path never
                        // returns null there.
                        subscription.UpgradePackage = productSub.UpgradePackage == null ? new UpgradePackage() : productSub.UpgradePackage;
                        subscription.Quantity = productSub.Quantity;
                        subscription.PeriodType = (PeriodType)productSub.PeriodType;

                        subscription.PackageLevel = plan != null ? (PackageLevel)plan.Level : 0;
                        subscription.CarryDays = productSub.CarryDays;
                        return subscription;
                    }
                }
                
            }
            else
            {
                // Non-Advance companies use the first legacy subscription, and First throws if
                // there is none; CarryDays is always 0 on this path.
                var _subscription = Company.CompanySubscription.First();
                return new CompanySubscriptionPackage() { AddOn = _subscription.AddOn, Company = _subscription.Company, CompanyId = _subscription.CompanyId, CouponId = _subscription.CouponId, Type = _subscription.Type, User = _subscription.User, Withheld = _subscription.Withheld, Value = _subscription.Value, TransactionId = _subscription.TransactionId, TransactionDate = _subscription.TransactionDate, Remarks = _subscription.Remarks, Quantity = _subscription.Quantity, CreatedOn = _subscription.CreatedOn, Days = _subscription.Days, ExpirationDate = _subscription.ExpirationDate, Id = _subscription.Id, InternalFile = _subscription.InternalFile, InvoiceId = _subscription.InvoiceId, IsRequestInvoice = _subscription.IsRequestInvoice, IsWithheld = _subscription.IsWithheld, ModifiedOn = _subscription.ModifiedOn, PackageDays = _subscription.PackageDays, PackageId = _subscription.PackageId, PackageList = _subscription.PackageList, PackageStatus = _subscription.PackageStatus, PaidBy = _subscription.PaidBy, PaymentChannel = _subscription.PaymentChannel, PaySlipImageAmount = _subscription.PaySlipImageAmount, PaySlipImageContact = _subscription.PaySlipImageContact, PaySlipImageDate = _subscription.PaySlipImageDate, PaySlipImageTime = _subscription.PaySlipImageTime, PackageLevel = _subscription.PackageLevel, CarryDays = 0 };
            }
            // Reached only for Advance companies that have no product subscriptions at all.
            return null;
        }

        /// <summary>
        /// Advance companies get each product subscription converted to the legacy shape; other
        /// companies get the company's legacy list.
        /// </summary>
        public virtual List<CompanySubscription> GetSubscriptions()
        {
            if (Company.IsAdvance)
            {
                return ProductSubscription.Select(ToCompanySubscription).ToList();
            }
            else
            {
               return Company.CompanySubscription.ToList();
            }
        }

        /// <summary>
        /// Maps the plan's package id, names and serialized configuration, plus dates, status,
        /// quantity, period and level. Unlike GetSubscription, it applies no extend override and
        /// sets no UpgradePackage or CarryDays.
        /// </summary>
        private CompanySubscription ToCompanySubscription(ProductSubscription productSub)
        {
            var plan = productSub.Plan;
            var packageConfiguration = ((JToken)plan.Configuration).ToObject<PackageConfiguration>();
            var subscription = new CompanySubscription() { CompanyId = Company.Id, TransactionDate = productSub.TransactionDate, ExpirationDate = productSub.ExpirationDate, PackageStatus = productSub.PackageStatus, PackageId = plan.PackageId };
            subscription.PackageList = new PackageList();
            subscription.PackageList.Id = plan.PackageId;
            subscription.PackageList.PackageName = plan.InternalName;
            subscription.PackageList.DisplayNameEN = plan.NameEN;
            subscription.PackageList.DisplayNameTH = plan.NameTH;
            subscription.PackageList.Configuration = JsonConvert.SerializeObject(plan.Configuration);
            subscription.Quantity = productSub.Quantity;
            subscription.PeriodType = (PeriodType)productSub.PeriodType;
            subscription.PackageLevel = plan != null ? (PackageLevel)plan.Level : 0;
            return subscription;
        }

        /// <summary>
        /// Compares calendar dates only, so a subscription is still live on its expiration day.
        /// Example: for a subscription expiring on the 10th, this returns false on the 10th and
        /// true on the 11th.
        /// </summary>
        public virtual bool IsExpired(ApplicationId appId)
        {
            if (Company.IsAdvance)
            {
                var _appId = (int)appId;
                // Uses the same selection as GetSubscription: a direct application match first,
                // then the newest qualifying Advance plan for ids 2 and 3. This direct query also
                // skips subscriptions without a plan or application.
                var productSub = ProductSubscription.Where(a => a.Plan != null && a.Plan.Application != null && a.Plan.Application.Id == _appId).FirstOrDefault();
                if (_appId == 2 || _appId == 3)
                {
                    var advaceSubscription = ProductSubscription.Where(p =>
                    {
                        if (p.Plan.Application.Id == (int)ApplicationId.Advance)
                        {
                            if ((p.Plan.Version >= 2 && p.Plan.Level == 3) || (p.Plan.Version >= 4) || p.Plan.Id >= 121)
                            {
                                return true;
                            }
                        }
                        return false;
                    }).OrderByDescending(p => p.Id).FirstOrDefault();

                    if (advaceSubscription != null)
                    {
                        productSub = advaceSubscription;
                    }
                }

                if (productSub != null)
                {
                    return DateTime.Now.Date > productSub.ExpirationDate.Date;
                }
                else
                {
                    // With no direct match, the lowest application id is used; with no
                    // subscriptions at all, the application counts as expired.
                    var itemSubscription = ProductSubscription.OrderBy(a => a.Plan.Application.Id).FirstOrDefault();
                    if (itemSubscription != null)
                    {
                        return DateTime.Now.Date > itemSubscription.ExpirationDate.Date;
                    }
                    return true;
                }
            }
            else
            {
                // Non-Advance companies check only the first subscription.
                return DateTime.Now.Date > ProductSubscription[0].ExpirationDate.Date;
            }
        }

        /// <summary>
        /// Reads MaxUsers from the plan configuration of the matching subscription, or of the
        /// lowest-application subscription. With no subscriptions it returns 1, which
        /// GetModulePermissions treats as a one-user plan for non-owners.
        /// </summary>
        public int GetMaxUser(ApplicationId appId)
        {
            if (Company.IsAdvance)
            {
                var customSubcription = ProductSubscription.Where(a => a.Plan.Application.Id == (int)appId).FirstOrDefault();
                if (customSubcription != null)
                {
                    return ((JToken)customSubcription.Plan.Configuration).ToObject<PackageConfiguration>().MaxUsers;
                }
                else
                {
                    var lowPackage = ProductSubscription.OrderBy(a => a.Plan.Application.Id).FirstOrDefault();
                    if (lowPackage != null)
                    {
                        return ((JToken)lowPackage.Plan.Configuration).ToObject<PackageConfiguration>().MaxUsers;
                    }
                    else
                    {
                        return 1;
                    }
                }
            }
            else
            {
                // Non-Advance companies use the PackageConfiguration property, which reads the
                // first subscription's plan.
                return PackageConfiguration.MaxUsers;
            }
        }

        /// <summary>
        /// Checks if the user has access to the requested module/feature/function/permission
        /// For permanent module see ModulePermissionAdvance class,
        /// for features/functions/permission see ModulePermission class. This list is temporary only.
        /// </summary>
        /// <param name="_ModulePermissionAdvance"></param>
        /// <returns></returns>
        public virtual bool HasPermission(ModulePermissionAdvance _ModulePermissionAdvance)
        {
            // Guards the no-company case, where Permissions has not been built.
            if (Company == null || Company.Id == 0)
            {
                return false;
            }

            // An empty or "0" per-user string means no override, so the role's string is used
            // alone; otherwise MergePermission combines the user string with the role string.
            // Unlike the other overloads, an empty entry does not deny here but falls back to the
            // role.
            var permissions = string.IsNullOrEmpty(Permissions[ApplicationId.Advance]) || Permissions[ApplicationId.Advance] == "0" ? Role.PermissionAdvance : Permissions[ApplicationId.Advance].MergePermission(Role.PermissionAdvance);

            // Each enum value is a position in the string, and only the character "1" grants.
            // Example: with "0110", value 2 gives true, value 0 gives false, and value 5, past the
            // end, gives false.
            if ((int)_ModulePermissionAdvance < permissions.Length)
            {
                if ((permissions.Substring((int)_ModulePermissionAdvance, 1) != "1"))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        public virtual bool HasPermission(ModulePermissionPayroll _ModulePermissionPayroll)
        {
            // An empty Payroll entry, as stored on the profile-service path, denies outright. A
            // "0" entry, as stored on the database path, falls back to the role's string below.
            if (Company == null || Company.Id == 0 || string.IsNullOrEmpty(Permissions[ApplicationId.Payroll]))
            {
                return false;
            }

            var permissions = string.IsNullOrEmpty(Permissions[ApplicationId.Payroll]) || Permissions[ApplicationId.Payroll] == "0" ? Role.PermissionPayroll : Permissions[ApplicationId.Payroll].MergePermission(Role.PermissionPayroll);

            if ((int)_ModulePermissionPayroll < permissions.Length)
            {
                if (permissions.Substring((int)_ModulePermissionPayroll, 1) != "1")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        public virtual bool HasPermission(ModulePermissionAutoKey _ModulePermissionAutoKey)
        {
            // Same rule as the Payroll overload, using the AutoKey strings.
            if (Company == null || Company.Id == 0 || string.IsNullOrEmpty(Permissions[ApplicationId.AutoKey]))
            {
                return false;
            }

            var permissions = string.IsNullOrEmpty(Permissions[ApplicationId.AutoKey]) || Permissions[ApplicationId.AutoKey] == "0" ? Role.PermissionAutoKey : Permissions[ApplicationId.AutoKey].MergePermission(Role.PermissionAutoKey);

            if ((int)_ModulePermissionAutoKey < permissions.Length)
            {
                if (permissions.Substring((int)_ModulePermissionAutoKey, 1) != "1")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        public virtual bool HasPermission(ModulePermissionConnect _ModulePermissionConnect)
        {
            // Same rule as the Payroll overload, using the Connect strings.
            if (Company == null || Company.Id == 0 || string.IsNullOrEmpty(Permissions[ApplicationId.Connect]))
            {
                return false;
            }

            var permissions = string.IsNullOrEmpty(Permissions[ApplicationId.Connect]) || Permissions[ApplicationId.Connect] == "0" ? Role.PermissionConnect : Permissions[ApplicationId.Connect].MergePermission(Role.PermissionConnect);

            if ((int)_ModulePermissionConnect < permissions.Length)
            {
                if (permissions.Substring((int)_ModulePermissionConnect, 1) != "1")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns one entry per enum value across the four permission enums, keyed by the boxed
        /// enum value, so values of different enums never collide. An entry is true only when
        /// HasPermission allows it and the entitled permission list contains that exact name.
        /// </summary>
        public virtual Dictionary<object, bool> GetPermissions()
        {
            var _modules = new Dictionary<object, bool>();
            // Computed once, up front; it reads subscriptions, extends, expiry and user limits for
            // all four applications.
            var modulePermissions = GetModulePermissions();


            var _ModulePermissionAdvances = Enum.GetNames(typeof(ModulePermissionAdvance));
            foreach (var permission in _ModulePermissionAdvances)
            {
                // Advance names containing "payroll" or "kconnect", in any letter case, are left
                // out of this pass.
                if (permission.ToLower().Contains("payroll") || permission.ToLower().Contains("kconnect"))
                {
                    continue;
                }

                var _ModulePermissionAdvance = (ModulePermissionAdvance)Enum.Parse(typeof(ModulePermissionAdvance), permission);

                // ViewTransfer is always granted, without consulting the role or modules.
                if (permission.Equals("ViewTransfer"))
                {
                    _modules.Add(_ModulePermissionAdvance, true);
                }
                else
                {
                    // Enum names that share a value parse to the same key. The ContainsKey check
                    // keeps the first result and stops Add from throwing on the duplicate.
                    if (!_modules.ContainsKey(_ModulePermissionAdvance))
                    {
                        var hasPermission = HasPermission(_ModulePermissionAdvance);
                        if (hasPermission && !modulePermissions.Contains(permission))
                        {
                            hasPermission = false;
                        }
                        _modules.Add(_ModulePermissionAdvance, hasPermission);
                    }
                }
            }

            // Payroll, AutoKey and Connect follow the same pattern, without name exclusions or a
            // fixed grant.
            var _ModulePermissionPayrolls = Enum.GetNames(typeof(ModulePermissionPayroll));
            foreach (var permission in _ModulePermissionPayrolls)
            {
                var _ModulePermissionPayroll = (ModulePermissionPayroll)Enum.Parse(typeof(ModulePermissionPayroll), permission);
                if (!_modules.ContainsKey(_ModulePermissionPayroll))
                {
                    var hasPermission = HasPermission(_ModulePermissionPayroll);

                    if (hasPermission && !modulePermissions.Contains(permission))
                    {
                        hasPermission = false;
                    }

                    _modules.Add(_ModulePermissionPayroll, hasPermission);
                }
            }

            var _ModulePermissionAutoKeys = Enum.GetNames(typeof(ModulePermissionAutoKey));
            foreach (var permission in _ModulePermissionAutoKeys)
            {
                var _ModulePermissionAutoKey = (ModulePermissionAutoKey)Enum.Parse(typeof(ModulePermissionAutoKey), permission);

                if (!_modules.ContainsKey(_ModulePermissionAutoKey))
                {
                    var hasPermission = HasPermission(_ModulePermissionAutoKey);

                    if (hasPermission && !modulePermissions.Contains(permission))
                    {
                        hasPermission = false;
                    }

                    _modules.Add(_ModulePermissionAutoKey, hasPermission);
                }
            }

            var _ModulePermissionConnects = Enum.GetNames(typeof(ModulePermissionConnect));
            foreach (var permission in _ModulePermissionConnects)
            {
                var _ModulePermissionConnect = (ModulePermissionConnect)Enum.Parse(typeof(ModulePermissionConnect), permission);

                if (!_modules.ContainsKey(_ModulePermissionConnect))
                {
                    var hasPermission = HasPermission(_ModulePermissionConnect);

                    if (hasPermission && !modulePermissions.Contains(permission))
                    {
                        hasPermission = false;
                    }

                    _modules.Add(_ModulePermissionConnect, hasPermission);
                }
            }

            return _modules;
        }

        /// <summary>
        /// Collects the modules the company is entitled to and maps them to permission names. It
        /// then narrows each application's list by expiry, ownership and user limit, and returns a
        /// deduplicated union of all four lists.
        /// </summary>
        private List<string> GetModulePermissions()
        {
            var subscriptionModules = new List<DallaNixModules>();
            // Every product subscription contributes its plan's modules, whatever its application
            // or expiry.
            foreach (var productSubscription in ProductSubscription)
            {
                var packageConfiguration = ((JToken)productSubscription.Plan.Configuration).ToObject<PackageConfiguration>();

                if (packageConfiguration.Modules != null)
                {
                    foreach (var modules in packageConfiguration.Modules)
                    {
                        subscriptionModules.Add(modules);
                    }
                }
            }

            // Modules granted through company extends are added without duplicates.
            var _modules = _companyExtendLogic.GetModulePermissionFromCompanyExtends(CompanyExtends);
            if (_modules != null && _modules.Any())
            {
                subscriptionModules = subscriptionModules.Union(_modules).Distinct().ToList();
            }

            // The Advance basic package brings the Bricks basic package with it.
            if (subscriptionModules.Contains(DallaNixModules.AdvanceBasicPackage))
            {
                subscriptionModules.Add(DallaNixModules.BricksBasicPackage);
            }

            // These two packages are added for every company, whatever its subscriptions.
            subscriptionModules.Add(DallaNixModules.AdvanceBasicForKonnecterPackage);
            subscriptionModules.Add(DallaNixModules.BricksBasicForkonnecterPackage);

            // Free permissions are always appended to the names derived from subscriptions.
            var modulePermissions = subscriptionModules.SelectMany(c => c.GetModulePermission()).Concat(ModuleExtensions.GetFreePermissions()).ToList();

            // Non-owners keep only names that pass isView when the Advance subscription has
            // expired, and also when the plan allows one user. Otherwise, holding POPayFullyPaid
            // limits the list to names that pass isReadOnly. Owners are limited only by that last
            // rule.
            if (IsExpired(ApplicationId.Advance) && !isOwner)
            {
                modulePermissions = modulePermissions.Where(c => c.isView()).ToList();
            }
            else if (!isOwner && GetMaxUser(ApplicationId.Advance) == 1)
            {
                modulePermissions = modulePermissions.Where(c => c.isView()).ToList();
            }
            else if (HasPermission(ModulePermissionAdvance.POPayFullyPaid))
            {
                modulePermissions = modulePermissions.Where(c => c.isReadOnly()).ToList();
            }


            // The Payroll, AutoKey and Connect lists use the same rules, each with its own trigger
            // permission; Connect has no read-only step.
            var modulePermissionsPayroll = subscriptionModules.SelectMany(c => c.GetModulePermissionPayroll()).Concat(ModuleExtensions.GetFreePermissionsPayroll()).ToList();

            if (IsExpired(ApplicationId.Payroll) && !isOwner)
            {
                modulePermissionsPayroll = modulePermissionsPayroll.Where(c => c.isView()).ToList();
            }
            else if (!isOwner && GetMaxUser(ApplicationId.Payroll) == 1)
            {
                modulePermissionsPayroll = modulePermissionsPayroll.Where(c => c.isView()).ToList();
            }
            else if (HasPermission(ModulePermissionPayroll.ViewPayrollRun))
            {
                modulePermissionsPayroll = modulePermissionsPayroll.Where(c => c.isReadOnly()).ToList();
            }

            var modulePermissionsAutoKey = subscriptionModules.SelectMany(c => c.GetModulePermissionAutoKey()).Concat(ModuleExtensions.GetFreePermissionsAutoKey()).ToList();

            if (IsExpired(ApplicationId.AutoKey) && !isOwner)
            {
                modulePermissionsAutoKey = modulePermissionsAutoKey.Where(c => c.isView()).ToList();
            }
            else if (!isOwner && GetMaxUser(ApplicationId.AutoKey) == 1)
            {
                modulePermissionsAutoKey = modulePermissionsAutoKey.Where(c => c.isView()).ToList();
            }
            else if (HasPermission(ModulePermissionAutoKey.TransferKTBOldToKTBNew))
            {
                modulePermissionsAutoKey = modulePermissionsAutoKey.Where(c => c.isReadOnly()).ToList();
            }

            var modulePermissionsConnect = subscriptionModules.SelectMany(c => c.GetModulePermissionConnect()).Concat(ModuleExtensions.GetFreePermissionsConnect()).ToList();

            if (IsExpired(ApplicationId.Connect) && !isOwner)
            {
                modulePermissionsConnect = modulePermissionsConnect.Where(c => c.isView()).ToList();
            }
            else if (!isOwner && GetMaxUser(ApplicationId.Connect) == 1)
            {
                modulePermissionsConnect = modulePermissionsConnect.Where(c => c.isView()).ToList();
            }

            return modulePermissions.Union(modulePermissionsPayroll).Union(modulePermissionsAutoKey).Union(modulePermissionsConnect).ToList();
        }

        /// <summary>
        /// Used by the obsolete constructors. When the Advance subscription has expired, its plan
        /// configuration is rewritten with an empty module list. Owners get BricksFreePackage, plus
        /// the migrate-trial package when the Advance plan's internal name is
        /// "GL_FreeTrial_Migrate". The change is written into the plan object, so every later
        /// reader of that plan sees the reduced modules.
        /// </summary>
        private void SetExpiredModule(ApplicationId appId)
        {
            if (Company.IsAdvance)
            {
                if (IsExpired(appId))
                {
                    if (appId == ApplicationId.Advance)
                    {
                        var advanceSubscription = ProductSubscription.Where(p => p.Plan.Application.Id == (int)ApplicationId.Advance).FirstOrDefault();
                        var packageConfiguration = new PackageConfiguration();
                        if (ProductSubscription != null)
                        {
                            var productSub = ProductSubscription.Where(a => a.Plan.Application.Id == (int)appId).FirstOrDefault();
                            packageConfiguration = ((JToken)productSub.Plan.Configuration).ToObject<PackageConfiguration>();
                            packageConfiguration.Modules = new List<DallaNixModules>();

                            if (isOwner)
                            {
                                packageConfiguration.Modules.Add(DallaNixModules.BricksFreePackage);
                                if (advanceSubscription != null && advanceSubscription.Plan.InternalName == "GL_FreeTrial_Migrate")
                                {
                                    packageConfiguration.Modules.AddRange(new List<DallaNixModules>() {
                                       DallaNixModules.BricksFreeTrialMigratePackage
                                    });
                                }
                            }
                            // Stored back as a JObject because readers cast Configuration to
                            // JToken before converting it.
                            productSub.Plan.Configuration = JObject.FromObject(packageConfiguration);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the owner flag, user, role, permissions, user setting, guid and company list from
        /// the active company-user row and the per-application permission rows. If no active row
        /// exists, nothing is set, and Init continues with User and Role still null.
        /// </summary>
        private void GetCompanyUserFromDB(long companyId, long userId)
        {
            var companyUserCurrent = _companyUserHandler.Find(c => c.UserId == userId && c.CompanyId == companyId && c.IsActive && c.Status == CompanyUserStatus.Active,
                                                              c => c.User, c => c.Company, c => c.Company.CompanyPreferences, c => c.Company.PayrollPreferences, c => c.User.UserPreferences, c => c.Role);

            // All permission rows for the user and company are read once and split by application;
            // only the first row per application is used.
            var companyUserPermissions = _companyUserPermissionHandler.FindList(c => c.UserId == userId && c.CompanyId == companyId).ToList();
            var companyUserPermissionAdvance = companyUserPermissions.Where(a => a.ApplicationId == ApplicationId.Advance).FirstOrDefault();
            var companyUserPermissionPayroll = companyUserPermissions.Where(a => a.ApplicationId == ApplicationId.Payroll).FirstOrDefault();
            var companyUserPermissionAutoKey = companyUserPermissions.Where(a => a.ApplicationId == ApplicationId.AutoKey).FirstOrDefault();
            var companyUserPermissionConnect = companyUserPermissions.Where(a => a.ApplicationId == ApplicationId.Connect).FirstOrDefault();

            if (companyUserCurrent != null)
            {
                isOwner = companyUserCurrent.IsOwner;
                // The profile is built from the loaded user entity rather than fetched from the
                // profile service.
                User = _userService.ToRedisProfile(companyUserCurrent.User);
                Role = companyUserCurrent.Role;
                Permissions = new Dictionary<ApplicationId, string>();

                // Missing permission rows become "0", which HasPermission reads as "use the role's
                // string".
                Permissions[ApplicationId.Advance] = companyUserPermissionAdvance != null ? companyUserPermissionAdvance.Permission : "0";
                Permissions[ApplicationId.Payroll] = companyUserPermissionPayroll != null ? companyUserPermissionPayroll.Permission : "0";
                Permissions[ApplicationId.AutoKey] = companyUserPermissionAutoKey != null ? companyUserPermissionAutoKey.Permission : "0";
                Permissions[ApplicationId.Connect] = companyUserPermissionConnect != null ? companyUserPermissionConnect.Permission : "0";
                UserSetting = _userService.GetUserSetting(companyId, userId);

                Guid = companyUserCurrent.Guid;
                CompanyList = User.CompanyList;
            }
        }
        #endregion Function
    }
}
