/*
 * Shows or hides the selection frame by toggling the active state of its own GameObject, children
 * included.
 */
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 卡片的選取框
    /// </summary>
    public class SelectCardActor : MonoBehaviour
    {
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
