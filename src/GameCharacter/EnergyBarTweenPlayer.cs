/*
 * Splits one hit's total time evenly across its result segments and fires callbacks from a DOTween
 * sequence. SetPlay stores the time and count, Play builds the sequence, and Reset stops it. Each
 * segment fires OnStart, waits one step, then fires OnComplete, and OnTotalComplete follows the
 * last segment.
 */
using System;
using DG.Tweening;
using Utility;

namespace GameCharacter
{
    public enum EnergyBarTweenPlayerType
    {
        Basic,
        Power,
    }

    /// <summary>
    /// 命中表現播放器：把一次命中的總時長平均分給每段結果，依序回呼 OnStart / OnComplete，全部播完回呼 OnTotalComplete。
    /// </summary>
    public class EnergyBarTweenPlayer : CharacterModule
    {
        public EnergyBarTweenPlayerType Type = EnergyBarTweenPlayerType.Basic;

        public Action<int, EnergyBarTweenPlayerType> OnStart;
        public Action<int, EnergyBarTweenPlayerType> OnComplete;
        public Action<EnergyBarTweenPlayerType> OnTotalComplete;

        public Sequence Sequence { get; private set; }

        private float _duration;
        private int _count;

        /// <summary>
        /// timeMs：整段命中表現的毫秒數；count：命中段數
        /// </summary>
        public void SetPlay(long timeMs, int count)
        {
            // Negative times clamp to 0 before milliseconds become seconds.
            _duration = Math.Max(0L, timeMs) / 1000f;
            _count = count;
        }

        public void Play()
        {
            Sequence?.Kill();
            var sequence = DOTween.Sequence();
            // With 900 ms and 3 segments the step is 0.3 s, so segment 1 starts at 0.3 s and
            // segment 2 at 0.6 s; a count of 0 or less appends no segments.
            float step = _count > 0 ? _duration / _count : 0f;
            for (int i = 0; i < _count; i++)
            {
                // The for-loop variable is shared across iterations, so copying it gives each
                // callback its own index.
                int index = i;
                sequence.AppendCallback(() => OnStart?.Invoke(index, Type));
                sequence.AppendInterval(step);
                sequence.AppendCallback(() => OnComplete?.Invoke(index, Type));
            }
            sequence.OnComplete(() =>
            {
                // Clears the property only if no newer Play has replaced this sequence.
                if (Sequence == sequence) Sequence = null;
                OnTotalComplete?.Invoke(Type);
            });
            sequence.SetLink(gameObject);
            Sequence = sequence;
        }

        public void Reset()
        {
            var sequence = Sequence;
            Sequence = null;
            sequence?.Kill();
            // A Play after Reset without a new SetPlay appends no segments.
            _count = 0;
        }
    }
}
