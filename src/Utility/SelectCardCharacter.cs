/*
 * Enables child i only when cards has a non-null entry at index i. Children beyond the list's
 * length are hidden, and so is every child when cards is null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 選卡層：子節點依序對應卡池格位，有卡的格位開放選取
    /// </summary>
    public class SelectCardCharacter : MonoBehaviour
    {
        public void OpenSelectStatus(List<CardInfo> cards)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(cards != null && i < cards.Count && cards[i] != null);
            }
        }
    }
}
