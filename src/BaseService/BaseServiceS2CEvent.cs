namespace BaseService
{
    /// <summary>
    /// Each value is a server push target of the form category|action, used as a key in
    /// BaseServicePacketHandler. Matching is exact and case-sensitive, so "room|pVE" and "room|pve"
    /// are different keys. A changed or mistyped value fails quietly, because a target with no
    /// handler is dropped without a log.
    /// </summary>
    public class BaseServiceS2CEvent
    {
        /// <summary>
        /// Casing follows the server's strings and is mixed; keep it when adding or editing a key,
        /// for example maintainBroadcast, not maintainbroadcast.
        /// </summary>
        public const string MarqueeBroadcast = "marquee|broadcast";
        public const string MarqueeMaintainBroadcast = "marquee|maintainBroadcast";
        public const string SpecList = "spec|list";

        /// <summary>
        /// 主題賽季：賽季資訊、劇情列表、小遊戲紀錄；通行證資訊
        /// </summary>
        public const string SeasonactivityInfo = "seasonactivity|info";
        public const string SeasonactivityStoryList = "seasonactivity|storyList";
        public const string SeasonactivityMiniGameList = "seasonactivity|minigameList";
        public const string PassticketInfo = "passticket|info";
        public const string KickCustomer = "kick|customer";

        /// <summary>
        /// 技能列表包 skill|list
        /// </summary>
        public const string SkillList = "skill|list";

        /// <summary>
        /// 角色列表包 character|list
        /// </summary>
        public const string CharacterList = "character|list";

        /// <summary>
        /// 查询会话角色备注
        /// </summary>
        public const string RemarkUserGet = "remark|userget";

        /// <summary>
        /// 设置会话角色备注
        /// </summary>
        public const string RemarkUserSet = "remark|userset";

        /// <summary>
        /// 查询角色备注
        /// </summary>
        public const string RemarkCharacterGet = "remark|characterget";

        /// <summary>
        /// 设置角色备注
        /// </summary>
        public const string RemarkCharacterSet = "remark|characterset";

        /// <summary>
        /// 斷線重連
        /// </summary>
        public const string RoomReconnect = "room|reconnect";

        /// <summary>
        /// 进入公平配组房间
        /// </summary>
        public const string RoomNormalMatch = "room|normalMatch";

        /// <summary>
        /// 进入组队对战房间
        /// </summary>
        public const string RoomGroupMatch = "room|groupMatch";

        /// <summary>
        /// 进入社团竞赛分组房间
        /// </summary>
        public const string RoomClubRaceGroup = "room|cRG";

        /// <summary>
        /// No two constants may share a value. Registering both under one key keeps only the
        /// handler registered later, and both events are routed to it.
        /// </summary>
        public const string UserNormalMatchCancel = "user|normalMatchCancel";

        /// <summary>
        /// 桌子初始化信息 table init
        /// </summary>
        public const string TableInit = "table|init";

        /// <summary>
        /// 玩家准备开始对局
        /// </summary>
        public const string UserReadyGroup = "user|readyGroup";

        /// <summary>
        /// 玩家取消组队竞技匹配
        /// </summary>
        public const string UserGroupMatchCancel = "user|groupMatchCancel";

        /// <summary>
        /// 桌子当前动作
        /// </summary>
        public const string TableAnimation = "table|animation";

        /// <summary>
        /// 默认角色
        /// </summary>
        public const string CharacterDefaultVersion = "character|defaultVersion";

        /// <summary>
        /// 服务器时间
        /// </summary>
        public const string SystemTime = "system|time";

        /// <summary>
        /// 全服警告
        /// </summary>
        public const string SystemCondition = "system|condition";

        /// <summary>
        /// 闯关放单场对战
        /// </summary>
        public const string RoomPVE = "room|pVE";

        /// <summary>
        /// 测试用测试放单场对战  
        /// </summary>
        public const string RoomMonsterTest = "room|monsterTest";

        /// <summary>
        /// 第二个 好友双人决斗的事件
        /// </summary>
        public const string InviteFriendPK = "room|inviteFriendPK";

        /// <summary>
        /// 进入双人好友决斗 自己的会话
        /// </summary>
        public const string FriendFightInvite = "friendFight|invite";

        /// <summary>
        /// 收到 好友觉得你的会话
        /// </summary>
        public const string FriendFightInviteNotify = "friendFight|inviteNotify";

        /// <summary>
        /// 答覆好友邀请
        /// </summary>
        public const string FriendFightAnswer = "friendFight|inviteAnswer";

        /// <summary>
        /// 进入Ai对战的观战房间
        /// </summary>
        public const string RoomObs = "room|obs";

        /// <summary>
        /// 实时对列官方回复
        /// </summary>
        public const string TableWaitMatchSet = "table|waitMatchSet";

        /// <summary>
        /// 任务奖励封包
        /// </summary>
        public const string TableSeasonactivityMissionSettlement = "table|seasonactivityMissionsettlement";

        /// <summary>
        /// 判断库是不是设置成功
        /// </summary>
        public const string UserGroupMatchSet = "user|groupMatchSet";

        /// <summary>
        /// 加入公平配组队列
        /// </summary>
        public const string UserNormalMatchSet = "user|normalMatchSet";

        /// <summary>
        /// These are compile-time constants, so an assembly built against an older copy of this
        /// class keeps the old string until it is rebuilt.
        /// </summary>
        public const string ChatUnread = "chat|unread";

        /// <summary>
        /// 抽卡活动列表套件
        /// </summary>
        public const string ActivityList = "activity|list";

        /// <summary>
        /// 开启公告通知协议
        /// </summary>
        public const string SelfInfo = "self|info";

        /// <summary>
        /// 邮件领取通知回传
        /// </summary>
        public const string GuideRewardGet = "guide|rewardget";

        /// <summary>
        /// 活动领取协议
        /// </summary>
        public const string GuideGachaspin = "guide|gachaspin";
        public const string UserQuit = "user|quit";
    }
}
