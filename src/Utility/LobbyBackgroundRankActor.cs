/*
 * Shows or hides one Spine background layer. PlayAnimation activates the object, rebuilds the
 * skeleton and loops "animation" on track 0. StopAnimation clears that track if the skeleton is
 * valid, then deactivates the object.
 */
using Utility.Event;
using Utility.Singleton;
using UnityEngine;
using Cysharp.Threading.Tasks;
using Spine.Unity;

namespace Utility
{
    public class LobbyBackgroundRankActor : MonoBehaviour
    {
        private const string ANIM_BACKGROUND = "animation"; // animation 動畫名稱

        [SerializeField]
        private SkeletonGraphic _spineBackground;

        public void PlayAnimation()
        {
            // The object is activated before the null check, so it shows even when no skeleton is
            // assigned.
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
            // IsValid guards AnimationState, which may not exist before the skeleton has been
            // initialized.
            if (_spineBackground != null && _spineBackground.IsValid)
            {
                _spineBackground.AnimationState.ClearTrack(0);
            }

            gameObject.SetActive(false);
        }
    }
}
