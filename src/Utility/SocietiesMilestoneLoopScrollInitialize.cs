/*
 * Serves a LoopScrollRect as both its cell source and its data source. Initialize must run first:
 * it takes the content's first child as a hidden template and hooks itself into the scroll.
 * SetListBank then sets the row count and refills the cells. Cells are cloned from the template on
 * demand and pooled when the scroll returns them. ProvideData fills three text nodes from the tier
 * at each index, using the MyDamage, HasMyDamage and PendingSettle values set by the caller.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Utility
{
    /// <summary>
    /// 里程碑各階的捲動列表：每列顯示傷害門檻、獎勵數量與狀態（已領取 / 已達成 / 結算後發放 / 差距）。
    /// 列模板為 content 下第一個子節點（txt_Target、txt_Reward、txt_State）。
    /// </summary>
    public class SocietiesMilestoneLoopScrollInitialize : MonoBehaviour, LoopScrollPrefabSource, LoopScrollDataSource
    {
        public long MyDamage;
        public bool HasMyDamage;
        public int TierCount;
        /// <summary>本週尚未結算：達成的階顯示「結算後發放」</summary>
        public bool PendingSettle;

        private LoopScrollRect _scroll;
        private GameObject _template;
        private readonly Stack<GameObject> _pool = new Stack<GameObject>();
        private List<SocietiesMilestoneInfo> _list = new List<SocietiesMilestoneInfo>();

        public void Initialize()
        {
            _scroll = GetComponent<LoopScrollRect>();
            // With no scroll rect or an empty content, nothing is hooked up, and later SetListBank
            // calls only store the list.
            if (_scroll == null || _scroll.content == null || _scroll.content.childCount == 0) return;
            _template = _scroll.content.GetChild(0).gameObject;
            // The template stays hidden and is only cloned, so it never shows as a row.
            _template.SetActive(false);
            _scroll.prefabSource = this;
            _scroll.dataSource = this;
        }

        public void SetListBank(List<SocietiesMilestoneInfo> list)
        {
            _list = list ?? new List<SocietiesMilestoneInfo>();
            // Before Initialize the list is kept but the scroll is not refreshed, so the call
            // order matters.
            if (_scroll == null) return;
            _scroll.totalCount = _list.Count;
            _scroll.RefillCells();
        }

        public GameObject GetObject(int index)
        {
            if (_template == null) return null;
            // Reuses the most recently returned cell if any, otherwise clones the template under
            // content.
            GameObject go = _pool.Count > 0 ? _pool.Pop() : Instantiate(_template, _scroll.content, false);
            go.SetActive(true);
            return go;
        }

        public void ReturnObject(Transform trans)
        {
            trans.gameObject.SetActive(false);
            _pool.Push(trans.gameObject);
        }

        public void ProvideData(Transform cell, int idx)
        {
            // An out-of-range index or a null tier leaves the cell as it is, keeping whatever text
            // it last showed.
            SocietiesMilestoneInfo tier = idx >= 0 && idx < _list.Count ? _list[idx] : null;
            if (tier == null) return;
            cell.name = "Tier_" + idx;
            SetText(cell, "txt_Target", SocietiesBossDefine.DamageText(tier.TargetDamage));
            SetText(cell, "txt_Reward", "×" + tier.Amount);
            SetText(cell, "txt_State", StateText(tier));
        }

        private string StateText(SocietiesMilestoneInfo tier)
        {
            if (tier.Received) return "已領取";
            // A tier counts as reached if either its own flag or the panel's damage against the
            // target says so.
            bool reached = tier.Reached || (HasMyDamage && MyDamage >= tier.TargetDamage);
            // Received wins over reached, and reached shows the pending text only while the week
            // awaits settlement.
            if (reached) return PendingSettle ? SocietiesBossDefine.Msg(31362, "結算後系統自動發放") : SocietiesBossDefine.Msg(780, "已達成");
            // Example: target 10,000 and damage 7,500 give "差 2,500"; without a damage record the
            // row shows a dash.
            return HasMyDamage ? "差 " + SocietiesBossDefine.DamageText(tier.TargetDamage - MyDamage) : "—";
        }

        private static void SetText(Transform cell, string node, string value)
        {
            Text text = cell.Find(node)?.GetComponent<Text>();
            // Missing nodes or Text components are skipped silently.
            if (text != null) text.text = value;
        }
    }
}
