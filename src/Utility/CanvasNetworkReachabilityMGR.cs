/*
 * Polls Application.internetReachability about once a second and shows the warning panel while it
 * reports NotReachable.
 */
using UnityEngine;
using Utility.Other;

namespace Utility
{
    /// <summary>
    /// 網路狀態提示：每秒檢查一次，無網路時顯示提示面板，恢復後收起。
    /// 畫面根節點常駐（才能持續檢查），只切換提示面板。
    /// </summary>
    public class CanvasNetworkReachabilityMGR : BaseUIController
    {
        private const float CheckInterval = 1f;

        private GameObject _imgNetwork;
        private float _timer;

        public bool IsReachable { get; private set; } = true;

        protected override void InitializeUI()
        {
            base.InitializeUI();
            _imgNetwork = Utilities.Select(RootTransformCache, transform, "img_Network");
        }

        protected override void InitializeData()
        {
            base.InitializeData();
            _imgNetwork.SetActive(false);
        }

        private void Update()
        {
            // Unscaled time keeps the check running while timeScale is 0. Because _timer starts at
            // 0, the first Update checks immediately.
            _timer -= Time.unscaledDeltaTime;
            if (_timer > 0f) return;
            _timer = CheckInterval;
            IsReachable = Application.internetReachability != NetworkReachability.NotReachable;
            // The panel must be active exactly when the network is unreachable. It is toggled only
            // when its active state equals IsReachable, which means it is out of date.
            if (_imgNetwork.activeSelf == IsReachable)
                _imgNetwork.SetActive(!IsReachable);
        }
    }
}
