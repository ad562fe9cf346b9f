/*
 * Relational entities that DallanixContext maps to PostgreSQL: a company with its preferences and
 * package purchases, users linked to companies through membership rows that carry a role, and
 * permission strings kept per role and per user. Related rows fill a navigation only when a
 * DataHandler query names its path as an include, since nothing here loads them otherwise.
 */
using System;
using System.Collections.Generic;

namespace Dallanix.Data
{
    public class Company
    {
        /// <summary>
        /// Also the key of the company's CompanyPreferences and PayrollPreferences, whose Id
        /// doubles as their foreign key.
        /// </summary>
        public virtual long Id { get; set; }
        public virtual string NameLocal { get; set; }
        public virtual string NameForeign { get; set; }
        public virtual string Branch { get; set; }
        public virtual string BranchForeign { get; set; }
        public virtual string LogoImage { get; set; }
        public virtual string SupportCode { get; set; }
        public virtual bool IsActive { get; set; }
        /// <summary>
        /// Splits Advance companies from classic ones; only classic companies buy packages through
        /// CompanySubscription.
        /// </summary>
        public virtual bool IsAdvance { get; set; }
        public virtual bool IsRegistered { get; set; }
        public virtual CompanyPreferences CompanyPreferences { get; set; }
        public virtual PayrollPreferences PayrollPreferences { get; set; }
        /// <summary>
        /// Every purchase row of the company, filled only when included.
        /// </summary>
        public virtual ICollection<CompanySubscription> CompanySubscription { get; set; }
    }

    /// <summary>
    /// Document settings of a company; its Id is the company's.
    /// </summary>
    public class CompanyPreferences
    {
        /// <summary>
        /// Equal to the owning Company's Id, so a company has at most one preferences row.
        /// </summary>
        public virtual long Id { get; set; }
        public virtual string Remarks { get; set; }
        public virtual string InvoiceTitleTH { get; set; }
        public virtual string InvoiceTitleEN { get; set; }
        public virtual string BillingNoteTitleTH { get; set; }
        public virtual string BillingNoteTitleEN { get; set; }
        public virtual string ExpenseTitleTH { get; set; }
        public virtual string ExpenseTitleEN { get; set; }
        public virtual string WithHoldingTaxTitleTH { get; set; }
        public virtual string WithHoldingTaxTitleEN { get; set; }
        public virtual string CashInvoiceTitleTH { get; set; }
        public virtual string CashInvoiceTitleEN { get; set; }
    }

    /// <summary>
    /// Payroll settings of a company; its Id is the company's.
    /// </summary>
    public class PayrollPreferences
    {
        /// <summary>
        /// Equal to the owning Company's Id, as with CompanyPreferences.
        /// </summary>
        public virtual long Id { get; set; }
    }

    /// <summary>
    /// A classic company's package purchase.
    /// </summary>
    public class CompanySubscription
    {
        public virtual long Id { get; set; }
        /// <summary>
        /// Paired with the Company navigation by the EF naming convention.
        /// </summary>
        public virtual long CompanyId { get; set; }
        public virtual Company Company { get; set; }
        public virtual User User { get; set; }
        /// <summary>
        /// The foreign key to PackageList is configured explicitly in DallanixContext, since this
        /// name does not follow the convention.
        /// </summary>
        public virtual int PackageId { get; set; }
        public virtual PackageList PackageList { get; set; }
        /// <summary>
        /// PackageStatus starts at 1, so a stored 0 matches no named status.
        /// </summary>
        public virtual PackageStatus PackageStatus { get; set; }
        /// <summary>
        /// PackageLevel and PeriodType declare no members, so every stored value is unnamed.
        /// </summary>
        public virtual PackageLevel PackageLevel { get; set; }
        public virtual PeriodType PeriodType { get; set; }
        public virtual int Type { get; set; }
        public virtual string AddOn { get; set; }
        public virtual long? CouponId { get; set; }
        public virtual bool IsWithheld { get; set; }
        public virtual decimal Withheld { get; set; }
        public virtual decimal Value { get; set; }
        public virtual string TransactionId { get; set; }
        public virtual DateTime TransactionDate { get; set; }
        /// <summary>
        /// Stored as a timestamp without time zone and read back as local time.
        /// </summary>
        public virtual DateTime ExpirationDate { get; set; }
        public virtual DateTime CreatedOn { get; set; }
        public virtual DateTime ModifiedOn { get; set; }
        public virtual string Remarks { get; set; }
        public virtual int Quantity { get; set; }
        public virtual int Days { get; set; }
        public virtual int PackageDays { get; set; }
        public virtual int CarryDays { get; set; }
        public virtual string InternalFile { get; set; }
        public virtual long? InvoiceId { get; set; }
        public virtual bool IsRequestInvoice { get; set; }
        public virtual string PaidBy { get; set; }
        public virtual string PaymentChannel { get; set; }
        public virtual decimal? PaySlipImageAmount { get; set; }
        public virtual string PaySlipImageContact { get; set; }
        public virtual DateTime? PaySlipImageDate { get; set; }
        public virtual string PaySlipImageTime { get; set; }
    }

