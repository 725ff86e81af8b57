/*
 * Keeps a banned-word list taken from the first serialized entry named BAN_WORDS. It stores the
 * words both as an ordered list and as a case-insensitive set for exact-word checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    public class DisableLanguageTable : Singleton<DisableLanguageTable>
    {
        private const string BAN_WORDS_KEY = "BAN_WORDS";

        private HashSet<string> _disableLanguageSet;
        private List<string> _disableLanguageList;

        public void SaveData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                Singleton<TableCheck>.Inst.CheckTableList.Add("DisableLanguage _ False");
                return;
            }

            // Recorded as loaded before parsing, whether or not a BAN_WORDS entry is found.
            Singleton<TableCheck>.Inst.CheckTableList.Add("DisableLanguage _ True");

            List<DisableLanguageParse> list = TableJson.DeserializeList<DisableLanguageParse>(data, "DisableLanguage");

            _disableLanguageList = new List<string>();
            // OrdinalIgnoreCase lets ContainsWord match regardless of letter case. The list keeps
            // the words and any duplicates exactly as given.
            _disableLanguageSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (DisableLanguageParse parse in list)
            {
                if (parse.Name != BAN_WORDS_KEY) continue;
                // Only the first BAN_WORDS entry is read. A null Data there ends the load with
                // both collections empty.
                if (parse.Data == null) return;

                foreach (string word in parse.Data)
                {
                    _disableLanguageList.Add(word);
                    _disableLanguageSet.Add(word);
                }

                return;
            }
        }

        public List<string> GetAllDisableLanguage()
        {
            return _disableLanguageList ?? new List<string>();
        }

        public bool ContainsWord(string word)
        {
            // Matches whole entries only, not words embedded in a longer string. Before any load
            // it returns false.
            return _disableLanguageSet != null && _disableLanguageSet.Contains(word);
        }
    }

    [Serializable]
    public class DisableLanguageParse
    {
        public string Name;
        public List<string> Data;
    }
}
