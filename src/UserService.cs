/*
 * Builds, caches and clears per-user profiles, and maps module groups to permission names.
 * UserService assembles a UserProfile from a user's active memberships, their roles, per-company
 * permission overrides and subscription expiry. GetProfile reads the cached JSON under
 * User:{id}:profile from the primary Redis, tries the replica only when the primary throws, and
 * otherwise asks the subscription service to generate a fresh profile. DeleteProfile and
 * DeleteAllUserProfileInCompany remove keys from the primary only, so a later GetProfile finds
 * nothing there and regenerates. ModuleExtensions holds string tests and merges for permission
 * text, plus fixed tables of permission names per module group and of permissions listed as free.
 */
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Data.MongoDocumentModels;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Newtonsoft.Json;
using Dallanix.Data.Models.Mongo;
using Newtonsoft.Json.Linq;

namespace Dallanix
{
    /// <summary>
    /// Fields are set only in the constructor and no per-call state is kept, so one instance can
    /// serve many users. Each method runs its own queries and gets its Redis database through the
    /// static RedisService or RedisReplicaService.
    /// </summary>
    public class UserService
    {
        private IDataHandler<PackageList> _packageHandler;
   
        private IDataHandler<CompanyUser> _companyUserHandler;
        private IDataHandler<User> _userHandler;
        private IDataHandler<CompanyUserPermission> _companyUserPermissionHandler;

