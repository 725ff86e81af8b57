/*
 * Editor-created asset listing Spine skeleton data assets, each paired with an integer ID.
 */
using Spine.Unity;
using UnityEngine;

namespace Utility
{
    [System.Serializable]
    public class AssetBuffSpineObject
    {
        public int ID;
        public SkeletonDataAsset SkeletonDataAsset;
    }

    [CreateAssetMenu(fileName = "AssetBuffSpineObject", menuName = "ScriptableObject/AssetBuffSpine", order = 1)]
    public class BuffObject : ScriptableObject
    {
        public AssetBuffSpineObject[] m_Data;
    }
}
