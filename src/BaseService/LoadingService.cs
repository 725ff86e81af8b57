/*
 * Responds to a DoWork BaseServiceEvent by showing a loading screen and running its progress bar
 * from 0 to 100% over one second. Unless the event asks to hide loading, the tutorial loading
 * handler is tried first, and the auth loading canvas is shown only when it declines. When the
 * coroutine ends it raises LoadingFinish.
 */
using UnityEngine;

namespace BaseService
{
    public class LoadingService : BaseUIController, Utility.Event.IEventListener<BaseServiceEvent>
    {
        float _progress = 0f;
        float duration = 1f;

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            Utility.Event.EventMGR.Subscribe<BaseServiceEvent>(this);
        }
        
        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            Utility.Event.EventMGR.UnSubscribe<BaseServiceEvent>(this);
        }
        
        public void OnEventTrigger(BaseServiceEvent events)
        {
            switch (events.Type)
            {
                case BaseServiceEventType.DoWork:
                    if (!events.isHideLoading) {
                        if (!Utility.TutorialLoadingController.TryHandleShowLoading()) {
                            Utility.AuthLoadingEvent.Trigger(Utility.AuthLoadingEventType.ShowCanvas, 0f, isPlayingAudio: events.isPlayingAudio);
                        }
                    }
                    DoStart();
                break;
            }
        }

        void DoStart()
        {
            StartCoroutine(IncrementProgressOverTime(duration));
        }

        System.Collections.IEnumerator IncrementProgressOverTime(float duration)
        {
            float elapsedTime = 0f;

            while (elapsedTime < duration)
            {
                // Progress is computed before time is added, so the first frame shows 0%; the loop
                // stops before reaching 1, which is why 1 is set after it.
                _progress = Mathf.Lerp(0f, 1f, elapsedTime / duration);
                elapsedTime += Time.deltaTime; 

                Utility.Singleton.MonoSingleton<Utility.BaseServiceLocator>.Inst.GetService<Utility.CanvasAuthLoading>().SetProgressbar(_progress);
                // Invariant culture keeps a dot as the decimal sign: progress 0.5 shows as "50.00"
                // with "%".
                Utility.Singleton.MonoSingleton<Utility.BaseServiceLocator>.Inst.GetService<Utility.CanvasAuthLoading>().SetLoadingSize((_progress * 100f).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture), "%");

                yield return null;
            }

            _progress = 1f;
            Utility.CavLoadingEvent.Trigger(Utility.CavLoadingEventType.LoadingFinish, 0f);
        }
    }
}
