/*
 * Singleton holding the character ID chosen for battle while editing.
 */
using Utility.Singleton;

namespace Utility
{
    /// <summary>玩家編輯中的出戰設定</summary>
    public class UserEditorHandler : Singleton<UserEditorHandler>
    {
        public int FightCharacterID;
    }
}
