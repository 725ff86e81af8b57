/*
 * Pops up a pass-ticket experience tip for each PassTicket FastTipEvent and hides it 2.5 seconds
 * later; other event types are ignored. It subscribes in Awake and unsubscribes in OnDestroy, so
 * it listens only while its object exists.
 */
using UnityEngine;
using UnityEngine.UI;
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 快速提示畫面：通行證經驗（今日進度或已滿、等級、加成），顯示一段時間後隱藏
    /// </summary>
    public class CanvasFastTip : MonoBehaviour, IEventListener<FastTipEvent>
    {
        private const float ShowSeconds = 2.5f;
        [SerializeField] private GameObject _objPassTicket;
        [SerializeField] private Text _txtExp;
        [SerializeField] private Text _txtLevel;
        [SerializeField] private Text _txtBonus;

        private void Awake()
        {
            _objPassTicket.SetActive(false);
            EventMGR.Subscribe<FastTipEvent>(this);
        }

        private void OnDestroy()
        {
            EventMGR.UnSubscribe<FastTipEvent>(this);
        }

        public void OnEventTrigger(FastTipEvent events)
        {
            if (events.Type != FastTipEventType.PassTicket) return;
            _txtExp.text = events.Text;
            _txtLevel.text = "Lv." + events.Level;
            // 加成倍率大於 1 才顯示（例：x1.5）
            _txtBonus.gameObject.SetActive(events.Bonus > 0f);
            // Formats the bonus with up to two decimals, so 1.5 gives "x1.5" and 2 gives "x2".
            _txtBonus.text = "x" + events.Bonus.ToString("0.##");
            _objPassTicket.SetActive(true);
            // Cancelling the pending Hide restarts the timer. A second tip arriving within 2.5 s
            // therefore stays up a full 2.5 s from its own arrival.
            CancelInvoke(nameof(Hide));
            Invoke(nameof(Hide), ShowSeconds);
        }

        private void Hide()
        {
            _objPassTicket.SetActive(false);
        }
    }
}
