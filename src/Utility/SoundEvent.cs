/*
 * Defines the sound notification payload and the enums that pick its action, its scene and its
 * state change. Callers pass only the arguments their action needs. Trigger's defaults leave
 * effects and music unmuted at full volume, with an empty ID, no clip and no sound list. The event
 * reaches its listener through EventMGR.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 音效事件（CanvasSound 處理）。Type 決定播放動作，StateType 另外帶出靜音/音量設定。
    /// Every Trigger call writes all fields, then sends one shared static instance.
    /// </summary>
    public struct SoundEvent
    {
        public SoundEventType Type;
        public SceneType SceneType;
        public SoundStateType StateType;
        public string ID;
        public bool Loop;
        public ClipInfo ClipInfo;
        public bool NewAudioSource;
        public SoundListSO CurrentSoundList;
        public bool IsStoreToLobby;
        /// <summary>true:不靜音 false:靜音</summary>
        public bool EffectState;
        public float EffectVolume;
        public bool MusicState;
        public float MusicVolume;

        private static SoundEvent s_event;

        /// <summary>
        /// Every field is rewritten from the arguments, so a value from an earlier call never
        /// carries into the next event. For example, a call that passes only SetUI sends StateType
        /// None and MusicVolume 1.
        /// </summary>
        public static void Trigger(SoundEventType type, SceneType sceneType = SceneType.None, SoundStateType stateType = SoundStateType.None,
            string id = "", bool loop = false, ClipInfo clipInfo = null, bool newAudioSource = false, SoundListSO currentSoundList = null,
            bool isStoreToLobby = false, bool effectState = true, float effectVolume = 1f, bool musicState = true, float musicVolume = 1f)
        {
            s_event.Type = type;
            s_event.SceneType = sceneType;
            s_event.StateType = stateType;
            s_event.ID = id;
            s_event.Loop = loop;
            s_event.ClipInfo = clipInfo;
            s_event.NewAudioSource = newAudioSource;
            s_event.CurrentSoundList = currentSoundList;
            s_event.IsStoreToLobby = isStoreToLobby;
            s_event.EffectState = effectState;
            s_event.EffectVolume = effectVolume;
            s_event.MusicState = musicState;
            s_event.MusicVolume = musicVolume;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum SoundEventType
    {
        InitAudio,
        SetBGM,
        SetStoreBGM,
        SetSFX,
        AdvSetSFX,
        SetUI,
        // 舊名：播背景音 / 播音效 / 按鈕音
        OnPlayBGM = SetBGM,
        OnPlaySe = SetSFX,
        PlayButton = SetUI,
    }

    public enum SoundStateType
    {
        None,
        Play,
        PlayOneShot,
        StopDelay,
        Pause,
        Resume,
        NotifySe,
        // 設定：開關與音量
        Effect,
        Music,
        EffectState,
        EffectVolume,
        MusicVolume,
    }

    public enum SceneType
    {
        None,
        System,
        UserInterface,
        Login,
        Loading,
        Lobby,
        Store,
        Gacha,
        Game,
        Transition,
        Result,
        SetNickname,
        NewTutorial,
        Tutorial,
        RankingMatch,
        GetCharacter,
        Story,
        StoryCharacter,
        Club,
        SpacialBGM,
        PlaySceneEnter,
        PlaySceneExit,
    }
}
