/*
 * ScriptableObject asset holding named clip entries. ReadData scans them in order, skips null
 * entries, and returns the first whose Name equals the argument exactly. It returns null when the
 * array is null or nothing matches.
 */
using System;
using UnityEngine;

namespace Utility
{
    [Serializable]
    public class ClipInfo
    {
        /// <summary>清單內查找用的名稱</summary>
        public string Name;
        public int ID;
        public AudioClip Clip;
    }

    /// <summary>
    /// 音效清單（Addressables：SoundListBGM、SoundListGameSFX…）
    /// </summary>
    [CreateAssetMenu(fileName = "SoundList", menuName = "ScriptableObject/SoundList", order = 1)]
    public class SoundListSO : ScriptableObject
    {
        public ClipInfo[] ClipInfos;

        /// <summary>
        /// 依名稱取音效；找不到回傳 null
        /// </summary>
        public ClipInfo ReadData(string name)
        {
            if (ClipInfos == null) return null;
            foreach (var info in ClipInfos)
            {
                if (info != null && info.Name == name) return info;
            }
            return null;
        }
    }
}
