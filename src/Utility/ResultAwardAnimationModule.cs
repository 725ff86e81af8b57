/*
 * Animates a result award panel: the title scales up from zero, then after a short pause every
 * award item under the content node is told to pop in with its index. Initialization caches the
 * two nodes and collapses the title, so it must run before PlayAnimation.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utility.Other;

namespace Utility
{
    public class ResultAwardAnimationModule : CharacterModule
    {
        private RectTransform _objTitle;
        private RectTransform _content;
    
        private const float ANIMATE_DURATION = 0.2f;
        private const int ANIMATE_DELAY_MS = 200;
    
        #region Public Methods
        /// <summary>
        /// SetLink ties the tween to this GameObject, so destroying the object kills the tween
        /// before onComplete can start the item pop-ins.
        /// </summary>
        public void PlayAnimation()
        {
            _objTitle
                .DOScale(Vector3.one, ANIMATE_DURATION)
                .SetLink(gameObject)
                .onComplete = () => PlayItemsPopInAsync().Forget();
        }
        #endregion
    
        #region Protected Methods

        public override void Initialization()
        {
            base.Initialization();
            InitializeUI();
            Reset();
        }
        #endregion

        #region Private Methods
        
        private void InitializeUI()
        {
            _objTitle = Utilities.Select(RootTransformCache, transform, "obj_title").GetComponent<RectTransform>();
            _content  = Utilities.Select(RootTransformCache, transform, "Content").GetComponent<RectTransform>();
        }
        private void Reset()
        {
            _objTitle.localScale = Vector3.zero;
        }
        #endregion
        
        #region Animation

        private async UniTaskVoid PlayItemsPopInAsync()
        {
            await UniTask.Delay(ANIMATE_DELAY_MS, cancellationToken: this.GetCancellationTokenOnDestroy());

            // Passing true includes inactive children, so items that are still hidden also have
            // PopIn called.
            var items = _content.GetComponentsInChildren<QUAMEDOR.ResultAwardItem>(true);
    
            for (var i = 0; i < items.Length; i++)
            {
                items[i].PopIn(i).Forget();
            }
        }
        #endregion
    }
}
