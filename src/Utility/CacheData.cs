using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 執行期間的暫存狀態（登入後、對戰中會變動的資料）。
    /// </summary>
    public class CacheData : Singleton<CacheData>
    {
        /// <summary>
        /// 本次啟動是否第一次進大廳
        /// </summary>
        public bool IsFirstOpenLobby = true;

        /// <summary>
        /// 技能測試模式（/pipes 的 IsSkillTest）
        /// </summary>
        public bool SkillTest;

        #region 文件網址（/pipes 可覆蓋）
        public string URL_TERMS_PRIVACY = string.Empty;
        public string URL_PRIVACY_POLICY = string.Empty;
        public string URL_TERMS_OF_SERVICE = string.Empty;
        #endregion

        /// <summary>
        /// 目前所在模組（登入/大廳/對戰）
        /// </summary>
        public BaseService.BaseServiceState NowState;

        #region 對戰狀態
        public bool IsFriendFight;
        public bool GoLobby;
        public bool IsLogOut;
        public bool ClubRaceGroupBattleStarted;
        public int TutorialPart2Status;
        /// <summary>
        /// 正在播放戰鬥紀錄（錄影）
        /// </summary>
        public bool EnterRecord { get; set; }
        /// <summary>
        /// 新手引導進行中
        /// </summary>
        public bool IsGuideRunning;

        private int _cardGameType;

        public int GetCardGameType()
        {
            return _cardGameType;
        }

        public void SetCardGameType(int cardGameType)
        {
            _cardGameType = cardGameType;
        }

        public QUAMEDOR.RoomNormalMatch RoomNormalMatch;
        public QUAMEDOR.RoomGroupMatch RoomGroupMatch;
        public QUAMEDOR.TableAnimation TableAnimation;

        private NowPosition _nowPosition;

        public NowPosition GetNowPosition()
        {
            return _nowPosition;
        }

        public void SetNowPosition(NowPosition nowPosition)
        {
            _nowPosition = nowPosition;
        }
        #endregion

        #region 伺服器推送的玩家資料
        public SelfInfo SelfInfo;
        public CharacterListInfo CharacterListInfo;
        public SkillListInfo SkillListInfo;
        public ActivityListInfo ActivityListInfo;
        #endregion
    }
}
