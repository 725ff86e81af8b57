using UnityEngine;
using Utility;

namespace GameNormal
{
    /// <summary>
    /// 我方卡池畫面：格位（targetCardPool）、選卡層與卡片建立動畫（UserCreateCardCharacter）
    /// </summary>
    public class CanvasUserCardPool : MonoBehaviour
    {
        public TargetCardPoolCharacter TargetPool;
        public UserCreateCardCharacter CreateCard;
        public SelectCardCharacter SelectCard;

        /// <summary>
        /// 目前選取的格位（-1 為未選）
        /// </summary>
        public int SelectedIndex { get; private set; } = -1;

        /// <summary>
        /// 以 index 格的屬性標示同色卡；isSelect 時同時記為選取的格位
        /// </summary>
        public void SetSameCardColor(int index, bool isSelect)
        {
            TargetPool.SetSameCardColor(index);
            if (isSelect)
            {
                SelectedIndex = index;
            }
        }
    }
}
