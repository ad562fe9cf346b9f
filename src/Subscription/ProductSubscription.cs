/*
 * Holds one product subscription record: its dates, payment and withholding-tax amounts, status,
 * and the plan and upgrade package it points to. Every member is virtual, so a subclass can
 * override any of them.
 */
using System;

namespace Dallanix.Subscription 
{
    public class ProductSubscription
	{
        public virtual long Id { get; set; }
        /// <summary>
        /// Nullable, so a subscription may have no bundle at all.
        /// </summary>
        public virtual int? BundleId { get; set; }
        public virtual int Quantity { get; set; }
        public virtual DateTime TransactionDate { get; set; }
        public virtual DateTime ExpirationDate { get; set; }
        public virtual DateTime CreatedOn { get; set; }
        public virtual decimal WithHoldingTaxAmount { get; set; }
        public virtual decimal PaymentAmount { get; set; }
        public virtual PackageStatus PackageStatus { get; set; }
        public virtual bool IsFreetrial { get; set; }
        public virtual string Remark { get; set; }
        public virtual bool IsWithHoldingTax { get; set; }
        public virtual int CarryDays { get; set; }
        public virtual int PeriodType { get; set; }
        public virtual int Type { get; set; }

        public virtual Plan Plan { get; set; }
        /// <summary>
        /// Fully qualified to name the type in the root Dallanix namespace.
        /// </summary>
        public virtual Dallanix.UpgradePackage UpgradePackage { get; set; }
    }

    /// <summary>
    /// Wraps just the Plan reference, with no other subscription field.
    /// </summary>
    public class ProductSubscriptionPlan
    {
        public virtual Plan Plan { get; set; }
    }
}