        /// <summary>
        /// Source of per-company settings; GetUserSetting calls SetDefaultSettings on it when
        /// FindSettings finds none.
        /// </summary>
        private UserSettingMongoDataHandler _userSettingMongoDataHandler;
        /// <summary>
        /// Source of the chat restore ids copied into the profile; a missing log maps to empty
        /// strings.
        /// </summary>
        private UserLogMongoHandler _userLogHandler;
        /// <summary>
        /// Supplies product subscriptions for advance companies and the generated profile that
        /// SetProfile returns.
        /// </summary>
        private LambdaSubscriptionService _subscriptionService;
        /// <summary>
        /// Dependencies are stored as given with no null checks, so a missing one fails only when a
        /// method that uses it runs.
        /// </summary>
        public UserService(IDataHandler<PackageList> packageHandler,
            IDataHandler<User> userHandler,
            IDataHandler<CompanyUser> companyUserHandler,
            IDataHandler<CompanyUserPermission> companyUserPermissionHandler,
            UserSettingMongoDataHandler userSettingMongoDataHandler,
            UserLogMongoHandler userLogHandler,
            LambdaSubscriptionService subscriptionService)
        {
            this._packageHandler = packageHandler;         
            this._userHandler = userHandler;
            this._companyUserHandler = companyUserHandler;
            this._userSettingMongoDataHandler = userSettingMongoDataHandler;
            this._userLogHandler = userLogHandler;
            _subscriptionService = subscriptionService;
            this._companyUserPermissionHandler = companyUserPermissionHandler;
        }
        /// <summary>
        /// Builds the profile without touching Redis. It runs one query for memberships, one for
        /// all of the user's permission overrides, then one settings lookup per membership and one
        /// subscription lookup per advance company. Expects each membership to have RoleId and Role
        /// set and the user to have a SecurityStamp, because the code reads .Value, .Name and
        /// .Contains on them directly.
        /// </summary>
        public virtual UserProfile ToRedisProfile(User _user)
        {
            // Only active, non-locked-out memberships with Active status count. The trailing
            // expressions name Company, Company.CompanySubscription and Role, which the loop below
            // reads from each row.
            List<CompanyUser> _companyUsers = _companyUserHandler.FindList(cu => cu.UserId == _user.Id && cu.IsActive
                 && cu.Status == CompanyUserStatus.Active && !cu.LockoutEnabled, cu => cu.Company, cu => cu.Company.CompanySubscription, cu => cu.Role).ToList();

            // The current company is the first default membership whose company is not advance, so
            // an advance company is never chosen even when marked default. With no match, every
            // role field of the profile falls back to 0 or empty and isUse stays false for all
            // companies.
            var companyDefault = _companyUsers.Where(x => x.IsDefault && !x.Company.IsAdvance).FirstOrDefault();

           
            // Loaded once for the user and filtered in memory for each company below, rather than
            // queried inside the loop.
            var companyUserPermissions = _companyUserPermissionHandler.FindList(a => a.UserId == _user.Id).ToList();
            var _company = new List<CompanyListViewModel>();
            foreach (var companyItem in _companyUsers)
            {
                // Takes the first Account-application override for this company. A null result, an
                // empty string or the value "0" leaves the role's own PermissionAdvance in place.
                var companyUserPermissionAcc = companyUserPermissions.Where(a => a.ApplicationId == ApplicationId.Account && a.CompanyId == companyItem.CompanyId).FirstOrDefault();
                var companyUserPermissionPayroll = companyUserPermissions.Where(a => a.ApplicationId == ApplicationId.Payroll && a.CompanyId == companyItem.CompanyId).FirstOrDefault();

                // When an override exists, its characters win and MergePermission pads it from the
                // role string, so modules the role adds past the override's length are still
                // granted. Logo becomes a relative path, e.g. company 7 with file a.png gives
                // 7/images/thumbs/a.png, or empty when the file name is blank. GetUserSetting runs
                // once per membership and may fall through to SetDefaultSettings.
                var _companyForResponse = new CompanyListViewModel
                {
                    Company_Id = companyItem.CompanyId,
                    Company_NameForeign = companyItem.Company.NameForeign,
                    Company_NameLocal = companyItem.Company.NameLocal,
                    Company_BranchForeign = companyItem.Company.BranchForeign,
                    Company_BranchLocal = companyItem.Company.Branch,
                    Company_Logo = string.IsNullOrWhiteSpace(companyItem.Company.LogoImage) ? "" :
                        (companyItem.CompanyId.ToString() + "/images/thumbs/" + companyItem.Company.LogoImage),
                    Company_RoleId = companyItem.RoleId.Value,
                    Company_Role = companyItem.Role.Name,
                    Company_RolePermissionAdvance = (companyUserPermissionAcc != null && !string.IsNullOrEmpty(companyUserPermissionAcc.Permission) && companyUserPermissionAcc.Permission != "0") ? companyUserPermissionAcc.Permission.MergePermission(companyItem.Role.PermissionAdvance) : companyItem.Role.PermissionAdvance,
                    Company_RolePermission = companyItem.Role.Permission,
                    Company_CreatedOn = companyItem.Createdon,
                    SignupDone = companyItem.Company.IsRegistered,
                    isUse = companyDefault != null && companyDefault.CompanyId == companyItem.CompanyId,
                    isOwner = companyItem.IsOwner,
                    UserSetting = GetUserSetting(companyItem.CompanyId, _user.Id),
                    Guid = companyItem.Guid,
                    isAdvance = companyItem.Company.IsAdvance,
                    isDefault = companyItem.IsDefault,
                    SupportCode = companyItem.Company.SupportCode
                };

                // Advance companies take their expiry from the subscription service; other
                // companies take it from the subscription rows read with the company.
                if (companyItem.Company.IsAdvance)
                {
                    var productSubscription = _subscriptionService.GetSubscription(companyItem.CompanyId);
                    // The highest Id counts as current, not the latest expiration date.
                    var currentProduct = productSubscription.OrderByDescending(o => o.Id).FirstOrDefault();
                    // With no subscription the expiry is today, which the check below treats as
                    // not yet expired.
                    _companyForResponse.ExpirationDate = (currentProduct != null) ? currentProduct.ExpirationDate.Date
                                                                                                : DateTime.Now.Date;

                }
                else
                {
                    // Rows in the EnterprisePayment, ResubscribeRequest or PaymentSendEmail states
                    // are skipped before picking the highest Id, so a row in one of those states
                    // never sets the expiry.
                    var companySubscript = companyItem.Company.CompanySubscription.Where(c => c.PackageStatus != PackageStatus.EnterprisePayment
                   && c.PackageStatus != PackageStatus.ResubscribeRequest && c.PackageStatus != PackageStatus.PaymentSendEmail).OrderByDescending(s => s.Id).FirstOrDefault();
                    _companyForResponse.ExpirationDate = (companySubscript != null) ? companySubscript.ExpirationDate.Date
                                                                                                : DateTime.Now.Date;

                }
                // Only a day strictly after the expiry counts as expired, so a company whose
                // expiry falls today stays unexpired until the next day. The stored flag goes
                // stale as days pass; SetIsExpired recomputes it on a built profile.
                _companyForResponse.isExpired = (DateTime.Now.Date > _companyForResponse.ExpirationDate);
                _company.Add(_companyForResponse);
            }

            // Save user language to redis using default lang 
            // cause user have no company 
            // it will not has user preferences in each company
            _user.UserPreferences = _user.UserPreferences ?? new UserPreferences { Language = "th" };



            // A missing log yields empty chat restore ids instead of a failure.
            var userLog = _userLogHandler.FindUser(_user.Id);
            // CompanyIds lists every membership, advance ones included, while RoleId, Role,
            // RolePermission and SignupDone follow only the current company, and SignupDone is
            // true when there is none. SignUpDate takes the first membership in query order and
            // keeps only its date, because the time part is literal text in the format. IsNewly is
            // true when the security stamp contains the text newly.
            return new UserProfile
            {
                Id = _user.Id,
                CurrentCompanyId = companyDefault == null ? 0L : companyDefault.CompanyId,
                
                CompanyIds = _companyUsers.Count <= 0 ? new long[0] :
              _companyUsers.Select(c => c.CompanyId).ToArray(),
              SignUpDate = _companyUsers.Count <= 0 ? "" : _companyUsers.First().SignupDate.ToString("yyyy-MM-ddT00:00:00.0000000Z"),
                Mobile = _user.Mobile,
                IsNewly = _user.SecurityStamp.Contains("newly"),
                SignupDone = (companyDefault == null || companyDefault.Company.IsRegistered),
                CreatedOn = _user.Createdon,
                FirstName = _user.Firstname,
                LastName = _user.Lastname,
                Email = _user.Email,
                UserName = _user.UserName,
                RoleId = companyDefault == null ? 0L : companyDefault.RoleId.Value,
                Role = companyDefault == null ? "" : companyDefault.Role.Name,
                RolePermission = companyDefault == null ? 0L : companyDefault.Role.Permission,
                SignatureUrl = _user.UserPreferences.SignatureUrl,
                Language = _user.UserPreferences.Language,
                RubberStampUrl = _user.UserPreferences.RubberStampUrl,
                ReferralCode = _user.ReferralCode,
                IsReadOnly = _user.IsReadOnly,
                CompanyList = _company.ToArray(),
                IsConfirm = _user.EmailConfirmed,
                FreshChatRestoreId = userLog != null ? userLog.FreshChatRestoreId : string.Empty,
                AdvanceFreshChatRestoreId = userLog != null ? userLog.AdvanceFreshChatRestoreId : string.Empty,
            };
        }

