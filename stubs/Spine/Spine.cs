// Stand-in for the Spine runtime (namespace Spine): SkeletonData, Animation, Skin, Skeleton, AnimationState and
// TrackEntry. A placeholder skeleton has every animation asked for, each lasting one second; tracks advance by
// the time the owner passes to AnimationState.Update and raise Start/Complete/End like Spine.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class Animation
    {
        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; }
        public float Duration { get; set; }
        public override string ToString() => Name;
    }

    public class Skin
    {
        public Skin(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public class SkeletonData
    {
        /// <summary>佔位骨架的動畫長度（秒）。</summary>
        public const float PlaceholderDuration = 1f;

        public SkeletonData(string name) { Name = name; }

        public string Name { get; set; }
        public List<Animation> Animations { get; } = new List<Animation>();
        public List<Skin> Skins { get; } = new List<Skin> { new Skin("default") };

        /// <summary>佔位骨架：任何非空名稱都有一個 1 秒的動畫。</summary>
        public Animation FindAnimation(string animationName)
        {
            if (string.IsNullOrEmpty(animationName)) return null;
            var found = Animations.Find(a => a.Name == animationName);
            // Spine returns null for an unknown name; here the name gets a new one-second
            // animation, so SetAnimation throws its not-found error only for null or empty names.
            if (found == null) Animations.Add(found = new Animation(animationName, PlaceholderDuration));
            return found;
        }

        public Skin FindSkin(string skinName)
        {
            if (string.IsNullOrEmpty(skinName)) return null;
            var found = Skins.Find(s => s.Name == skinName);
            if (found == null) Skins.Add(found = new Skin(skinName));
            return found;
        }
    }

    public class Skeleton
    {
        public Skeleton(SkeletonData data) { Data = data; }

        public SkeletonData Data { get; }
        public Skin Skin { get; private set; }
        public float R { get; set; } = 1f;
        public float G { get; set; } = 1f;
        public float B { get; set; } = 1f;
        public float A { get; set; } = 1f;

        public void SetSkin(string skinName) => Skin = string.IsNullOrEmpty(skinName) ? null : Data.FindSkin(skinName);
        public void SetSkin(Skin newSkin) => Skin = newSkin;
    }

    public class TrackEntry
    {
        internal int completions;
        internal bool started, ended;

        public Animation Animation { get; internal set; }
        public int TrackIndex { get; internal set; }
        public bool Loop { get; set; }
        public float TimeScale { get; set; } = 1f;
        public float TrackTime { get; set; }
        public float Delay { get; set; }
        public float MixDuration { get; set; }
        public float Alpha { get; set; } = 1f;
        public TrackEntry Next { get; internal set; }
        public TrackEntry Previous { get; internal set; }
        public float AnimationEnd { get; set; }
        public bool IsComplete => TrackTime >= AnimationEnd;

        public event AnimationState.TrackEntryDelegate Start, Interrupt, End, Dispose, Complete;

        internal void RaiseStart() => Start?.Invoke(this);
        internal void RaiseEnd() { End?.Invoke(this); Dispose?.Invoke(this); }
        internal void RaiseComplete() => Complete?.Invoke(this);
        internal void RaiseInterrupt() => Interrupt?.Invoke(this);
        public override string ToString() => Animation == null ? "<none>" : Animation.Name;
    }

    public class AnimationStateData
    {
        public AnimationStateData(SkeletonData skeletonData) { SkeletonData = skeletonData; }
        public SkeletonData SkeletonData { get; }
        public float DefaultMix { get; set; }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationState(AnimationStateData data) { Data = data; }

        public AnimationStateData Data { get; }
        public float TimeScale { get; set; } = 1f;

        public event TrackEntryDelegate Start, Interrupt, End, Dispose, Complete;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var animation = Data.SkeletonData.FindAnimation(animationName);
            if (animation == null) throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            return SetAnimation(trackIndex, animation, loop);
        }

        /// <summary>取代軌道上目前的動畫（舊的 interrupt + end）。</summary>
        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            var current = GetCurrent(trackIndex);
            var entry = NewEntry(trackIndex, animation, loop);
            if (current != null)
            {
                Raise(current, current.RaiseInterrupt, Interrupt);
                // Spine keeps the replaced entry mixing out, raises its End later and only
                // disposes the entries queued after it; here all of them get End and Dispose at
                // once.
                Finish(current);
            }
            Expand(trackIndex);
            tracks[trackIndex] = entry;
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var animation = Data.SkeletonData.FindAnimation(animationName);
            if (animation == null) throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            return AddAnimation(trackIndex, animation, loop, delay);
        }

        /// <summary>排在軌道最後一個動畫之後；delay 小於等於 0 時接在前一個播完之後。</summary>
        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            var last = GetCurrent(trackIndex);
            if (last == null)
            {
                var first = SetAnimation(trackIndex, animation, loop);
                first.Delay = Math.Max(0f, delay);
                first.TrackTime = -first.Delay;
                return first;
            }
            while (last.Next != null) last = last.Next;
            var entry = NewEntry(trackIndex, animation, loop);
            // For example, a looping 1 s entry at TrackTime 2.3 gives a delay of 1 × (1 + 2) = 3,
            // the end of its current loop. Spine also subtracts the new entry's mix duration here.
            if (delay <= 0f) delay += last.AnimationEnd > 0f && last.Loop ? last.AnimationEnd * (1 + (int)(Math.Max(0f, last.TrackTime) / last.AnimationEnd)) : Math.Max(last.AnimationEnd, last.TrackTime);
            entry.Delay = delay;
            entry.Previous = last;
            last.Next = entry;
            return entry;
        }

        public TrackEntry GetCurrent(int trackIndex) => trackIndex >= 0 && trackIndex < tracks.Count ? tracks[trackIndex] : null;

        public void ClearTracks()
        {
            for (int i = 0; i < tracks.Count; i++) ClearTrack(i);
            tracks.Clear();
        }

        public void ClearTrack(int trackIndex)
        {
            var current = GetCurrent(trackIndex);
            if (current == null) return;
            tracks[trackIndex] = null;
            Raise(current, current.RaiseInterrupt, Interrupt);
            Finish(current);
        }

        /// <summary>前進 delta 秒：開始、每圈完成、佇列中的下一個動畫接手。</summary>
        public void Update(float delta)
        {
            // Complete is raised here inside Update; Spine raises it when the state is applied to
            // a skeleton.
            delta *= TimeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                var entry = tracks[i];
                if (entry == null) continue;
                entry.TrackTime += delta * entry.TimeScale;
                if (entry.TrackTime < 0f) continue;
                if (!entry.started)
                {
                    entry.started = true;
                    Raise(entry, entry.RaiseStart, Start);
                }
                float end = entry.AnimationEnd;
                while (GetCurrent(i) == entry && (end <= 0f ? entry.completions == 0 : entry.TrackTime >= end * (entry.completions + 1)))
                {
                    if (!entry.Loop && entry.completions > 0) break;
                    entry.completions++;
                    Raise(entry, entry.RaiseComplete, Complete);
                    if (end <= 0f || !entry.Loop) break;
                }
                var next = entry.Next;
                if (GetCurrent(i) == entry && next != null && entry.TrackTime >= next.Delay)
                {
                    float over = entry.TrackTime - next.Delay;
                    entry.Next = null;
                    next.Previous = null;
                    tracks[i] = next;
                    Finish(entry);
                    // 下一個動畫在同一個 frame 接手並吃掉剩下的時間
                    next.TrackTime = over - delta * next.TimeScale;
                    i--;
                }
            }
        }

        TrackEntry NewEntry(int trackIndex, Animation animation, bool loop)
            => new TrackEntry { TrackIndex = trackIndex, Animation = animation, Loop = loop, AnimationEnd = animation.Duration };

        void Expand(int trackIndex)
        {
            while (tracks.Count <= trackIndex) tracks.Add(null);
        }

        void Finish(TrackEntry entry)
        {
            for (var e = entry; e != null; e = e.Next)
            {
                if (e.ended) continue;
                e.ended = true;
                Raise(e, e.RaiseEnd, End);
                Dispose?.Invoke(e);
            }
        }

        static void Raise(TrackEntry entry, Action own, TrackEntryDelegate global)
        {
            // Listener exceptions are logged and swallowed here; Spine lets them propagate.
            try
            {
                own();
                global?.Invoke(entry);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
