/*
 * Handles the spec list packet by passing each table's JSON text to its loader. The first list
 * runs in order, and each loader is guarded so one failure is logged while the rest continue;
 * every KeySetting loader gets the same KeySetting text. The event milestone table is then built.
 * The flat row tables load only when their key holds a JSON array. Finally the TableCheck entries
 * are logged.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// spec|list 設定清單：每張表的列交給該表的載入方法，KeySetting 交給各參數表。
    /// 順序有相依：Item 在 Season 前，ClubSetting 在 ClubUpLv／ClubWeekBoss 前，
    /// Season → SeasonEvent → SeasonMission → EventMilestone。
    /// </summary>
    public class SpecListComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            string keySetting = Text(data["KeySetting"]);
            // This is a list of pairs, not a dictionary. KeySetting repeats, which a dictionary
            // initializer would reject with an exception, and the loaders must run in the listed
            // order.
            var loaders = new List<KeyValuePair<string, Action<string>>>
            {
                Pair("Items", Singleton<ItemTable>.Inst.SaveData),
                Pair("KeySetting", Singleton<ClubSettingTable>.Inst.SaveData),
                Pair("KeySetting", Singleton<FightingSettingTable>.Inst.SaveData),
                Pair("KeySetting", Singleton<SignInviteSettingTable>.Inst.SaveData),
                Pair("KeySetting", Singleton<EventMilestoneTable>.Inst.SaveKeySetting),
                Pair("AccountUpLvs", Singleton<AccountUpLvTable>.Inst.SaveData),
                Pair("Achievements", Singleton<AchievementTable>.Inst.SaveData),
                Pair("Boards", Singleton<BoardTable>.Inst.SaveData),
                Pair(ClubUpLvTable.TableName, Singleton<ClubUpLvTable>.Inst.SaveData),
                Pair(ClubWeekBossTable.TableName, Singleton<ClubWeekBossTable>.Inst.SaveData),
                Pair(DiceMapCellTable.TableName, Singleton<DiceMapCellTable>.Inst.SaveData),
                Pair("DisableLanguages", Singleton<DisableLanguageTable>.Inst.SaveData),
                Pair("GachaExchanges", Singleton<GachaExchangeTable>.Inst.SaveData),
                Pair("Icons", Singleton<IconTable>.Inst.SaveData),
                Pair(InvitePrizeTable.TableName, Singleton<InvitePrizeTable>.Inst.SaveData),
                Pair("Scores", Singleton<ScoreTable>.Inst.SaveData),
                Pair(SigninTable.TableName, Singleton<SigninTable>.Inst.SaveData),
                Pair("SkillPerformances", Singleton<SkillPerformanceTable>.Inst.SaveData),
                Pair("Skills", Singleton<SkillTable>.Inst.SaveData),
                Pair("Ranks", Singleton<RankTable>.Inst.SaveData),
                Pair("PassTickets", Singleton<PassTicketsTable>.Inst.SaveData),
                Pair(MiniGameLevelTable.TableName, Singleton<MiniGameLevelTable>.Inst.SaveSpecList),
                Pair(SeasonTable.TableName, Singleton<SeasonTable>.Inst.SaveSpecList),
                Pair(SeasonEventTable.TableName, Singleton<SeasonEventTable>.Inst.SaveSpecList),
                Pair(SeasonMissionTable.TableName, Singleton<SeasonMissionTable>.Inst.SaveSpecList),
            };
            foreach (var loader in loaders)
            {
                try
                {
                    // A missing or null key still calls the loader, with an empty string. For
                    // example, with no "Icons" field, IconTable receives "".
                    loader.Value(loader.Key == "KeySetting" ? keySetting : Text(data[loader.Key]));
                }
                catch (Exception e)
                {
                    // 一張表壞掉不影響其他表
                    Debug.LogError($"[SpecList] {loader.Key} 載入失敗：{e.Message}");
                }
            }
            // Runs only after every loader in the first list, including the milestone key settings
            // and season tables, has been called. It is outside the try, so an exception here ends
            // Process before the flat tables load.
            Singleton<EventMilestoneTable>.Inst.BuildFromSpecList();
            // 平鋪列的表：清單有帶才載入
            var flat = new List<KeyValuePair<string, Action<string>>>
            {
                Pair("Character", Singleton<CharacterTable>.Inst.SaveData),
                Pair("CharacterLevel", Singleton<CharacterLevelTable>.Inst.SaveData),
                Pair("Skin", Singleton<SkinTable>.Inst.SaveData),
                Pair("Store", Singleton<StoreTable>.Inst.SaveData),
                Pair("Monster", Singleton<DataTable.MonsterTable>.Inst.SaveData),
                Pair("ClubDayBoss", Singleton<ClubDayBossTable>.Inst.SaveData),
                Pair("Scene", json => Singleton<SceneTable>.Inst.SaveData(JsonConvert.DeserializeObject<List<SceneClass>>(json))),
            };
            foreach (var loader in flat)
            {
                // Unlike the first list, a missing, null or non-array value skips the loader, so
                // this packet leaves that table unchanged. The Scene entry deserializes to
                // List<SceneClass> itself before calling its table.
                if (data[loader.Key] is JArray)
                    loader.Value(Text(data[loader.Key]));
            }
            // Logs the TableCheck entries joined with ", ". This class adds none of them itself.
            Debug.Log("[SpecList] " + string.Join(", ", Singleton<TableCheck>.Inst.CheckTableList));
        }

        private static KeyValuePair<string, Action<string>> Pair(string key, Action<string> save)
        {
            return new KeyValuePair<string, Action<string>>(key, save);
        }

        /// <summary>沒有這個鍵時給空字串（表格保留舊資料並記失敗）</summary>
        private static string Text(JToken token)
        {
            // Serializes compactly with Formatting.None. A string value comes out as quoted JSON
            // text, not its bare content.
            return token == null || token.Type == JTokenType.Null ? string.Empty : token.ToString(Formatting.None);
        }
    }
}
