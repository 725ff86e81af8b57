/*
 * Holds runtime session state in one singleton: login credentials, document URLs, current module
 * and screen, battle flags, server-pushed player data, and navigation return targets. Most members
 * are plain fields that other code reads and overwrites, as ActivityListComment does for
 * ActivityListInfo. A few helpers wrap small rules, such as clearing the skin return target only
 * when it matches.
 */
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

        #region 登入
        /// <summary>
        /// 登入的帳號與長連線憑證（登入回覆帶回）
        /// </summary>
        public string Account;
        public string LoginToken;

        /// <summary>
        /// 第三方登入（Apple）送出的身分憑證
        /// </summary>
        public string PendingModeToken;
        #endregion

        #region 文件網址（/pipes 可覆蓋）
        /// <summary>
        /// These start as empty strings rather than null.
        /// </summary>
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
        /// <summary>
        /// 正在觀看對戰紀錄
        /// </summary>
        public bool EnterRecord;
        public bool GoLobby;
        public bool IsLogOut;
        /// <summary>登入世代號：每次登入嘗試遞增，用來丟棄舊登入的延遲回呼</summary>
        public int LoginAttemptSerial;
        public bool ClubRaceGroupBattleStarted;
        public int TutorialPart2Status;
        /// <summary>
        /// 新手引導進行中
        /// </summary>
        public bool IsGuideRunning;

        /// <summary>
        /// The mode is stored as an int behind a getter and setter; comparing it with
        /// CardGameTypeEnum needs a cast.
        /// </summary>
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

        /// <summary>
        /// Defaults to Lobby, the enum's first member, until SetNowPosition is called.
        /// </summary>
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
        /// <summary>
        /// Unlike ActivityListInfo and SkinListInfo below, these fields get no initializer here.
        /// </summary>
        public SelfInfo SelfInfo;
        public CharacterListInfo CharacterListInfo;
        public SkillListInfo SkillListInfo;
        /// <summary>activity|list 送來前為空清單</summary>
        public ActivityListInfo ActivityListInfo = new ActivityListInfo();
        /// <summary>最近一次社團競賽分組結算（club|racegroupresult）</summary>
        public ClubRaceGroupResult ClubRaceGroupResult { get; set; }
        /// <summary>
        /// Starts as an empty object, so it is not null before the skin list arrives unless
        /// something assigns null.
        /// </summary>
        public SkinListInfo SkinListInfo = new SkinListInfo();
        public InviteInfo InviteInfo;
        /// <summary>上一次收到的系統條件（新手營是否開放）</summary>
        public SystemConditionInfo SystemConditionInfo_Before;
        public bool IsTiroFinish;

        #region 跳轉後返回
        public bool ReturnToSocietiesDailyBoss;
        public bool ReturnToSocietiesWeekBoss;
        public bool ReturnToSocietiesDispatch;
        /// <summary>取得外觀後要返回的分頁（None = 不返回）</summary>
        public LobbyTarget SkinAcquireReturn;

        /// <summary>放棄指定分頁的返回</summary>
        public void AbandonSkinAcquireReturn(LobbyTarget target)
        {
            // Example: with SkinAcquireReturn set to target X, abandoning X resets it to None,
            // while abandoning any other target leaves X in place.
            if (SkinAcquireReturn == target)
                SkinAcquireReturn = LobbyTarget.None;
        }
        #endregion
        #endregion

        #region 時裝
        /// <summary>試穿中的時裝（0 表示沒有）</summary>
        public int TrialSkinID;
        public bool IsEnterSkinTryFight;
        public int RecordTryFightCharacter;

        /// <summary>離開時裝頁去獲取時裝，回來時要重新聚焦的角色 / 時裝 / 去處（沒有回來時讀它的地方，故不保存）</summary>
        public void RecordSkinAcquireReturn(int characterId, int skinId, LobbyTarget destination)
        {
        }

        public void ClearSkinAcquireReturn()
        {
            // Clearing goes through RecordSkinAcquireReturn with zero ids and None;
            // SkinAcquireReturn itself is not changed here.
            RecordSkinAcquireReturn(0, 0, LobbyTarget.None);
        }
        #endregion
    }
}
