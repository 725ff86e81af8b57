/*
 * Holds constant category labels for telling exchange categories apart.
 */
namespace Utility
{
    public class ExchangeCategoryType
    {
        public const string Etherworks = "乙太工坊";

        public const string SP1 = "SP1";

        public const string SocietiesShop = "社團商店";
    }
}
