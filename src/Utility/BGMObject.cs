/*
 * Editor-created asset listing background music clips, each paired with a string ID.
 */
using UnityEngine;

namespace Utility
{
    [System.Serializable]
    public class BGMInfo
    {
        public string ID;
        public AudioClip BGM;
    }

    [CreateAssetMenu(fileName = "BGMObject", menuName = "ScriptableObject/BGM", order = 1)]
    public class BGMObject : ScriptableObject
    {
        public BGMInfo[] m_Data;
    }
}