        /// <summary>
        /// Returns the stored settings for the company and user pair, or the result of
        /// SetDefaultSettings when FindSettings returns null.
        /// </summary>
        public virtual UserSetting GetUserSetting(long companyId, long userId)
        {
            var settings = _userSettingMongoDataHandler.FindSettings(companyId, userId);
            settings = settings == null ? _userSettingMongoDataHandler.SetDefaultSettings(companyId, userId) : settings;
            return settings;
        }

        /// <summary>
        /// Matches only users whose integer IsActive flag equals 1, with CompanyUser and
        /// UserPreferences named for loading.
        /// </summary>
        public virtual User FidUserById(long _userId)
        {
            var _user = _userHandler.Find(u => u.Id == _userId && u.IsActive == 1, u => u.CompanyUser, u => u.UserPreferences);
            return _user;
        }
        /// <summary>
        /// Delegates entirely to the subscription service; no code in this class writes the
        /// generated profile to Redis.
        /// </summary>
        public virtual UserProfile SetProfile(long _userId)
        {
           return _subscriptionService.GenerateUserProfile(_userId);
        }

        /// <summary>
        /// Order matters: the primary is read first and the replica only when the primary throws,
        /// not when it just lacks the key, so a key missing from a reachable primary goes straight
        /// to regeneration. A profile found in either cache is returned as stored, with the
        /// isExpired values from when it was built.
        /// </summary>
        public virtual UserProfile GetProfile(long _userId)
        {
            UserProfile _userProfile = null;
            // For user 42 the key is User:42:profile, the same key that DeleteProfile and
            // DeleteAllUserProfileInCompany remove.
            var _redisKey = "User:" + _userId + ":profile";
            bool IsMasterReadFail = false;

            //try to Read master Redis
            try
            {
                // A value that fails to deserialize also throws here and is handled like a lost
                // connection, which sends the read to the replica.
                RedisValue value = RedisService.Connect().StringGet(_redisKey);
                if (value.HasValue)
                {
                    _userProfile = value.ToString().Deserialize<UserProfile>();
                }

            }
            catch (Exception ex)
            {
                Logger.Write(ex);
                IsMasterReadFail = true;
            }

            //if Master  Fail ,Try to read Replica Redis
            if (IsMasterReadFail)
            {
                try
                {
                    // Replica errors are logged and swallowed, leaving the profile null so that it
                    // is regenerated below.
                    RedisValue value = RedisReplicaService.Connect().StringGet(_redisKey);
                    if (value.HasValue)
                    {
                        _userProfile = value.ToString().Deserialize<UserProfile>();
                    }

                }
                catch (Exception ex)
                {
                    //Write Log
                    Logger.Write(ex);
                }
            }

            //if nothing in Redis, generate the profile
            if (_userProfile == null)
            {
                // Reached on a primary miss, on a primary failure followed by a replica miss, or
                // when both reads fail.
                _userProfile = SetProfile(_userId);
            }
            return _userProfile;
        }
        /// <summary>
        /// Removes the key from the primary only. Returns true only when a key existed and was
        /// deleted, and false when it was absent or Redis threw, in which case the error is logged.
        /// </summary>
        public virtual bool DeleteProfile(long _userId)
        {
            var _isSucceed = false;
            try
            {
                _isSucceed = RedisService.Connect().KeyDelete("User:" + _userId + ":profile");

            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
            return _isSucceed;
        }

        /// <summary>
        /// Clears cached profiles for members that match the same filter ToRedisProfile uses, so
        /// inactive, locked-out or non-Active members keep whatever profile is cached. The
        /// membership query sits outside the try, so a database failure propagates; with no
        /// matching members the loop never runs and the result is false.
        /// </summary>
        public virtual bool DeleteAllUserProfileInCompany(long _companyId)
        {
            var _companyUsers = _companyUserHandler.FindList(cu => cu.CompanyId == _companyId && cu.IsActive
            && cu.Status == CompanyUserStatus.Active && !cu.LockoutEnabled).ToList();
            var _isSucceed = false;
            try
            {
                foreach (var companyUser in _companyUsers)
                {
                    // The result reflects only the last key deleted. A throw stops the loop,
                    // leaving later members' profiles in place, and the result is false.
                    _isSucceed = RedisService.Connect().KeyDelete("User:" + companyUser.UserId + ":profile");
                }
            }
            catch (Exception ex)
            {
                // Keys deleted before the failure stay deleted even though the result is false.
                Logger.Write(ex);
                _isSucceed = false;
            }
            return _isSucceed;
        }
    }






