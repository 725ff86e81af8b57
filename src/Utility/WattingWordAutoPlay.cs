/*
 * Starts the WattingWordMGR animation whenever this object becomes active and resets it when it
 * becomes inactive.
 */
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 等待畫面顯示時播放等待字波浪，隱藏時停止（掛在 CanvasWatting 畫面的字列上）
    /// </summary>
    [RequireComponent(typeof(WattingWordMGR))]
    public class WattingWordAutoPlay : MonoBehaviour
    {
        private WattingWordMGR _words;

        private void OnEnable()
        {
            if (_words == null)
            {
                _words = GetComponent<WattingWordMGR>();
            }
            // The component is fetched once, but Init runs on every enable, so each showing starts
            // from a fresh setup.
            _words.Init();
            _words.Play();
        }

        private void OnDisable()
        {
            _words.Reset();
        }
    }
}
