/*
 * Checks player names and reports the first failure through a message box. Validate returns one
 * localization key for null, empty or over-12-character names. It returns another for whitespace,
 * control characters, or any banned word found anywhere in the name, ignoring case. The banned
 * list loads synchronously from Addressables on first use and is cached. A missing asset leaves
 * the list empty, so only the length and character checks apply.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Utility.Localization;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 名稱檢查：長度、空白 / 控制字元、禁用字詞（NameBannedWords.txt，一行一個，不分大小寫）。
    /// 不合格時跳訊息視窗並回傳 false。
    /// </summary>
    public class NameValidator : Singleton<NameValidator>
    {
        public const int MaxLength = 12;
        private const string BannedWordsKey = "NameBannedWords";
        private const string TooLongKey = "451";
        private const string BannedKey = "452";

        private List<string> _banned;

        public bool CheckName(string name)
        {
            var error = Validate(name);
            if (error == null)
            {
                return true;
            }
            // Shows the message without waiting for it, so the method returns false immediately.
            BaseServiceLocator.Inst.GetService<CanvasMessageBox>()
                .ShowOKWindowResult(string.Empty, LocalizationMGR.Inst.GetLocalizedString(error), false).Forget();
            return false;
        }

        /// <summary>回傳錯誤訊息的本地化鍵；合格回 null</summary>
        public string Validate(string name)
        {
            // Length counts UTF-16 code units, so a character outside the Basic Multilingual Plane
            // counts as 2.
            if (string.IsNullOrEmpty(name) || name.Length > MaxLength)
            {
                return TooLongKey;
            }
            foreach (var c in name)
            {
                if (char.IsWhiteSpace(c) || char.IsControl(c))
                {
                    return BannedKey;
                }
            }
            foreach (var word in BannedWords())
            {
                if (name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return BannedKey;
                }
            }
            return null;
        }

        private List<string> BannedWords()
        {
            if (_banned != null) return _banned;
            _banned = new List<string>();
            var handle = Addressables.LoadAssetAsync<TextAsset>(BannedWordsKey);
            var text = handle.WaitForCompletion();
            if (text != null)
            {
                // Splitting on newline and then trimming also strips the carriage return from CRLF
                // lines. Blank lines are skipped.
                foreach (var line in text.text.Split('\n'))
                {
                    var word = line.Trim();
                    if (word.Length > 0) _banned.Add(word);
                }
            }
            if (handle.IsValid()) Addressables.Release(handle);
            return _banned;
        }
    }
}
