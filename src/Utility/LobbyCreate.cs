using System;
using Utility.Singleton;

namespace Utility
{
    /// <summary>大廳畫面複製（Addressables 實例化）：建好後呼叫 onCreated</summary>
    public class LobbyCreate : Singleton<LobbyCreate>
    {
        public void CloneBattlePass(Action onCreated) { onCreated?.Invoke(); }

        public void ClonePassInstructions(Action onCreated) { onCreated?.Invoke(); }

        public void CloneAdvancedRewardsManage(Action onCreated) { onCreated?.Invoke(); }

        public void CloneTiroFrame(Action onCreated) { onCreated?.Invoke(); }
    }
}
