using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 開戰畫面事件
    /// </summary>
    public struct CanvasStartFightEvent
    {
        public CanvasStartFightEventType Type;
        private static CanvasStartFightEvent s_event;

        public static void Trigger(CanvasStartFightEventType type)
        {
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

        public static void Trigger(GameBackgroundEventType type, int sceneID = 0)
        {
            s_event.Type = type;
            s_event.SceneID = sceneID;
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
        public int SceneID;
        public bool IsRank;
        public int MatchType;
        /// <summary>試打時帶入的牌組</summary>
        public System.Collections.Generic.List<int> SkillList;
        private static FightMatchCharacterEvent s_event;

        public static void Trigger(FightMatchCharacterEventType type, int characterID = 0, bool isFriendPK = false, bool isPVE = false, bool isTryOut = false, int sceneID = 0,
            bool isRank = false, int matchType = 0, System.Collections.Generic.List<int> skillList = null)
        {
            s_event.IsRank = isRank;
            s_event.MatchType = matchType;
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
