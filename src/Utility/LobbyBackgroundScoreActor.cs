using Spine.Unity;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 大廳背景：積分版（與 LobbyBackgroundRankActor 擇一播放）
    /// </summary>
    public class LobbyBackgroundScoreActor : MonoBehaviour
    {
        private const string ANIM_BACKGROUND = "animation";

        [SerializeField]
        private SkeletonGraphic _spineBackground;

        public void PlayAnimation()
        {
            gameObject.SetActive(true);
            if (_spineBackground == null)
            {
                return;
            }
            _spineBackground.Initialize(true);
            _spineBackground.AnimationState.SetAnimation(0, ANIM_BACKGROUND, true);
        }

        public void StopAnimation()
        {
            if (_spineBackground != null && _spineBackground.IsValid)
            {
                _spineBackground.AnimationState.ClearTrack(0);
            }
            gameObject.SetActive(false);
        }
    }
}
