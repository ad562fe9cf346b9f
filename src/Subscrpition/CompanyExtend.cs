/*
 * Plain property holder linking a company id to a campaign and a plan, with module numbers, status
 * flags and dates; it has no logic of its own.
 */
using System;

namespace Dallanix.Subscrpition
{
    public class CompanyExtend
    {
        public Int64 Id { get; set; }
        public Int64 CampaignId { get; set; }
        public string CampaignName { get; set; }
        public Int64 CompanyId { get; set; }
        public Int64 PlanId { get; set; }
        /// <summary>
        /// No default is assigned, so this stays null until a caller sets it.
        /// </summary>
        public int[] Modules { get; set; }
        public int Type { get; set; }
        public string Remark { get; set; }
        public bool IsDelete { get; set; }
        public bool IsActive { get; set; }
        public bool IsPurchase { get; set; }
        /// <summary>
        /// Nullable, unlike the other dates, so it can stay unset; nothing here ties it to
        /// IsPurchase.
        /// </summary>
        public DateTime? PurchasedDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
    }
}
