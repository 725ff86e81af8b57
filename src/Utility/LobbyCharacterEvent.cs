/*
 * Sends lobby character notifications by reusing one static instance. Trigger writes all nine
 * public fields on each call, and any field not given falls back to its default, so no value
 * carries over from the previous Trigger.
 */
using System.Collections.Generic;
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 大廳角色事件（角色資訊 / 時裝 / 預覽）；每次 Trigger 覆寫全部欄位後送出同一個實例。
    /// </summary>
    public struct LobbyCharacterEvent
    {
        public LobbyCharacterEventType Type;
        public CharacterListInfo CharacterListInfo;
        public SkinListInfo SkinListInfo;
        public int CharacterID;
        public int CharacterSkin;
        public CharacterMode CharacterMode;
        public SkillEditorType SkillEditorType;
        public string PerSkinAnimations;
        public string PerSkinLoopAnimations;

        /// <summary>
        /// A single static instance is shared by all senders.
        /// </summary>
        private static LobbyCharacterEvent s_event;

        public static void Trigger(LobbyCharacterEventType type, int index = 0, int count = 0,
            CharacterListInfo characterListInfo = null, object info = null, SkinListInfo skinListInfo = null,
            object data = null, int characterID = 0, int characterSkin = 0, CharacterMode characterMode = CharacterMode.None,
            int skillID = 0, SkillEditorType skillEditorType = SkillEditorType.None, bool isA = false, bool isB = false,
            bool isC = false, string perSkinAnimations = null, string perSkinLoopAnimations = null)
        {
            // Type alone decides which fields listeners read; for example, SetCharacterSkin uses
            // CharacterID and CharacterSkin.
            s_event.Type = type;
            s_event.CharacterListInfo = characterListInfo;
            s_event.SkinListInfo = skinListInfo;
            s_event.CharacterID = characterID;
            s_event.CharacterSkin = characterSkin;
            s_event.CharacterMode = characterMode;
            s_event.SkillEditorType = skillEditorType;
            s_event.PerSkinAnimations = perSkinAnimations;
            s_event.PerSkinLoopAnimations = perSkinLoopAnimations;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum LobbyCharacterEventType
    {
        SetCharacterList,
        SetSkinListInfo,
        SetCharacterSkin,
        ShowSkinSet,
        ReloadCharacterSkin,
        ReloadCharacterList,
        CloseSetSkinBlock,
        ReloadAppearance,
        TrialSkin,
        SkinMoveDefual,
        BackCharacterInfo,
        PlaySkinPreviewAction,
    }

    public enum CharacterMode
    {
        None,
    }

    public enum SkillEditorType
    {
        None,
        TrailEditor,
    }
}
