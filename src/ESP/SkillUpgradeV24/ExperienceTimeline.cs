/*
 * Animates the experience bar over time. Each Add call turns an experience gain into fill time, at
 * 0.5 s per full level. Every time a level is crossed, it appends a LevelPulse with the time at
 * which the bar fills. Callers read Level and Fill for the current state.
 */
using System;
using System.Collections.Generic;

namespace ESP.SkillUpgradeV24
{
    /// <summary>
    /// 經驗條時間軸：每次加經驗接在上一段之後填條，每跨過一級記下一個脈衝（時間為 unscaled 時間）。
    /// 最後一級（滿級）不再累積經驗。
    /// </summary>
    public sealed class ExperienceTimeline
    {
        public struct LevelPulse
        {
            public float time;
            public int level;
        }

        // 填滿一整級所需秒數
        private const float FILL_SEC_PER_LEVEL = 0.5f;

        public readonly List<LevelPulse> pulses = new List<LevelPulse>();

        private readonly ExperienceLevel[] _levels;
        private int _index;
        private int _xp;
        private float _endTime;

        public ExperienceTimeline() : this(Array.Empty<ExperienceLevel>(), 0)
        {
        }

        public ExperienceTimeline(ExperienceLevel[] levels, int xp)
        {
            _levels = levels;
            _xp = xp;
        }

        public int Level => _levels.Length == 0 ? 0 : _levels[_index].level;

        public float Fill => _index >= _levels.Length - 1 ? 1f : (float)_xp / _levels[_index].requirement;

        public void Add(int gain, float now)
        {
            // A gain that arrives while an earlier fill is still running is queued after that fill
            // ends, not started from now.
            float time = Math.Max(now, _endTime);
            while (gain > 0 && _index < _levels.Length - 1)
            {
                int requirement = _levels[_index].requirement;
                int step = Math.Min(gain, requirement - _xp);
                // Example: requirement 100, xp 50, gain 120, now 10. The first step is 50, so time
                // becomes 10.25 and a pulse is added. If the next requirement is 100, the
                // remaining 70 adds 0.35 s, ending at 10.6 with xp 70.
                time += FILL_SEC_PER_LEVEL * step / requirement;
                gain -= step;
                _xp += step;
                if (_xp < requirement)
                {
                    break;
                }

                // When the last level is reached, the while condition stops the loop and any
                // leftover gain is dropped.
                _index++;
                _xp = 0;
                pulses.Add(new LevelPulse { time = time, level = _levels[_index].level });
            }

            _endTime = time;
        }
    }
}