    /// <summary>
    /// Stateless helpers: string tests on permission text, plus lookup tables that rebuild their
    /// dictionary on every call, so each caller gets new lists it can change without affecting
    /// others.
    /// </summary>
    public static class ModuleExtensions
    {
        /// <summary>
        /// Changes the profile's companies in place and returns the same instance for chaining.
        /// Only the date parts are compared, so an expiry of today gives false. CompanyList must
        /// not be null.
        /// </summary>
        public static UserProfile SetIsExpired(this UserProfile userProfile)
        {
            foreach (var item in userProfile.CompanyList)
            {
                item.isExpired = (DateTime.Now.Date > item.ExpirationDate.Date);
            }
            return userProfile;
        }

        /// <summary>
        /// The receiver must not be null, since its Length is read; a null or blank role string
        /// returns the receiver unchanged.
        /// </summary>
        public static string MergePermission(this string permissionAdvance, string rolePermissionAdvance)
        {
            // Example: "110" merged with role "10011" gives "110" + "11" = "11011". An own string
            // at least as long as the role string is kept as it is.
            if (!string.IsNullOrWhiteSpace(rolePermissionAdvance) && rolePermissionAdvance.Length > permissionAdvance.Length)
            {
                // Get permission length
                var diffLengthModuleIds = rolePermissionAdvance.Length - permissionAdvance.Length;

                // get more module permissions
                permissionAdvance += rolePermissionAdvance.Substring(permissionAdvance.Length, diffLengthModuleIds);
            }

            // response after merged
            return permissionAdvance;
        }

