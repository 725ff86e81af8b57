/*
 * Holds a battle player's character ID, account, nickname and title, and writes the name and title
 * into two texts found in Initialization. SetData only stores values, turning null strings into
 * empty ones, and Refresh pushes the stored text, so the screen changes only after a Refresh
 * follows SetData.
 */
using UnityEngine.UI;
using Utility;
using Utility.Other;

namespace GameCharacter
{
    /// <summary>
    /// 對戰玩家資訊：暱稱、稱號
    /// </summary>
    public class GamePlayerInfoModule : CharacterModule
    {
        public int CharacterID { get; private set; }
        public string Account { get; private set; } = "";
        private string _nickName = "";
        private string _title = "";
        private Text _txtName;
        private Text _txtTitle;

        public override void Initialization()
        {
            base.Initialization();
            _txtName = Utilities.Select(RootTransformCache, transform, "txt_Name")?.GetComponent<Text>();
            _txtTitle = Utilities.Select(RootTransformCache, transform, "txt_Title")?.GetComponent<Text>();
        }

        public void SetData(int characterID, string nickName, string title, string account)
        {
            CharacterID = characterID;
            _nickName = nickName ?? "";
            _title = title ?? "";
            Account = account ?? "";
        }

        public void Refresh()
        {
            if (_txtName != null) _txtName.text = _nickName;
            if (_txtTitle != null) _txtTitle.text = _title;
        }
    }
}
