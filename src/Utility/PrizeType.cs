/*
 * Wraps the reward category enum in a class; None is the enum's default value.
 */
namespace Utility
{
    /// <summary>獎勵種類</summary>
    public class PrizeType
    {
        public enum PrizeTypeCategory
        {
            None,
            Item,
            Currency,
            Character,
            Skin,
            ActivityCoin,
        }
    }
}
