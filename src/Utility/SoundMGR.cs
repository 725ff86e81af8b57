/*
 * Plays clips on per-track AudioSources that are created as children of the singleton, and applies
 * each track's mute and volume to them. PlaySound reuses one source per track and ID unless a new
 * one is requested, and PlayOneShotSfx keeps one one-shot source per track. CreateSource records
 * every new source's track in _trackOf, which SetMute, ApplyVolume and the track-wide Stop and
 * Pause walk. Track settings are created on first use at volume 1, unmuted.
 */
using System.Collections.Generic;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 播放選項；DefaultMusic / DefaultSfx / DefaultUI 為各音軌預設值
    /// </summary>
    public struct SoundMGRPlayOptions
    {
        public SoundMGR.SoundManagerTracks Track;
        /// <summary>同一音軌同 ID 共用一個音源（NewAudioSource 時另開）</summary>
        public int ID;
        public bool Loop;
        /// <summary>常駐音源：DisableSound 前不回收</summary>
        public bool Persistent;
        public bool NewAudioSource;

        /// <summary>
        /// Each property returns a fresh value with ID 0, no persistence and no new source. Only
        /// the music default loops.
        /// </summary>
        public static SoundMGRPlayOptions DefaultMusic => new SoundMGRPlayOptions { Track = SoundMGR.SoundManagerTracks.Music, Loop = true };
        public static SoundMGRPlayOptions DefaultSfx => new SoundMGRPlayOptions { Track = SoundMGR.SoundManagerTracks.Sfx };
        public static SoundMGRPlayOptions DefaultUI => new SoundMGRPlayOptions { Track = SoundMGR.SoundManagerTracks.UI };
    }

    /// <summary>
    /// 音效管理：音軌（音樂／音效／介面，另有戰鬥紀錄用的 Sound2、Sound3）各自靜音與音量，
    /// 音源依音軌 + ID 重複使用。
    /// </summary>
    public class SoundMGR : MonoSingleton<SoundMGR>
    {
        public enum SoundManagerTracks
        {
            Music,
            Sfx,
            UI,
            Sound2,
            Sound3,
        }

        class Track
        {
            /// <summary>
            /// Muting leaves Volume untouched; ApplyVolume sends 0 while Muted is set.
            /// </summary>
            public float Volume = 1f;
            public bool Muted;
        }

        readonly Dictionary<SoundManagerTracks, Track> _tracks = new Dictionary<SoundManagerTracks, Track>();
        /// <summary>
        /// Records the track of every source made by CreateSource. Nothing removes entries, so
        /// track-wide operations reach all of these sources.
        /// </summary>
        readonly Dictionary<AudioSource, SoundManagerTracks> _trackOf = new Dictionary<AudioSource, SoundManagerTracks>();
        /// <summary>
        /// Reusable sources keyed as "Track:ID", for example "Sfx:3". Sources made with
        /// NewAudioSource are never stored here.
        /// </summary>
        readonly Dictionary<string, AudioSource> _byID = new Dictionary<string, AudioSource>();
        readonly Dictionary<SoundManagerTracks, AudioSource> _oneShot = new Dictionary<SoundManagerTracks, AudioSource>();

        #region 音軌設定

        public void MuteMusic() { SetMute(SoundManagerTracks.Music, true, null); }
        public void MuteSfx() { SetMute(SoundManagerTracks.Sfx, true, null); }
        public void MuteUI() { SetMute(SoundManagerTracks.UI, true, null); }
        public void UnmuteMusic(float volume) { SetMute(SoundManagerTracks.Music, false, volume); }
        public void UnmuteSfx(float volume) { SetMute(SoundManagerTracks.Sfx, false, volume); }
        public void UnmuteUI(float volume) { SetMute(SoundManagerTracks.UI, false, volume); }
        /// <summary>
        /// Keeps the current mute flag, so a muted track stays silent and only its stored volume
        /// changes.
        /// </summary>
        public void SetVolumeMusic(float volume) { SetMute(SoundManagerTracks.Music, GetTrack(SoundManagerTracks.Music).Muted, volume); }
        public void SetVolumeSfx(float volume) { SetMute(SoundManagerTracks.Sfx, GetTrack(SoundManagerTracks.Sfx).Muted, volume); }
        public void SetVolumeUI(float volume) { SetMute(SoundManagerTracks.UI, GetTrack(SoundManagerTracks.UI).Muted, volume); }

        Track GetTrack(SoundManagerTracks track)
        {
            if (!_tracks.TryGetValue(track, out var t))
            {
                t = new Track();
                _tracks[track] = t;
            }
            return t;
        }

        void SetMute(SoundManagerTracks track, bool muted, float? volume)
        {
            var t = GetTrack(track);
            t.Muted = muted;
            // The volume is clamped to 0..1, so 1.4 becomes 1 and -0.2 becomes 0. The Mute methods
            // pass null, which keeps the stored value.
            if (volume.HasValue) t.Volume = Mathf.Clamp01(volume.Value);
            foreach (var pair in _trackOf)
            {
                // Reapplies the volume to the track's live sources so the change is heard at once.
                // Unity's null check skips sources that were destroyed.
                if (pair.Value == track && pair.Key != null) ApplyVolume(pair.Key);
            }
        }

        void ApplyVolume(AudioSource source)
        {
            // The source must come from CreateSource, because the dictionary indexer throws
            // KeyNotFoundException for a source it has not recorded.
            var t = GetTrack(_trackOf[source]);
            source.volume = t.Muted ? 0f : t.Volume;
        }

        #endregion

        #region 播放

        /// <summary>
        /// 播放並回傳所用的音源
        /// </summary>
        public AudioSource PlaySound(AudioClip clip, SoundMGRPlayOptions options)
        {
            if (clip == null) return null;
            AudioSource source = null;
            string key = options.Track + ":" + options.ID;
            // A new source is made when one is requested, when none is stored for the key, or when
            // the stored one was destroyed. Otherwise two calls with the same track and ID restart
            // the same source.
            if (options.NewAudioSource || !_byID.TryGetValue(key, out source) || source == null)
            {
                source = CreateSource(options.Track, clip.name);
                // A NewAudioSource source still follows track volume through _trackOf, but only
                // the returned reference reaches it on its own.
                if (!options.NewAudioSource) _byID[key] = source;
            }
            // Re-enables the source, because DisableSound turns looped sources off.
            source.enabled = true;
            source.clip = clip;
            source.loop = options.Loop;
            ApplyVolume(source);
            source.Play();
            return source;
        }

        public void PlayOneShotSfx(AudioClip clip, SoundManagerTracks track)
        {
            if (clip == null) return;
            if (!_oneShot.TryGetValue(track, out var source) || source == null)
            {
                source = CreateSource(track, "OneShot");
                _oneShot[track] = source;
            }
            ApplyVolume(source);
            // PlayOneShot lets overlapping clips mix on one source instead of restarting it.
            source.PlayOneShot(clip);
        }

        AudioSource CreateSource(SoundManagerTracks track, string name)
        {
            var go = new GameObject(track + "_" + name);
            go.transform.SetParent(transform, false);
            var source = go.AddComponent<AudioSource>();
            source.playOnAwake = false;
            _trackOf[source] = track;
            return source;
        }

        public void MuteSound(AudioSource source) { if (source != null) source.mute = true; }
        public void UnmuteSound(AudioSource source) { if (source != null) source.mute = false; }
        public void PauseSound(AudioSource source) { if (source != null) source.Pause(); }
        public void ResumeSound(AudioSource source) { if (source != null) source.UnPause(); }
        public void StopSound(AudioSource source) { if (source != null) source.Stop(); }

        /// <summary>
        /// 交回音源：循環音（背景音）立即停止並關閉；單次音效播完即止
        /// </summary>
        public void DisableSound(AudioSource source)
        {
            // Non-looping sources are left to finish. Looped ones stop and stay disabled until
            // PlaySound enables them again.
            if (source == null || !source.loop) return;
            source.Stop();
            source.enabled = false;
        }

        public void StopTrack(SoundManagerTracks track) { ForTrack(track, s => s.Stop()); }
        public void PauseTrack(SoundManagerTracks track) { ForTrack(track, s => s.Pause()); }

        void ForTrack(SoundManagerTracks track, System.Action<AudioSource> action)
        {
            foreach (var pair in _trackOf)
            {
                if (pair.Value == track && pair.Key != null) action(pair.Key);
            }
        }

        #endregion
    }
}
