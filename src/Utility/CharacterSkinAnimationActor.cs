/*
 * Lobby character portrait driving a Spine SkeletonGraphic and an AudioSource on the same object;
 * Initialize adds either one if it is missing. Initialize must run before any other call, and it
 * applies the saved lobby effect switch and volume to the voice. SetCharacterSkin swaps the
 * skeleton asset, loops idle on track 0, and plays a voice clip found by skin key. CheckSkin,
 * PlayAction and Stop then act on that track and that audio source.
 */
using Spine.Unity;
using UnityEngine;
using Utility.Extensions;

namespace Utility
{
    /// <summary>
    /// 大廳角色立繪：換皮膚後循環播待機動畫，並播角色語音（語音跟隨音效開關與音量）
    /// </summary>
    public class CharacterSkinAnimationActor : MonoBehaviour
    {
        private const string AnimIdle = "idle";
        private const string VoiceKeyFormat = "voice_{0}";

        private SkeletonGraphic _spine;
        private AudioSource _voice;

        public void Initialize()
        {
            _spine = gameObject.GetOrAddComponent<SkeletonGraphic>();
            _voice = gameObject.GetOrAddComponent<AudioSource>();
            // The voice plays only when SetCharacterSkin asks for it.
            _voice.playOnAwake = false;
            // 依存檔設定
            var config = LocalConfig.Inst.GetData();
            // LobbyEffect true means enabled, so mute is its negation.
            SetEffectMute(!config.LobbyEffect);
            SetEffectVolume(config.LobbyEffectVolume);
        }

        /// <summary>
        /// 換上皮膚；playAnimation 播待機，playVoice 播語音
        /// </summary>
        public void SetCharacterSkin(int characterID, string skin, SkeletonDataAsset asset, bool playAnimation, bool playVoice)
        {
            if (asset != null)
            {
                _spine.skeletonDataAsset = asset;
                // Initializing with overwrite rebuilds the skeleton from the new asset. A null
                // asset keeps the current skeleton.
                _spine.Initialize(true);
            }
            if (playAnimation)
            {
                PlayIdle();
            }
            if (playVoice)
            {
                // The key is the skin string put into voice_{0}. If no clip is found, the voice
                // stays silent and the animation still plays.
                var clip = AddressablesManager.LoadAssetCachedSync<AudioClip>(string.Format(VoiceKeyFormat, skin));
                if (clip != null)
                {
                    _voice.clip = clip;
                    _voice.Play();
                }
            }
        }

        /// <summary>
        /// 回到大廳：有皮膚但動畫已停時重播待機
        /// </summary>
        public void CheckSkin()
        {
            // Replays idle when the skeleton is invalid or track 0 has no current entry. Nothing
            // happens before an asset has been set.
            if (_spine.skeletonDataAsset != null && (!_spine.IsValid || _spine.AnimationState.GetCurrent(0) == null))
            {
                PlayIdle();
            }
        }

        /// <summary>
        /// 預覽動作：播一次 animation 後循環 loopAnimation（沒給則回待機）；沒有 animation 時重播待機
        /// </summary>
        public void PlayAction(string animation, string loopAnimation)
        {
            // Idle is set first, so without an animation the idle loop simply restarts. With an
            // animation, SetAnimation replaces idle on track 0 at once, and the queued loop
            // follows with no delay.
            PlayIdle();
            if (!string.IsNullOrEmpty(animation))
            {
                _spine.AnimationState.SetAnimation(0, animation, false);
                _spine.AnimationState.AddAnimation(0, string.IsNullOrEmpty(loopAnimation) ? AnimIdle : loopAnimation, true, 0f);
            }
        }

        public void Stop()
        {
            if (_spine.IsValid)
            {
                _spine.AnimationState.ClearTracks();
            }
            _voice.Stop();
        }

        public void SetEffectMute(bool mute)
        {
            _voice.mute = mute;
        }

        public void SetEffectVolume(float volume)
        {
            // Clamped to 0..1, e.g. 1.4 becomes 1 and -0.2 becomes 0.
            _voice.volume = Mathf.Clamp01(volume);
        }

        private void PlayIdle()
        {
            // Builds the skeleton on demand so that AnimationState is available.
            if (!_spine.IsValid)
            {
                _spine.Initialize(true);
            }
            _spine.AnimationState.SetAnimation(0, AnimIdle, true);
        }
    }
}