    /// <summary>
    /// A classic package; Configuration holds the package settings as JSON text.
    /// </summary>
    public class PackageList
    {
        public virtual int Id { get; set; }
        public virtual string PackageName { get; set; }
        public virtual string DisplayNameEN { get; set; }
        public virtual string DisplayNameTH { get; set; }
        /// <summary>
        /// JSON text, not a structured column.
        /// </summary>
        public virtual string Configuration { get; set; }
    }

    /// <summary>
    /// A user's membership of a company, with the role held there.
    /// </summary>
    public class CompanyUser
    {
        public virtual long Id { get; set; }
        public virtual long UserId { get; set; }
        public virtual User User { get; set; }
        public virtual long CompanyId { get; set; }
        public virtual Company Company { get; set; }
        /// <summary>
        /// Nullable, so a membership may have no role; Role is then null.
        /// </summary>
        public virtual long? RoleId { get; set; }
        public virtual Role Role { get; set; }
        /// <summary>
        /// Active, with value 1, is the only named status.
        /// </summary>
        public virtual CompanyUserStatus Status { get; set; }
        public virtual bool IsActive { get; set; }
        public virtual bool LockoutEnabled { get; set; }
        public virtual bool IsDefault { get; set; }
        public virtual bool IsOwner { get; set; }
        public virtual Guid Guid { get; set; }
        public virtual DateTime Createdon { get; set; }
        public virtual DateTime SignupDate { get; set; }
    }

    public class User
    {
        public virtual long Id { get; set; }
        public virtual string UserName { get; set; }
        public virtual string Email { get; set; }
        public virtual bool EmailConfirmed { get; set; }
        public virtual string Firstname { get; set; }
        public virtual string Lastname { get; set; }
        public virtual string Mobile { get; set; }
        public virtual string SecurityStamp { get; set; }
        public virtual string ReferralCode { get; set; }
        /// <summary>
        /// An int here, unlike the bool IsActive on Company and CompanyUser.
        /// </summary>
        public virtual int IsActive { get; set; }
        public virtual bool IsReadOnly { get; set; }
        public virtual DateTime Createdon { get; set; }
        public virtual UserPreferences UserPreferences { get; set; }
        public virtual ICollection<CompanyUser> CompanyUser { get; set; }
    }

    /// <summary>
    /// A user's own settings; its Id is the user's.
    /// </summary>
    public class UserPreferences
    {
        /// <summary>
        /// Equal to the owning User's Id, so a user has at most one preferences row.
        /// </summary>
        public virtual long Id { get; set; }
        public virtual string Language { get; set; }
        public virtual string SignatureUrl { get; set; }
        public virtual string RubberStampUrl { get; set; }
    }

    /// <summary>
    /// A role; each permission string holds one character per permission enum value, "1" granting it.
    /// </summary>
    public class Role
    {
        public virtual long Id { get; set; }
        public virtual string Name { get; set; }
        /// <summary>
        /// A number, kept alongside the per-application permission strings.
        /// </summary>
        public virtual long Permission { get; set; }
        /// <summary>
        /// The character at a ModulePermissionAdvance value's index decides that permission: for
        /// example, "1" at index 0 grants expense_READ and "1" at index 15 grants receipt_READ,
        /// since the expense block holds 15 values.
        /// </summary>
        public virtual string PermissionAdvance { get; set; }
        public virtual string PermissionPayroll { get; set; }
        public virtual string PermissionAutoKey { get; set; }
        /// <summary>
        /// Four characters by ModulePermissionConnect: "1010" grants contact_READ and receipt_READ.
        /// </summary>
        public virtual string PermissionConnect { get; set; }
    }

    /// <summary>
    /// A user's own permission string for one application of one company, merged over the role's.
    /// </summary>
    public class CompanyUserPermission
    {
        public virtual long Id { get; set; }
        public virtual long UserId { get; set; }
        public virtual long CompanyId { get; set; }
        /// <summary>
        /// Account and Advance share the value 1, so a row with 1 serves both.
        /// </summary>
        public virtual ApplicationId ApplicationId { get; set; }
        /// <summary>
        /// Laid out like the role's string for the same application, one character per enum value.
        /// </summary>
        public virtual string Permission { get; set; }
    }
}

namespace Dallanix.Data.Models
{
    public class CompanyMigrations
    {
        public virtual long Id { get; set; }
        public virtual long CompanyId { get; set; }
        public virtual bool IsDelete { get; set; }
        /// <summary>
        /// Like the other dates, stored as a timestamp without time zone.
        /// </summary>
        public virtual DateTime ModifiedOn { get; set; }
    }
}
