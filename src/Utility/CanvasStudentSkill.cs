/*
 * Student skill page that turns successful character|skillLevelUp replies into upgrade
 * presentations while it is shown. A StudentSkillEvent of type Open shows the page and builds one
 * StudentSkillUpgradeFx from cached prefabs. The packet listener is subscribed alongside the base
 * class's events. For each upgraded skill, the listener looks up the before and after rows in
 * SkillTable and the texts in SkillTipTable, then hands a Result to the fx.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Utility.Event;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 學員技能頁（LobbyCreate.CloneStudentSkill 登記）：開啟時建立技能升級演出，
    /// 顯示中收到 character|skillLevelUp 回覆時，把升了級的技能交給演出播放
    /// </summary>
    public class CanvasStudentSkill : PlainCanvas<StudentSkillEvent>, IEventListener<PacketHandlerEvent>
    {
        private const string SkillLevelUp = "character|skillLevelUp";

        private StudentSkillUpgradeFx _upgradeFx;

        public override void OnEventTrigger(StudentSkillEvent e)
        {
            if (e.Type != StudentSkillEventType.Open) return;
            Show($"學員技能：角色 {e.CharacterID}");
            // The fx is created on the first Open only and reused afterwards. The current child
            // count is passed along with the view prefab and the card prefabs keyed R, SR and SSR.
            _upgradeFx ??= StudentSkillUpgradeFx.Create(Load("SkillUpgradeV24View"), (RectTransform)transform, transform.childCount,
                Load("StudentSkillCardR"), Load("StudentSkillCardSR"), Load("StudentSkillCardSSR"));
        }

        public void OnEventTrigger(PacketHandlerEvent e)
        {
            // Ignores other TMs, replies that arrive while the page is hidden or before the fx
            // exists, and replies whose e is missing or non-zero. A missing e casts to null, which
            // is not equal to 0.
            if (e.TM != SkillLevelUp || !IsShow || _upgradeFx == null || (int?)e.Data["e"] != 0) return;
            int characterID = (int?)e.Data["CharacterID"] ?? 0;
            var skills = Singleton<SkillTable>.Inst;
            var tips = Singleton<SkillTipTable>.Inst;
            // A reply without Skills iterates an empty array.
            foreach (var skill in e.Data["Skills"] ?? new JArray())
            {
                // SkillID is cast with no null fallback, while FromLevel and Level default to 0.
                int id = (int)skill["SkillID"], from = (int?)skill["FromLevel"] ?? 0, to = (int?)skill["Level"] ?? 0;
                SkillClass before = skills.FindDataByIDLevel(id, from), after = skills.FindDataByIDLevel(id, to);
                // Skips skills that did not rise (e.g. from 3 to 3) and skills whose rows for
                // either level are missing from the table.
                if (to <= from || before == null || after == null) continue;
                // MaxSkillLevel is the highest SKILL_LEVEL across all of the skill's rows. The
                // description comes from comparing the long tips at the old and new levels.
                _upgradeFx.Present(new StudentSkillUpgradeFx.Result
                {
                    CharacterID = characterID, SkillID = id, SkillName = tips.FindName(id, to), Rarity = after.RARITY,
                    FromLevel = from, ToLevel = to, MaxSkillLevel = skills.FindDataByIDs(id).Max(r => r.SKILL_LEVEL),
                    // 角色等級與經驗不在用戶端資料裡：以 1 級、經驗不變演出
                    BeforeCharacterLevel = 1, AfterCharacterLevel = 1,
                    EffectBefore = before.BASE_VALUE.ToString(), EffectAfter = after.BASE_VALUE.ToString(),
                    DescriptionRichText = StudentSkillUpgradeFx.HighlightChangedNumbers(tips.FindLongTip(id, from), tips.FindLongTip(id, to)),
                });
            }
        }

        /// <summary>
        /// Packet subscription is added on top of the base registration, so the two are always
        /// registered together and removed together.
        /// </summary>
        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            EventMGR.Subscribe<PacketHandlerEvent>(this);
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            EventMGR.UnSubscribe<PacketHandlerEvent>(this);
        }

        /// <summary>
        /// Prefab loads are synchronous and go through the Addressables cache helper.
        /// </summary>
        private static GameObject Load(string key) => AddressablesManager.LoadAssetCachedSync<GameObject>(key);
    }
}
