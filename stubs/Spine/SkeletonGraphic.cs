// Stand-in for spine-unity (namespace Spine.Unity): SkeletonDataAsset (an art placeholder) and SkeletonGraphic,
// a UI Graphic whose AnimationState advances every frame it is active (its Update), by scaled or unscaled time.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    /// <summary>美術佔位：只帶名字，骨架資料有任何被要求的動畫（各 1 秒）。</summary>
    public class SkeletonDataAsset : ScriptableObject
    {
        SkeletonData skeletonData;

        public float scale = 0.01f;
        public float defaultMix;

        /// <summary>
        /// quiet is ignored and no skeleton file is read; the data is built only from the asset's
        /// name.
        /// </summary>
        public SkeletonData GetSkeletonData(bool quiet) => skeletonData ??= new SkeletonData(name);

        public AnimationStateData GetAnimationStateData() => new AnimationStateData(GetSkeletonData(true)) { DefaultMix = defaultMix };

        public void Clear() => skeletonData = null;
    }

    public class SkeletonGraphic : MaskableGraphic
    {
        sealed class Runtime
        {
            public SkeletonDataAsset asset;
            public Skeleton skeleton;
            public AnimationState state;
        }

        // 執行期資料不放在欄位裡，Instantiate 的複本會自己重新初始化
        static readonly ConditionalWeakTable<SkeletonGraphic, Runtime> runtimes = new ConditionalWeakTable<SkeletonGraphic, Runtime>();

        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public string startingAnimation;
        public bool startingLoop;
        public float timeScale = 1f;
        public bool freeze;
        public bool unscaledTime;

        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;
        public bool IsValid => runtimes.TryGetValue(this, out var r) && r.skeleton != null;
        public Skeleton Skeleton => Current()?.skeleton;
        public SkeletonData SkeletonData => Skeleton?.Data;
        public AnimationState AnimationState => Current()?.state;

        Runtime Current()
        {
            Initialize(false);
            return runtimes.TryGetValue(this, out var r) ? r : null;
        }

        /// <summary>依 skeletonDataAsset 建立骨架與 AnimationState；overwrite 時重建並清掉原本的軌道。</summary>
        public void Initialize(bool overwrite)
        {
            // spine-unity skips reinitializing whenever the graphic is already valid; this stub
            // also rebuilds when skeletonDataAsset has changed.
            if (!overwrite && runtimes.TryGetValue(this, out var old) && old.asset == skeletonDataAsset) return;
            Clear();
            // 沒有資料時用無名佔位骨架，讓動畫呼叫照常運作
            var data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : new SkeletonData("");
            var r = new Runtime
            {
                asset = skeletonDataAsset,
                skeleton = new Skeleton(data),
                state = new AnimationState(skeletonDataAsset != null ? skeletonDataAsset.GetAnimationStateData() : new AnimationStateData(data)),
            };
            runtimes.Add(this, r);
            if (!string.IsNullOrEmpty(initialSkinName)) r.skeleton.SetSkin(initialSkinName);
            if (!string.IsNullOrEmpty(startingAnimation)) r.state.SetAnimation(0, startingAnimation, startingLoop);
            SetVerticesDirty();
        }

        public void Clear() => runtimes.Remove(this);


        public static SkeletonGraphic NewSkeletonGraphicGameObject(SkeletonDataAsset skeletonDataAsset, Transform parent, Material material)
        {
            var go = new GameObject("New Spine GameObject", typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            var graphic = go.AddComponent<SkeletonGraphic>();
            graphic.skeletonDataAsset = skeletonDataAsset;
            graphic.material = material;
            graphic.Initialize(false);
            return graphic;
        }

        protected override void Awake()
        {
            base.Awake();
            Initialize(false);
        }

        public virtual void Update()
        {
            if (freeze || !runtimes.TryGetValue(this, out var r)) return;
            r.state.Update((unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * timeScale);
        }
    }
}
