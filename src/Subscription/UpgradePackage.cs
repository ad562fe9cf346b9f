/*
 * Plain data holder with three settable boolean flags, all defaulting to false, and no logic.
 */
namespace Dallanix.Subscription
{
    public class UpgradePackage
    {
        public bool isCanUpgradePackage { get; set; }
        public bool isSubscribed { get; set; }
        public bool isAisPackage { get; set; }
    }
}