        /// <summary>
        /// Case-insensitive substring test, so report_VIEW and member_ViewAndCreate both return
        /// true; a null receiver throws.
        /// </summary>
        public static bool isView(this string modulePermission)
        {
           if ( modulePermission.ToString().ToLower().Contains("view") )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Read-only means no create, update, delete or upload word appears anywhere in the text,
        /// in any case. For example, expense_READ and fixedAsset_Import return true, while
        /// purchaseBilling_Upload and member_ViewAndDelete return false. Export, approve or print
        /// permissions therefore count as read-only.
        /// </summary>
        public static bool isReadOnly(this string modulePermission)
        {
            //IF not have any next permission, user have only view module OR export
            var modulePer = modulePermission.ToString().ToLower();
            if (modulePer.Contains("create"))
            {
                return false;
            }
            else if (modulePer.Contains("update"))
            {
                return false;
            }
            else if (modulePer.Contains("delete"))
            {
                return false;
            }
            else if (modulePer.Contains("upload"))
            {
                return false;
            }
            else 
            {
                return true;
            }
            
        }
        /// <summary>
        /// Maps a module group to the enum member names, as produced by ToString, that belong to
        /// it, e.g. expense_READ; a group with no entry yields an empty list. The Techancial,
        /// Payroll, MasterHrPayroll and LeaveManagement groups use ModulePermissionPayroll names
        /// and repeat the entries of GetModulePermissionPayroll.
        /// </summary>
        public static List<string> GetModulePermission(this DallaNixModules permissionGroup)
        {
            var resModuleId = new Dictionary<DallaNixModules, List<string>>()
            {
                // GroupPermission , List<ModulePermission>()

                { DallaNixModules.ExpensesMonitoring , new List<string>() {
                    ModulePermissionAdvance.expense_READ.ToString(),
                    ModulePermissionAdvance.expense_CREATE.ToString(),
                    ModulePermissionAdvance.expense_UPDATE.ToString(),
                }},
                { DallaNixModules.Receipts , new List<string>() {
                     ModulePermissionAdvance.receipt_READ.ToString(),
                     ModulePermissionAdvance.receipt_CREATE.ToString(),
                }},
                { DallaNixModules.AccountList , new List<string>() {
                     ModulePermissionAdvance.accountList_CREATE.ToString(),
                }},
                { DallaNixModules.Product , new List<string>() {
                     ModulePermissionAdvance.product_CREATE.ToString(),
                }},
                { DallaNixModules.Customer , new List<string>() {
                     ModulePermissionAdvance.customer_CREATE.ToString(),
                }},
                { DallaNixModules.Techancial , new List<string>() {
                    ModulePermissionPayroll.hrm_READ.ToString(),
                    ModulePermissionPayroll.hrm_EDIT.ToString(),
                }},
                { DallaNixModules.Action , new List<string>() {
                    ModulePermissionAdvance.utilityActs_READ.ToString(),
                }},
                { DallaNixModules.Draft , new List<string>() {
                     ModulePermissionAdvance.draft_UPDATE.ToString(),
                }},
                { DallaNixModules.Report , new List<string>() {
                    ModulePermissionAdvance.report_VIEW.ToString(),
                    ModulePermissionAdvance.report_CREATE.ToString(),
                    ModulePermissionAdvance.report_UPDATE.ToString(),
                    ModulePermissionAdvance.report_DELETE.ToString(),
                }},
                { DallaNixModules.Payroll , new List<string>() {
                    ModulePermissionPayroll.ebill_READ.ToString(),
                    ModulePermissionPayroll.ebill_CREATE.ToString(),
                    ModulePermissionPayroll.ebill_UPDATE.ToString(),
                }},
                { DallaNixModules.Member , new List<string>() {
                    ModulePermissionAdvance.member_ViewAndCreate.ToString(),
                    ModulePermissionAdvance.member_ViewAndUpdate.ToString(),
                    ModulePermissionAdvance.member_ViewAndDelete.ToString(),
                }},
                { DallaNixModules.Discount , new List<string>() {
                    ModulePermissionAdvance.discount_View.ToString(),
                }},
                { DallaNixModules.Preferences , new List<string>() {
                    ModulePermissionAdvance.adminmanagement_View.ToString(),
                }},
                { DallaNixModules.PDFEmail , new List<string>() {
                    ModulePermissionAdvance.PDF_Change_view.ToString(),
                }},
                { DallaNixModules.MasterHrPayroll , new List<string>() {
                    ModulePermissionPayroll.master_hr_payroll_READ.ToString(),
                }},
                { DallaNixModules.LeaveManagement , new List<string>() {
                    ModulePermissionPayroll.leaveManagement_READ_ADD.ToString(),
                }},
                { DallaNixModules.AutoDocument , new List<string>() {
                    ModulePermissionAdvance.autoDocument_READ.ToString(),
                }},
                { DallaNixModules.Inventory , new List<string>() {
                    ModulePermissionAdvance.inventory_View.ToString(),
                }},
                { DallaNixModules.BillPayment , new List<string>() {
                    ModulePermissionAdvance.purchaseBilling_Create.ToString(),
                    ModulePermissionAdvance.purchaseBilling_View.ToString(),
                    ModulePermissionAdvance.purchaseBilling_Update.ToString(),
                    ModulePermissionAdvance.purchaseBilling_Delete.ToString(),
                    ModulePermissionAdvance.purchaseBilling_Upload.ToString(),
                    ModulePermissionAdvance.purchaseBilling_ExportExcel.ToString(),
                    ModulePermissionAdvance.purchaseBilling_ExportPdf.ToString(),
                }},
                { DallaNixModules.Banking , new List<string>() {
                    ModulePermissionAdvance.bankReconciliation_View.ToString(),
                    ModulePermissionAdvance.bankReconciliation_Create.ToString(),
                    ModulePermissionAdvance.bankReconciliation_Update.ToString(),
                    ModulePermissionAdvance.bankReconciliation_Delete.ToString(),
                }},
                { DallaNixModules.Customization , new List<string>() {
                    ModulePermissionAdvance.customization_View.ToString(),
                    ModulePermissionAdvance.customization_Create.ToString(),
                    ModulePermissionAdvance.customization_Update.ToString(),
                    ModulePermissionAdvance.customization_Delete.ToString(),
                }},
                { DallaNixModules.AssetsMangement , new List<string>() {
                    ModulePermissionAdvance.fixedAsset_View.ToString(),
                    ModulePermissionAdvance.fixedAsset_Create.ToString(),
                    ModulePermissionAdvance.fixedAsset_Update.ToString(),
                    ModulePermissionAdvance.fixedAsset_Delete.ToString(),
                    ModulePermissionAdvance.fixedAsset_Import.ToString(),
                }},
            };
            // A missing group returns a new empty list, never null.
            return resModuleId.ContainsKey(permissionGroup) ? resModuleId[permissionGroup] : new List<string>();
        }

        /// <summary>
        /// Holds only the groups whose names come from ModulePermissionPayroll; any other group,
        /// including the AutoKey and Connect ones, returns an empty list.
        /// </summary>
        public static List<string> GetModulePermissionPayroll(this DallaNixModules permissionGroup)
        {
            var resModuleId = new Dictionary<DallaNixModules, List<string>>()
            {
                { DallaNixModules.Techancial , new List<string>() {
                    ModulePermissionPayroll.hrm_READ.ToString(),
                    ModulePermissionPayroll.hrm_EDIT.ToString(),
                }},
                { DallaNixModules.Payroll , new List<string>() {
                    ModulePermissionPayroll.ebill_READ.ToString(),
                    ModulePermissionPayroll.ebill_CREATE.ToString(),
                    ModulePermissionPayroll.ebill_UPDATE.ToString(),
                }},
                { DallaNixModules.MasterHrPayroll , new List<string>() {
                    ModulePermissionPayroll.master_hr_payroll_READ.ToString(),
                }},
                { DallaNixModules.LeaveManagement , new List<string>() {
                    ModulePermissionPayroll.leaveManagement_READ_ADD.ToString(),
                }},
            };
            return resModuleId.ContainsKey(permissionGroup) ? resModuleId[permissionGroup] : new List<string>();
        }

        /// <summary>
        /// Only AutoKey has an entry, so every other group returns an empty list.
        /// </summary>
        public static List<string> GetModulePermissionAutoKey(this DallaNixModules permissionGroup)
        {
            var resModuleId = new Dictionary<DallaNixModules, List<string>>()
            {
                { DallaNixModules.AutoKey , new List<string>() {
                    ModulePermissionAutoKey.document_UPLOAD.ToString(),
                    ModulePermissionAutoKey.stamp.ToString(),
                }}
                
            };
            return resModuleId.ContainsKey(permissionGroup) ? resModuleId[permissionGroup] : new List<string>();
        }

        /// <summary>
        /// Covers ConnectContact and ConnectReceipt with one create permission each; any other
        /// group returns an empty list.
        /// </summary>
        public static List<string> GetModulePermissionConnect(this DallaNixModules permissionGroup)
        {
            var resModuleId = new Dictionary<DallaNixModules, List<string>>()
            {
                { DallaNixModules.ConnectContact , new List<string>() {
                    ModulePermissionConnect.contact_CREATE.ToString(),
                }},
                { DallaNixModules.ConnectReceipt , new List<string>() {
                    ModulePermissionConnect.receipt_CREATE.ToString(),
                }},

            };
            return resModuleId.ContainsKey(permissionGroup) ? resModuleId[permissionGroup] : new List<string>();
        }

        /// <summary>
        /// Lists ModulePermissionAdvance names outside the module-group table. For expense,
        /// receipt, customer, product, account list, draft, discount, admin management, PDF and
        /// auto document, the table in GetModulePermission holds some actions and this list holds
        /// others, with no name in both. The list also holds the utilityActs actions other than
        /// READ and the payroll_ members of ModulePermissionAdvance, which are distinct from the
        /// ModulePermissionPayroll names.
        /// </summary>
        public static List<string> GetFreePermissions()
        {
            // return list free permission to get
            return new List<string>() {
                // Utility
                ModulePermissionAdvance.utilityActs_APPROVE.ToString(),
                ModulePermissionAdvance.utilityActs_DELETE.ToString(),
                ModulePermissionAdvance.utilityActs_DUPLICATE.ToString(),
                ModulePermissionAdvance.utilityActs_EXPORT.ToString(),
                ModulePermissionAdvance.utilityActs_SENDEMAIL.ToString(),
                ModulePermissionAdvance.utilityActs_UPDATE.ToString(),
                // Expenses
                ModulePermissionAdvance.expense_DELETE.ToString(),
                ModulePermissionAdvance.expense_APPROVE.ToString(),
                ModulePermissionAdvance.expense_CANCEL.ToString(),
                ModulePermissionAdvance.expense_COPY.ToString(),
                ModulePermissionAdvance.expense_EXPORT.ToString(),
                ModulePermissionAdvance.expense_FILTER.ToString(),
                ModulePermissionAdvance.expense_PRINT.ToString(),
                ModulePermissionAdvance.expense_PROCEED.ToString(),
                ModulePermissionAdvance.expense_DUPLICATE.ToString(),
                ModulePermissionAdvance.expense_SENDEMAIL.ToString(),
                ModulePermissionAdvance.expense_UPLOAD.ToString(),
                ModulePermissionAdvance.expense_IMPORT.ToString(),
                // Receipts
                ModulePermissionAdvance.receipt_DELETE.ToString(),
                ModulePermissionAdvance.receipt_PROCEED.ToString(),
                ModulePermissionAdvance.receipt_CANCEL.ToString(),
                ModulePermissionAdvance.receipt_COPY.ToString(),
                ModulePermissionAdvance.receipt_EXPORT.ToString(),
                ModulePermissionAdvance.receipt_FILTER.ToString(),
                ModulePermissionAdvance.receipt_PRINT.ToString(),
                ModulePermissionAdvance.receipt_UPDATE.ToString(),
                ModulePermissionAdvance.receipt_DUPLICATE.ToString(),
                ModulePermissionAdvance.receipt_SENDEMAIL.ToString(),
                ModulePermissionAdvance.receipt_UPLOAD.ToString(),
                // Cusomter
                ModulePermissionAdvance.customer_READ.ToString(),
                ModulePermissionAdvance.customer_DELETE.ToString(),
                ModulePermissionAdvance.customer_EXPORT.ToString(),
                ModulePermissionAdvance.customer_FILTER.ToString(),
                ModulePermissionAdvance.customer_UPDATE.ToString(),
                // Product
                ModulePermissionAdvance.product_READ.ToString(),
                ModulePermissionAdvance.product_DELETE.ToString(),
                ModulePermissionAdvance.product_EXPORT.ToString(),
                ModulePermissionAdvance.product_FILTER.ToString(),
                ModulePermissionAdvance.product_UPDATE.ToString(),
                // Account List
                ModulePermissionAdvance.accountList_READ.ToString(),
                ModulePermissionAdvance.accountList_DELETE.ToString(),
                ModulePermissionAdvance.accountList_EXPORT.ToString(),
                ModulePermissionAdvance.accountList_FILTER.ToString(),
                ModulePermissionAdvance.accountList_UPDATE.ToString(),
                ModulePermissionAdvance.accountList_IMPORT.ToString(),
                // Draft
                ModulePermissionAdvance.draft_DELETE.ToString(),
                ModulePermissionAdvance.draft_DUPLICATE.ToString(),
                ModulePermissionAdvance.draft_EXPORT.ToString(),
                ModulePermissionAdvance.draft_PROCEED.ToString(),
                ModulePermissionAdvance.draft_FILTER.ToString(),
                ModulePermissionAdvance.draft_PRINT.ToString(),
                ModulePermissionAdvance.draft_SENDEMAIL.ToString(),
                // Payroll
                ModulePermissionAdvance.payroll_READ.ToString(),
                ModulePermissionAdvance.payroll_CREATE.ToString(),
                ModulePermissionAdvance.payroll_EXPORT.ToString(),
                ModulePermissionAdvance.payroll_PRINT.ToString(),
                ModulePermissionAdvance.payroll_UPDATE.ToString(),
                // Discount
                ModulePermissionAdvance.discount_Create.ToString(),
                ModulePermissionAdvance.discount_Update.ToString(),

                // Preferences
                ModulePermissionAdvance.adminmanagement_Create.ToString(),
                ModulePermissionAdvance.adminmanagement_Update.ToString(),
                ModulePermissionAdvance.adminmanagement_Delete.ToString(),

                // PDF EMail
                ModulePermissionAdvance.PDF_Change_update.ToString(),
                ModulePermissionAdvance.PDF_Change_delete.ToString(),

                // AutoDocument
                ModulePermissionAdvance.autoDocument_CREATE.ToString(),
                ModulePermissionAdvance.autoDocument_UPDATE.ToString(),
            };
        }

        /// <summary>
        /// The hrm and ebill actions that the Techancial and Payroll groups do not list, which hold
        /// hrm_READ, hrm_EDIT and the ebill read, create and update names.
        /// </summary>
        public static List<string> GetFreePermissionsPayroll()
        {
            // return list free permission to get
            return new List<string>() {
                ModulePermissionPayroll.hrm_CREATE.ToString(),
                ModulePermissionPayroll.hrm_UPDATE.ToString(),
                ModulePermissionPayroll.hrm_DELETE.ToString(),
                ModulePermissionPayroll.hrm_DOWNLOAD.ToString(),
                ModulePermissionPayroll.hrm_SEND_MAIL.ToString(),
                ModulePermissionPayroll.hrm_UPLOAD.ToString(),
                ModulePermissionPayroll.ebill_PREVIEW.ToString(),
                ModulePermissionPayroll.ebill_UPLOAD.ToString(),
                ModulePermissionPayroll.ebill_DOWNLOAD.ToString()
            };
        }
        /// <summary>
        /// AutoKey actions outside the AutoKey group, which holds document_UPLOAD and stamp;
        /// stamp_READ here is a separate member from stamp.
        /// </summary>
        public static List<string> GetFreePermissionsAutoKey()
        {
            // return list free permission to get
            return new List<string>() {
                ModulePermissionAutoKey.document_DOWNLOAD.ToString(),
                ModulePermissionAutoKey.document_LOG.ToString(),
                ModulePermissionAutoKey.document_DELETE.ToString(),
                ModulePermissionAutoKey.stamp_READ.ToString()
            };
        }

        /// <summary>
        /// Read permissions for the two Connect groups, whose tables hold only the create
        /// permissions.
        /// </summary>
        public static List<string> GetFreePermissionsConnect()
        {
            // return list free permission to get
            return new List<string>() {
                ModulePermissionConnect.contact_READ.ToString(),
                ModulePermissionConnect.receipt_READ.ToString(),
            };
        }
    }
}
