/*
 * Flat serializable record with public fields and no behavior. It holds store and item
 * identifiers, purchase counts and conditions, price values, prize details, reset, start and end
 * times, a buy status and per-platform product codes. [Serializable] lets Unity's serializer and
 * JsonUtility read and write these public fields.
 */
using System;

namespace Lobby
{
    [Serializable]
    public class BeginnerGiftProductInfo
    {
        public int StoreID;
        public string ItemType;
        public int ItemSort;
        public int PurchaseCount;
        public int PurchaseMadeCount;
        public string ResetTimeType;
        public string PurchaseCondition;
        public string PriceUnit;
        public int PriceOffIcon;
        public int ItemPriceShow;
        public int ItemPrice;
        public int PrizeID;
        public int PrizeAmount;
        public string ItemName;
        public int ItemAmount;
        public long ResetTime;
        public int ConditionType;
        public int ConditionTargetID;
        public long StartTime;
        public long EndTime;
        public int BuyStatus;
        public string AndroidProductCode;
        public string IosProductPrd;
        public string IosProductDev;
        public string IosProductQa;
    }
}
