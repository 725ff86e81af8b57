/*
 * Editor-created asset describing chapter screens. Each entry has a string key, a background
 * sprite, and a list of scenes, each scene holding an ID and a 2D position.
 */
using UnityEngine;

namespace Utility
{
    [System.Serializable]
    public class ChapterMainStoryInfo
    {
        public string ChapterMainKey;
        public Sprite Background;
        public ChapterMainScene[] Scenes;
    }
    
    [System.Serializable]
    public class ChapterMainScene
    {
        public string ID;
        public Vector2 V2;
    }

    [CreateAssetMenu(fileName = "ChapterMainObject", menuName = "ScriptableObject/ChapterMain", order = 1)]
    public class ChapterMainObject : ScriptableObject
    {
        public ChapterMainStoryInfo[] m_Data;
    }
}
