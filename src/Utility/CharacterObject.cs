/*
 * Editor-created asset holding per-character UI settings keyed by integer ID. Each entry has an
 * enable flag, avatar centre offsets, a name colour, attack and defense skill sprites for three
 * display contexts, and a list position.
 */
using UnityEngine;

namespace Utility
{
    [System.Serializable]
    public class CharacterItem
    {
        public bool IsEnable;
        public int ID;
        public float AvatarCenterX;
        public float AvatarCenterY;
        public Color32 CharacterNameColor;
        public Sprite Sprite_Skill_Attack;
        public Sprite Sprite_Skill_Defense;
        public Sprite Sprite_Use_Skill_Attack;
        public Sprite Sprite_Use_Skill_Defense;
        public Sprite Sprite_Info_Skill_Attack;
        public Sprite Sprite_Info_Skill_Defense;
        public Vector3 CharacterUI_List_V3;
    }

    [CreateAssetMenu(fileName = "CharacterObject", menuName = "ScriptableObject/CharacterObject", order = 1)]
    public class CharacterObject : ScriptableObject
    {
        public CharacterItem[] Data;
    }
}
