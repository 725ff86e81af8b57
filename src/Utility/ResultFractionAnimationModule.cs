/*
 * Plays the result banner entrance. It sets the overlay background's visibility, starts a Spine
 * result animation named after the status, then fades the panel in while shrinking it from double
 * size to normal. The caller's callback is wired to the result fraction module's point-finish
 * callback, and for some game types it also fires when the Spine intro finishes. Initialization
 * must cache the RectTransform and CanvasGroup before PlayAnimation or ResetModule use them.
 * ResetModule puts the scale back to 2, so the next entrance starts from the same state.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

namespace Utility
{
    public class ResultFractionAnimationModule : CharacterModule
    {
        // Animation Constants
        private const float InitialScale = 2f;
        private const float AnimationDuration = 0.25f;
        private const int EntranceDelayMs = 500;
        
        private RectTransform _imgOverBackground;
        private CanvasGroup   _canvasGroup;
        
        [SerializeField] private CanvasGroup _cavOverBackground1;
        [SerializeField] private QUAMEDOR.ResultFractionModule _resultFractionModule1;
        [SerializeField] private SkeletonGraphic skeletonGraphic;
        [SerializeField] private CanvasGroup _canvasGroupCharacter;
        
        public Action<RectTransform, CanvasGroup> EntranceOverride { get; set; }
        
        public async UniTaskVoid PlayAnimation(bool isAwards, string status,Action cb)
        {
            ConfigureModuleVisibility(isAwards);
            var resultModule = _resultFractionModule1;
            resultModule.PointFinishCallback = () => cb();
            resultModule.SetCallback();
            
            // The panel starts hidden and at 2x scale, and the sequence below animates both to
            // their final values: scale 2 to 1 and alpha 0 to 1 over 0.25 s.
            _canvasGroup.alpha = 0;
            _imgOverBackground.localScale = Vector3.one * InitialScale;

            skeletonGraphic.Initialize(true);
            var isNoPointResult = Utility.Singleton.Singleton<CacheData>.Inst.GetCardGameType() == 4 ||
                                  Utility.Singleton.Singleton<CacheData>.Inst.GetCardGameType() == 41 ||
                                  Utility.Singleton.Singleton<CacheData>.Inst.GetCardGameType() == 6 ||
                                  Utility.Singleton.Singleton<CacheData>.Inst.GetCardGameType() == 7 ||
                                  Utility.Singleton.Singleton<CacheData>.Inst.GetCardGameType() == 9;
           // The intro plays once. On completion the track switches to the looping
           // {status}_results_loop animation and, for the listed game types, the callback runs.
           skeletonGraphic.AnimationState
               .SetAnimation(0, $"{status}_results", false)
               .Complete += (trackEntry) =>
               {
                   skeletonGraphic.AnimationState.SetAnimation(0, $"{status}_results_loop", true);
                   if (isNoPointResult)
                   {
                       cb();
                   }
               };
           // When an override is set, it alone drives the entrance, and this method returns
           // without the delay or the default fade.
           if (EntranceOverride != null)
           {
               EntranceOverride(_imgOverBackground, _canvasGroup);
               return;
           }

           // The delay is cancelled if this object is destroyed. The two tweens run together
           // because each is joined to an empty sequence.
           await UniTask.Delay(EntranceDelayMs, cancellationToken: this.GetCancellationTokenOnDestroy());
           DOTween.Sequence()
               .Join(_canvasGroup.DOFade(1, AnimationDuration))
               .Join(_imgOverBackground.DOScale(Vector3.one, AnimationDuration))
               .SetEase(Ease.InOutQuad)
               .SetLink(gameObject);
        }
        #region Protected Methods

        public override void Initialization()
        {
            base.Initialization();
            InitializeUI();
        }

        public override void ResetModule()
        {
            base.ResetModule();
            
            Character.FindModule<CharacterFader>().ResetModule();
            _imgOverBackground.localScale = Vector3.one * InitialScale;
        }
        #endregion
        
        #region Private Methods
        
        private void ConfigureModuleVisibility(bool isAwards)
        {
            if (Singleton.Singleton<TutorialData>.Inst.IsTutorial)
            {
                _cavOverBackground1.alpha = 0;
            }            
            else
            {
                _cavOverBackground1.alpha = 1;
            }
        }
        
        private void InitializeUI()
        {
            _imgOverBackground  = base.gameObject.GetComponent<RectTransform>();
            _canvasGroup        = base.gameObject.GetComponent<CanvasGroup>();
        }

        #endregion
    }
}
