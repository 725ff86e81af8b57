using Lobby;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 大廳模組管理器：大廳的服務與畫面登記到 LobbyServiceLocator。
    /// </summary>
    public class LobbyMGR : MonoBehaviour, IGameService
    {
        private void Start()
        {
            // 社團
            var packets = MonoSingleton<BaseServiceLocator>.Inst.GetService<BaseService.BaseServicePacketHandler>();
            packets.Register(ClientSend.ClubWeekBossPrizeRecord, new SocietiesWeekBossPrizeRecordComment());
            packets.Register(ClientSend.ClubWeekBossRank, new SocietiesWeekBossRankComment());
            packets.Register(ClubRaceGroupResultComment.Target, new ClubRaceGroupResultComment());
            LobbyServiceLocator.Inst.RegisterMono<CanvasSocietiesMilestone>(null);
            LobbyServiceLocator.Inst.RegisterMono<CanvasSocietiesTip>(null);
        }
    }
}
