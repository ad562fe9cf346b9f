/*
 * Describes one company in a user's company list: names, branch, logo, role, flags and
 * per-application permissions. The Obsolete attributes point callers to the ApplicationPermission
 * entries for advance permissions and expiration dates.
 */
using System;

namespace Dallanix
{
    public class CompanyListViewModel
    {
        public long Company_Id { get; set; }
        public string Company_NameLocal { get; set; }
        public string Company_NameForeign { get; set; }
        public string Company_BranchLocal { get; set; }
        public string Company_BranchForeign { get; set; }
        public DateTime? Company_CreatedOn { get; set; }
        public string Company_Logo { get; set; }
        public long Company_RoleId { get; set; }
        public string Company_Role { get; set; }
        public long Company_RolePermission { get; set; }
        [Obsolete("use Permission in ApplicationPermission.Permission instead")]
        public string Company_RolePermissionAdvance { get; set; }
        public bool SignupDone { get; set; }
        public bool isUse { get; set; }
        public bool isOwner { get; set; }
        public bool isAdvance { get; set; }
        public bool isDefault { get; set; }
        /// <summary>
        /// CompanyExtendLogic sets this to false for the current company when a live extension
        /// exists, even if the subscription has expired.
        /// </summary>
        public bool isExpired { get; set; }
        [Obsolete("use ExpirationDate in ApplicationPermission.ExpirationDate instead")]
        public DateTime ExpirationDate { get; set; }
        public Guid Guid { get; set; }
        public Data.MongoDocumentModels.UserSetting UserSetting { get; set; }
        public string SupportCode { get; set; }
        /// <summary>
        /// Each entry carries its own permission text and expiration date, which the obsolete
        /// members above direct callers to use.
        /// </summary>
        public System.Collections.Generic.List<ApplicationPermission> ApplicationPermission { get; set; }
    }

    public class ApplicationPermission
    {
        public int Application { get; set; }
        public string Permission { get; set; }
        public DateTime ExpirationDate { get; set; }
    }
}
