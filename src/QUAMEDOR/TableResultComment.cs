/*
 * Routes the settlement packet. It is first stored as GameData.TableFinishInfo, then the current
 * card game type from CacheData selects one of four result modules. Each module is created once
 * per handler and reused for every packet. Any type not listed falls through to the general
 * ResultModule.
 */
using Newtonsoft.Json.Linq;
using Utility;
using Utility.Singleton;

namespace QUAMEDOR
{
    /// <summary>
    /// 桌子結算 table|result：依對戰模式交給 PvE、排位、社團首領或一般結算流程
    /// </summary>
    public class TableResultComment : IPacketHandler
    {
        private readonly ResultModule _resultModule = new ResultModule();
        private readonly ResultPveModule _resultPveModule = new ResultPveModule();
        private readonly ResultRankModule _resultRankModule = new ResultRankModule();
        private readonly SocietiesResultModule _societiesResultModule = new SocietiesResultModule();

        public void Process(JObject data)
        {
            var info = data.ToObject<TableResult>();
            Singleton<GameData>.Inst.TableFinishInfo = info;
            // The case labels come from three different enums cast to int. If two of those values
            // were equal, the switch would not compile as a duplicate case.
            switch (Singleton<CacheData>.Inst.GetCardGameType())
            {
                case (int)CardGameTypeEnum.MainlandPk:
                case (int)CardGameTypeEnum.CharacterStoryPk:
                    _resultPveModule.Module(info);
                    break;
                case (int)ECardGameType.EGT_TOURNAMENT_NORMAL:
                    _resultRankModule.Module(info);
                    break;
                case (int)Ixveto_CardGameEnum.ECardGame.PlayMode_ClubBossMatch:
                case (int)Ixveto_CardGameEnum.ECardGame.PlayMode_ClubWeekBossMatch:
                    _societiesResultModule.Module(info);
                    break;
                default:
                    _resultModule.Module(info);
                    break;
            }
        }

        /// <summary>
        /// 有玩家血量歸零而結束
        /// </summary>
        public static bool IsHpZeroEnd(TableResult info)
        {
            // Returns true when any non-null player has HP at or below 0. A null info or a null
            // player list gives false.
            return info?.Players != null && info.Players.Exists(p => p != null && p.HP <= 0);
        }

        public static bool IsHpZeroDead(TableResult info, Player player)
        {
            // Only the given player's HP is checked. info merely has to be non-null and is not
            // searched, so the player does not need to appear in info.Players.
            return info != null && player != null && player.HP <= 0;
        }
    }
}
