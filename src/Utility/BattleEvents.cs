/*
 * Defines battle-related event payloads and their type enums, plus a static auto-fight flag. Each
 * Trigger writes its arguments into one static instance of its struct and sends it through
 * EventMGR. Because the payload is a struct, SendNotify receives a copy. Every field is reassigned
 * on each call, so values from an earlier trigger do not carry into the next one.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 開戰畫面事件
    /// </summary>
    public struct CanvasStartFightEvent
    {
        public CanvasStartFightEventType Type;
        /// <summary>
        /// One static instance is reused for every trigger, and all of its fields are reassigned
        /// before each send.
        /// </summary>
        private static CanvasStartFightEvent s_event;

        public static void Trigger(CanvasStartFightEventType type)
        {
            // If a listener triggers the same event again, that call rewrites the static instance,
            // but the copy already passed to the first send is unaffected.
            s_event.Type = type;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum CanvasStartFightEventType
    {
        ShowCanvas,
    }

    /// <summary>
    /// 對戰背景事件：LoadBG 依場景 ID 載入背景
    /// </summary>
    public struct GameBackgroundEvent
    {
        public GameBackgroundEventType Type;
        public int SceneID;
        private static GameBackgroundEvent s_event;

        /// <summary>QA 覆寫：不為 0 時 LoadBG 一律用這個場景的背景</summary>
        public static int OverrideSceneID { get; set; }

        public static void Trigger(GameBackgroundEventType type, int sceneID = 0)
        {
            s_event.Type = type;
            // With OverrideSceneID at 7, Trigger(LoadBG, 3) sends SceneID 7; with it at 0, the
            // passed 3 is sent.
            s_event.SceneID = type == GameBackgroundEventType.LoadBG && OverrideSceneID != 0 ? OverrideSceneID : sceneID;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum GameBackgroundEventType
    {
        LoadBG,
    }

    /// <summary>
    /// 配對角色畫面事件
    /// </summary>
    public struct FightMatchCharacterEvent
    {
        public FightMatchCharacterEventType Type;
        public int CharacterID;
        public bool IsFriendPK;
        public bool IsPVE;
        public bool IsTryOut;
        /// <summary>
        /// The id here is sent exactly as given; the QA override in GameBackgroundEvent does not
        /// apply to this event.
        /// </summary>
        public int SceneID;
        public bool IsRank;
        public int MatchType;
        /// <summary>試打時帶入的牌組</summary>
        public System.Collections.Generic.List<int> SkillList;
        private static FightMatchCharacterEvent s_event;

        /// <summary>
        /// Omitted arguments reset to false, 0 or null, so Trigger(HideLoading) clears a
        /// CharacterID or SkillList left by an earlier open.
        /// </summary>
        public static void Trigger(FightMatchCharacterEventType type, int characterID = 0, bool isFriendPK = false, bool isPVE = false, bool isTryOut = false, int sceneID = 0,
            bool isRank = false, int matchType = 0, System.Collections.Generic.List<int> skillList = null)
        {
            s_event.IsRank = isRank;
            s_event.MatchType = matchType;
            // Only the list reference is stored, so later changes the caller makes to the list are
            // visible to listeners that kept it.
            s_event.SkillList = skillList;
            s_event.Type = type;
            s_event.CharacterID = characterID;
            s_event.IsFriendPK = isFriendPK;
            s_event.IsPVE = isPVE;
            s_event.IsTryOut = isTryOut;
            s_event.SceneID = sceneID;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum FightMatchCharacterEventType
    {
        HideLoading,
        CloseFightMatchCharacter,
        OpenFightMatchCharacter,
    }

    /// <summary>
    /// 角色技能表現事件；posID 為 "1p" / "2p"
    /// </summary>
    public struct CharacterSkillEvent
    {
        public CharacterSkillEventType Type;
        public int SkillID;
        public int TargetID;
        public int Count;
        public int Index;
        public bool IsForce;
        public string PosID;
        private static CharacterSkillEvent s_event;

        /// <summary>
        /// posID defaults to an empty string, not "1p" or "2p", when it is left out.
        /// </summary>
        public static void Trigger(CharacterSkillEventType type, int skillID = 0, int targetID = 0, int count = 0, int index = 0, bool isForce = false, string posID = "")
        {
            s_event.Type = type;
            s_event.SkillID = skillID;
            s_event.TargetID = targetID;
            s_event.Count = count;
            s_event.Index = index;
            s_event.IsForce = isForce;
            s_event.PosID = posID;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum CharacterSkillEventType
    {
        Idle,
        ClearBuffEffect,
        ClearAll,
    }

    /// <summary>
    /// 組隊對戰配對事件
    /// </summary>
    public struct GroupMatchEvent
    {
        public GroupMatchEventType Type;
        private static GroupMatchEvent s_event;

        public static void Trigger(GroupMatchEventType type)
        {
            s_event.Type = type;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum GroupMatchEventType
    {
        OnReady,
    }

    /// <summary>
    /// 社團競賽分組配對事件
    /// </summary>
    public struct ClubRaceGroupMatchEvent
    {
        public ClubRaceGroupMatchEventType Type;
        private static ClubRaceGroupMatchEvent s_event;

        public static void Trigger(ClubRaceGroupMatchEventType type)
        {
            s_event.Type = type;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum ClubRaceGroupMatchEventType
    {
        OnReady,
    }
}

namespace Utility
{
    /// <summary>
    /// 新手教學事件；Account 指定對象角色
    /// </summary>
    public struct BaseTutorialEvent
    {
        public BaseTutorialType Type;
        public string Account;
        public bool IsFlashing;
        private static BaseTutorialEvent s_event;

        public static void Trigger(BaseTutorialType type, string account = "", bool isFlashing = false)
        {
            s_event.Type = type;
            // Account defaults to an empty string, so a trigger without it carries "" rather than
            // the previous target.
            s_event.Account = account;
            s_event.IsFlashing = isFlashing;
            Utility.Event.EventMGR.SendNotify(s_event);
        }
    }

    public enum BaseTutorialType
    {
        StartBaseTutorial,
        BattleTutorialSkillEnergyBarFlashing,
    }

    /// <summary>
    /// 教學模擬對戰事件；Self 為我方
    /// </summary>
    public struct TutorialSimulationEvent
    {
        public TutorialSimulationEventType Type;
        public bool Self;
        private static TutorialSimulationEvent s_event;

        public static void Trigger(TutorialSimulationEventType type, bool self = false)
        {
            s_event.Type = type;
            // self defaults to false, so leaving it out addresses the side that is not ours.
            s_event.Self = self;
            Utility.Event.EventMGR.SendNotify(s_event);
        }
    }

    public enum TutorialSimulationEventType
    {
        ResetTmpShield,
        HideUI,
        ShowUI,
    }

    /// <summary>
    /// 受擊閃紅（HitEvent 在 CanvasHit.cs）
    /// </summary>
    public enum HitEventType
    {
        Flashing,
        ResetFlashing,
    }

    /// <summary>
    /// 時間縮放事件：對戰暫停 / 恢復
    /// </summary>
    public struct TimeScaleEvent
    {
        public TimeScaleEventType Type;
        public float TimeScale;
        private static TimeScaleEvent s_event;

        /// <summary>
        /// Leaving timeScale out sends 1, and that includes StopTimeScale unless a value is given.
        /// </summary>
        public static void Trigger(TimeScaleEventType type, float timeScale = 1f)
        {
            s_event.Type = type;
            s_event.TimeScale = timeScale;
            Utility.Event.EventMGR.SendNotify(s_event);
        }
    }

    public enum TimeScaleEventType
    {
        UpdateTimeScale,
        StopTimeScale,
    }

    /// <summary>
    /// 技能 Spine 表現事件：Hit 播放受擊動畫 AnimName
    /// </summary>
    public struct SkillSpineEvent
    {
        public SkillSpineEventType Type;
        public string AnimName;
        private static SkillSpineEvent s_event;

        /// <summary>
        /// animName has no default and is sent as given, null included.
        /// </summary>
        public static void Trigger(SkillSpineEventType type, string animName)
        {
            s_event.Type = type;
            s_event.AnimName = animName;
            Utility.Event.EventMGR.SendNotify(s_event);
        }
    }

    public enum SkillSpineEventType
    {
        Hit,
    }

    /// <summary>
    /// 受擊震動等級
    /// </summary>
    public enum VibrationLevel
    {
        None,
        MediumImpact,
        Shake,
    }

    /// <summary>
    /// 對戰規則提示畫面事件
    /// </summary>
    public struct GameRuleTipEvent
    {
        public GameRuleTipEventType Type;
        private static GameRuleTipEvent s_event;

        public static void Trigger(GameRuleTipEventType type)
        {
            s_event.Type = type;
            Utility.Event.EventMGR.SendNotify(s_event);
        }
    }

    public enum GameRuleTipEventType
    {
        ShowCanvas,
        HideCanvas,
    }

    /// <summary>
    /// 每日任務進度提示事件
    /// </summary>
    public struct DailyMissionProgressEvent
    {
        public DailyMissionProgressType Type;
        private static DailyMissionProgressEvent s_event;

        public static void Trigger(DailyMissionProgressType type)
        {
            s_event.Type = type;
            Utility.Event.EventMGR.SendNotify(s_event);
        }
    }

    public enum DailyMissionProgressType
    {
        CloseTip,
    }

    /// <summary>
    /// 自動戰鬥
    /// </summary>
    public static class CanvasAutoFight
    {
        /// <summary>
        /// 自動戰鬥進行中（此時不能返回）
        /// </summary>
        public static bool IsAutoRunning;
    }
}
