/*
 * Holds data types used by the profile code: referrer tracking fields attached to a
 * CompanyProfile, a JSON contract resolver that drops named properties, a subscription with
 * upgrade flags, and the user profile. Apart from the resolver, these types carry data only.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Dallanix
{
    public class ReferrerMapping
    {
        public string ReferrerUrl { get; set; }
        public string ReferrerUrlQuery { get; set; }
        public string Source { get; set; }
        public string Medium { get; set; }
        public string Campaign { get; set; }
        public string Content { get; set; }
        public string Ref { get; set; }
        public string Pc { get; set; }
        public DateTime CreatedOn { get; set; }
        public long CompanyId { get; set; }

        public bool IsPaid { get; set; }
    }

    /// <summary>
    /// Drops every property whose JSON name is in the list, on every type this resolver serializes.
    /// Matching is by name only, so a property named "Role" is dropped on any type, including
    /// UserProfile.
    /// </summary>
    public class CompanyContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
    {
        protected override System.Collections.Generic.IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            System.Collections.Generic.IList<Newtonsoft.Json.Serialization.JsonProperty> props =
                                   base.CreateProperties(type, memberSerialization);
            System.Collections.Generic.List<string> ignoreList = new System.Collections.Generic.List<string>
            {
                "UserCompanyType",
                "UserLogoType",
                "ProductList",
                "ProductCategory",
                "ExpenseCategory",
                "ExpenseVendor",
                "CompanyUser",
                "Gallery",
                "Role",
                "Media",
                "ProductUnit",
                "ProductInventory",
                "Invoice",
                "CompanyInvoice",
                "Contact",
                "Quotation",
                "BillingNote",
                "PurchaseOrder",
                "ExpenseList",
                "WithholdingTax",
                "Purchase",
                "StockOnHand",
                "BankAccount",
                "CompanyTag",
                "ReconciledDocument",
                "DocumentReference",
                "CreditNote",
                "DebitNote",
                "Receipt",

                "PushPay",
                "UserClaimVerification",
                "Employee",
                "Payroll"
            };

            // Matching is exact and case-sensitive, so "Invoice" is removed but "Invoices" is
            // kept.
            props = props.Where(p => !ignoreList.Contains(p.PropertyName)).ToList();

            return props;
        }
    }

    /// <summary>
    /// Adds the upgrade flags to a company subscription record.
    /// </summary>
    public class CompanySubscriptionPackage : Data.CompanySubscription
    {
        public UpgradePackage UpgradePackage { get; set; }
    }

    public class UpgradePackage
    {
        /// <summary>
        /// Sets all three flags to false, which matches the bool default.
        /// </summary>
        public UpgradePackage()
        {
            isCanUpgradePackage = false;
            isSubscribed = false;
            isAisPackage = false;
        }

        public bool isCanUpgradePackage { get; set; }
        public bool isSubscribed { get; set; }
        public bool isAisPackage { get; set; }
    }

    /// <summary>
    /// Lambda's user-profile call is read into this type. CompanyExtendLogic changes CompanyList in
    /// place to clear the expired flag for CurrentCompanyId when a live extension exists for that
    /// company.
    /// </summary>
    public class UserProfile
    {
        public virtual long Id { get; set; }
        public virtual string FirstName { get; set; }
        public virtual string LastName { get; set; }
        public virtual string UserName { get; set; }
        public virtual string Email { get; set; }
        public virtual string Mobile { get; set; }
        public virtual DateTime CreatedOn { get; set; }
        public virtual bool IsNewly { get; set; }
        public virtual bool SignupDone { get; set; }
        public virtual bool SettingsInitiated { get; set; }
        public virtual bool VatRate { get; set; }
        public virtual long RoleId { get; set; }
        public virtual string Role { get; set; }
        public virtual long RolePermission { get; set; }
        public virtual string RolePermissionAdvance { get; set; }
        public virtual long CurrentCompanyId { get; set; }
        public virtual long[] CompanyIds { get; set; }
        public virtual string SignUpDate { get; set; }
        public virtual CompanyListViewModel[] CompanyList { get; set; }
        public virtual string SignatureUrl { get; set; }
        public virtual string Language { get; set; }
        public virtual string RubberStampUrl { get; set; }
        public virtual string ReferralCode { get; set; }
        public virtual bool IsReadOnly { get; set; }
        public virtual bool IsConfirm { get; set; }
        public virtual string FreshChatRestoreId { get; set; }
        public virtual string AdvanceFreshChatRestoreId { get; set; }
    }
}
