/*
 * Editor-created asset holding an array of award entries, each tying an award ID and name to an
 * icon sprite and a prize category.
 */
using UnityEngine;

namespace Utility
{
    [System.Serializable]
    public class AwardItem
    {
        public int AwardID;   
        public string ID_NAME;
        public Sprite ICON;
        public PrizeType.PrizeTypeCategory PrizeTypeCategory;
    }

    [CreateAssetMenu(fileName = "AwardObject", menuName = "ScriptableObject/Award", order = 1)]
    public class AwardObject : ScriptableObject
    {
        public AwardItem[] m_Data;
    }
}
