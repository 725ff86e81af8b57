/*
 * Builds and drives a modal table of grade rewards for a club boss: a title, a cloned subtitle, a
 * header row and one data row per rank from 4 down to 0, each showing the remaining-HP threshold
 * and one reward cell per difficulty 1..3. The constructor resolves prefab nodes through the
 * shared cache, lays them out in fixed design coordinates, clones the row template six times,
 * wires the mask and close button to Hide, and leaves the root inactive. Each Show refills every
 * text from SocietiesBossDefine for the given day boss. It then recolors the header, the result
 * row and the current difficulty's column. _rows holds the header at index 0 and the data rows
 * after it, in RowRanks order.
 */
namespace Utility
{
    using System;
    using System.Collections.Generic;
    using Lobby;
    using UnityEngine;
    using UnityEngine.UI;
    using Utility.Extensions;
    using Utility.Other;

    /// <summary>
    /// 評級獎勵表彈窗：標題「評級與獎勵」+ 副標「(社團獎章)」；表頭 + 排名 4-3-2-1-0 五列（末列 0 = 討伐失敗）；
    /// 5 欄：排名 / 剩餘血量 / 難度 1..3 的獎勵。開啟時依 day boss 難度高亮該獎勵欄，依討伐結果高亮該列；
    /// - = 該列無獎勵。關閉按鈕 + 蒙版僅關本彈窗（開啟期間隱藏頁面關閉提示）。
    /// </summary>
    public sealed class SocietiesGradeRewardPopup
    {
        /// <summary>
        /// These names are looked up with Utilities.Select against the cache and root given to the
        /// constructor. The row-level names further down are found with Transform.Find inside each
        /// cloned row instead.
        /// </summary>
        private const string NodeRoot = "GradeRewardPopup";
        private const string NodeMask = "img_GradeRewardMask";
        private const string NodePanel = "img_GradeRewardPanel";
        private const string NodeTitle = "txt_GradeRewardTitle";
        private const string NodeColumnHighlight = "img_GradeRewardColumn";
        private const string NodeRowTemplate = "GradeRewardRow";
        private const string NodeClose = "btn_GradeRewardClose";
        private const string NodeCloseLabel = "txt_GradeRewardClose";
        private const string NodePageCloseHint = "txt_Black";
        private const string NodeRowHighlight = "img_RowHighlight";  // prefab 的整列高亮兄弟 image（隱藏）
        private const string NodeRowLine = "img_RowLine";
        /// <summary>
        /// A cell's name is this prefix plus its column index, so column 3 is looked up as
        /// txt_Col3.
        /// </summary>
        private const string NodeCellPrefix = "txt_Col";  // cell Text：txt_Col0..4
        private const int ColumnCount = 5;
        /// <summary>
        /// Columns 2, 3 and 4 hold difficulties 1, 2 and 3, so the column for difficulty d is
        /// FirstTierColumn + d - 1.
        /// </summary>
        private const int FirstTierColumn = 2;  // 獎勵欄從 col 2 起算

        // ===== spec（設計座標 974×1132）=====
        private const float TitleY = 485f;
        private const int TitleFontSize = 44;
        private const float SubtitleY = 418.5f;
        private const int SubtitleFontSize = 29;
        private const float HeaderY = 314f;
        private const float HeaderHeight = 58f;
        private const int HeaderFontSize = 30;
        private const float FirstRowY = 217f;  // rank-4 行中心
        /// <summary>
        /// Data row n (1-based in _rows) is centered at FirstRowY - RowPitch*(n-1), which gives
        /// 217, 92, -33, -158 and -283 for ranks 4 to 0.
        /// </summary>
        private const float RowPitch = 125f;
        private const float RowChamfer = 14f;
        /// <summary>
        /// Cells are centered vertically, so a 68-high cell inside a 116-high row leaves equal
        /// margins above and below.
        /// </summary>
        private const float CellHeight = 68f;
        private const int HpFontSize = 31;
        private const int RewardFontSize = 37;
        private const float CloseY = -468.5f;
        private const int CloseFontSize = 40;
        private const int ActiveOutlineSamples = 2;  // 本難度高亮格外描邊的取樣數
        /// <summary>
        /// Every reward column of the rank-0 row shows this, and the reward matrix is not consulted
        /// for that row.
        /// </summary>
        private const string RewardCellNone = "—";
        /// <summary>
        /// Each message id is passed to SocietiesBossDefine.Msg together with the matching built-in
        /// string below.
        /// </summary>
        private const int MsgTitle = 31176;
        private const int MsgRankHeader = 31119;
        private const int MsgHpHeader = 31181;
        private const int MsgClose = 7061;
        private const string TxtTitle = "評級與獎勵";
        private const string TxtClubMedal = "社團獎章";
        private const string TxtSubtitleFormat = "({0})";
        private const string TxtRankHeader = "評級";
        private const string TxtHpHeader = "剩餘血量";
        private const string TxtClose = "關閉";

        // ===== 配色 =====
        private static readonly Color HeaderColor = new Color32(102, 129, 142, 255);   // 表頭灰
        /// <summary>
        /// Only the header cell of the current difficulty gets this color. The other two are reset
        /// to HeaderColor on every Show.
        /// </summary>
        private static readonly Color HeaderActiveColor = new Color32(210, 131, 24, 255);  // 本難度表頭深橘高亮
        private static readonly Color HpColor = new Color32(89, 107, 117, 255);  // 剩餘血量
        private static readonly Color RewardColor = new Color32(53, 53, 53, 255);
        private static readonly Color RowColor = new Color32(233, 238, 240, 255);
        /// <summary>
        /// The result row's card uses RowActiveColor and its difficulty background uses
        /// CellActiveColor. All other rows keep RowColor and CellColor.
        /// </summary>
        private static readonly Color RowActiveColor = new Color32(255, 230, 167, 255);  // 討伐結果列底
        private static readonly Color CellColor = new Color32(255, 240, 206, 255);
        private static readonly Color CellActiveColor = new Color32(246, 184, 60, 255);
        private static readonly Color OutlineColor = new Color32(53, 53, 53, 255);          // 本難度高亮格外描邊
        private static readonly Vector2 ActiveOutlineDistance = new Vector2(2f, -2f);

        // 各列評級（0 = 討伐失敗）；表由高到低。
        private static readonly int[] RowRanks = { 4, 3, 2, 1, 0 };

        private static readonly Vector2 PanelSize = new Vector2(974f, 1132f);
        private static readonly Vector2 SubtitleSize = new Vector2(760f, 47f);
        private static readonly Vector2 RowSize = new Vector2(866f, 116f);

        // 5 欄置中 x（設計）與各欄寬：排名 / 剩餘血量 / 難度 1..3 獎勵。
        private static readonly float[] ColumnX = { -343f, -154f, 43f, 197f, 351f };
        private static readonly float[] ColumnWidth = { 166f, 192f, 146f, 146f, 146f };

        // 排名圖示（依 rank 取 sprite；無 sprite 則留文字欄）與其在列內的置中位置。
        private static readonly Vector2 BadgeSize = new Vector2(130f, 113f);
        private static readonly Vector2 BadgeOffset = new Vector2(-348f, -2.5f);

        private static readonly Vector2 CloseSize = new Vector2(495f, 122f);
        private static readonly Vector2 CloseLabelOffset = new Vector2(-1.5f, 1.5f);

        /// <summary>
        /// This is null when the root node is missing, and Show then returns at once.
        /// </summary>
        private readonly GameObject _root;
        private readonly Text _txtTitle;
        private readonly Text _txtSubtitle;
        private readonly Text _txtClose;
        /// <summary>
        /// The hint is hidden while the popup is open and turned on again by Hide.
        /// </summary>
        private readonly GameObject _pageCloseHint;
        /// <summary>
        /// Index 0 is the header and indices 1..5 are data rows. The list stays empty if the row
        /// template was not found.
        /// </summary>
        private readonly List<Row> _rows = new List<Row>();
        /// <summary>
        /// The array is indexed directly by rank, so rank 0's badge is at index 0. It may be null.
        /// </summary>
        private readonly Sprite[] _rankBadges;

        /// <summary>
        /// Because it reads activeSelf, it reports the popup's own flag even when a parent object
        /// is inactive.
        /// </summary>
        public bool IsOpened { get { return this._root != null && this._root.activeSelf; } }

        public SocietiesGradeRewardPopup(Dictionary<string, GameObject> cache, Transform root, Sprite[] rankBadges = null)
        {
            // Without the root node the constructor stops here, so every other field stays null
            // and _rows stays empty.
            this._root = Utilities.Select(cache, root, NodeRoot);
            if (this._root == null) return;
            this._rankBadges = rankBadges;

            // The title and close label are resolved before ApplyPanelLayout, which repositions
            // and resizes them.
            this._txtTitle = Utilities.Select(cache, root, NodeTitle)?.GetComponent<Text>();
            this._txtClose = Utilities.Select(cache, root, NodeCloseLabel)?.GetComponent<Text>();
            this._pageCloseHint = Utilities.Select(cache, root, NodePageCloseHint);

            // 隱藏 prefab 的整欄高亮。
            Utilities.Select(cache, root, NodeColumnHighlight)?.SetActive(false);

            this.ApplyPanelLayout(
                Utilities.Select(cache, root, NodePanel),
                Utilities.Select(cache, root, NodeClose)
            );
            // The subtitle is cloned from the title after layout. Its own font, color, position
            // and size then replace the copied values.
            this._txtSubtitle = SocietiesGradeRewardPopup.BuildSubtitle(this._txtTitle);
            this.BuildRows(Utilities.Select(cache, root, NodeRowTemplate));

            // The mask and the close button both call Hide, so clicking outside the panel closes
            // only this popup.
            SocietiesGradeRewardPopup.BindClick(Utilities.Select(cache, root, NodeMask), this.Hide);
            SocietiesGradeRewardPopup.BindClick(Utilities.Select(cache, root, NodeClose), this.Hide);

            CloseHintFlash.AttachIn(this._root.transform);

            // The popup starts hidden and appears only after Show is called.
            this._root.SetActive(false);
        }

        /// <summary>開啟；難度由 dayBossID 推得（1..3 決定高亮哪個獎勵欄，其餘不亮）；
        /// rank = 本次討伐結果（用於高亮那一列，0 不亮）。</summary>
        public void Show(long dayBossID, int rank)
        {
            if (this._root == null) return;

            // Texts, table contents and highlights are all reapplied on each call, so a new
            // dayBossID or rank fully replaces the previous state.
            this.ApplyTexts();
            this.ApplyTable(dayBossID);
            // The difficulty is derived from the day boss id. A value outside 1..3 leaves every
            // reward column unhighlighted and hides the column backgrounds.
            this.ApplyHighlight(SocietiesBossDefine.DifficultyOfDayBossID(dayBossID), rank);

            if (this._pageCloseHint != null) this._pageCloseHint.SetActive(false);
            // In UGUI, later siblings draw on top, so moving the root last puts the popup over its
            // siblings.
            this._root.transform.SetAsLastSibling();
            this._root.SetActive(true);
        }

        public void Hide()
        {
            // Hide turns the page close hint on regardless of whether it was active before Show.
            if (this._root != null) this._root.SetActive(false);
            if (this._pageCloseHint != null) this._pageCloseHint.SetActive(true);
        }

        /// <summary>
        /// Sets the panel size, title position and font, and the close button with its label, to
        /// design coordinates. Any node that is missing is skipped.
        /// </summary>
        private void ApplyPanelLayout(GameObject panel, GameObject close)
        {
            if (panel != null && panel.transform is RectTransform panelRect)
            {
                panelRect.sizeDelta = SocietiesGradeRewardPopup.PanelSize;
            }
            if (this._txtTitle != null)
            {
                this._txtTitle.rectTransform.anchoredPosition = new Vector2(0f, SocietiesGradeRewardPopup.TitleY);
                this._txtTitle.fontSize = SocietiesGradeRewardPopup.TitleFontSize;
            }
            if (close != null && close.transform is RectTransform closeRect)
            {
                closeRect.anchoredPosition = new Vector2(0f, SocietiesGradeRewardPopup.CloseY);
                closeRect.sizeDelta = SocietiesGradeRewardPopup.CloseSize;
            }
            if (this._txtClose != null)
            {
                this._txtClose.rectTransform.anchoredPosition = SocietiesGradeRewardPopup.CloseLabelOffset;
                this._txtClose.fontSize = SocietiesGradeRewardPopup.CloseFontSize;
                this._txtClose.color = SocietiesGradeRewardPopup.RewardColor;
            }
        }

        /// <summary>
        /// Returns null when there is no title, and SetText then ignores the subtitle.
        /// </summary>
        private static Text BuildSubtitle(Text title)
        {
            if (title == null) return null;
            // Passing false for worldPositionStays keeps local values, so the clone sits under the
            // title's parent with the title's local layout until the overrides below are applied.
            Text subtitle = UnityEngine.Object.Instantiate(title, title.transform.parent, false);
            subtitle.name = "txt_GradeRewardSubtitle";
            subtitle.fontSize = SocietiesGradeRewardPopup.SubtitleFontSize;
            subtitle.fontStyle = FontStyle.Normal;
            subtitle.color = SocietiesGradeRewardPopup.HeaderColor;
            // Turning raycastTarget off keeps the subtitle from intercepting clicks meant for the
            // panel.
            subtitle.raycastTarget = false;
            var rect = subtitle.rectTransform;
            rect.anchoredPosition = new Vector2(0f, SocietiesGradeRewardPopup.SubtitleY);
            rect.sizeDelta = SocietiesGradeRewardPopup.SubtitleSize;
            return subtitle;
        }

        /// <summary>
        /// Clones the template once for the header and once per RowRanks entry, six rows in all,
        /// then hides the template so only the clones show.
        /// </summary>
        private void BuildRows(GameObject template)
        {
            if (template == null) return;
            // The loop uses <= because row 0 is the header and rows 1..5 map to RowRanks[row - 1].
            for (int row = 0; row <= SocietiesGradeRewardPopup.RowRanks.Length; row++)
            {
                bool isHeader = row == 0;
                GameObject go = UnityEngine.Object.Instantiate(template, template.transform.parent);
                go.name = SocietiesGradeRewardPopup.NodeRowTemplate + "_" + row;
                // Clones copy the template's active state, so activating them here keeps them
                // visible even though the template is deactivated at the end.
                go.SetActive(true);
                var entry = new Row
                {
                    Rect = go.transform as RectTransform,
                    Cells = new Text[SocietiesGradeRewardPopup.ColumnCount],
                    Outlines = new BoxOutline[SocietiesGradeRewardPopup.ColumnCount],
                };
                // For example, row 3 gives 217 - 125*2 = -33, while the header row always sits at
                // 314.
                entry.Rect.anchoredPosition = new Vector2(
                    0f,
                    isHeader
                        ? SocietiesGradeRewardPopup.HeaderY
                        : SocietiesGradeRewardPopup.FirstRowY - SocietiesGradeRewardPopup.RowPitch * (row - 1)
                );
                // The header keeps the full row width but is only 58 high.
                entry.Rect.sizeDelta = isHeader
                    ? new Vector2(SocietiesGradeRewardPopup.RowSize.x, SocietiesGradeRewardPopup.HeaderHeight)
                    : SocietiesGradeRewardPopup.RowSize;

                // 隱藏 prefab 的整列高亮與分隔線。
                go.transform.Find(SocietiesGradeRewardPopup.NodeRowHighlight)?.gameObject.SetActive(false);
                go.transform.Find(SocietiesGradeRewardPopup.NodeRowLine)?.gameObject.SetActive(false);

                // 本難度欄底（prefab 無）：圓角矩形，置底；僅有難度時顯示（ApplyHighlight）。
                if (!isHeader)
                {
                    // The difficulty background starts 146 wide and centered at x 0.
                    // ApplyHighlight later moves it to the current difficulty's column, recolors
                    // it and toggles it.
                    entry.Column = ResultShapeGraphic.Create(
                        "img_RowColumn",
                        go.transform,
                        ResultShapeGraphic.ShapeType.RoundedRect,
                        SocietiesGradeRewardPopup.CellColor,
                        0f
                    );
                    // Column goes to the first sibling here, and Card is moved to the first
                    // sibling right after. That leaves Card at index 0 beneath Column, with both
                    // drawn behind the prefab's cells.
                    entry.Column.transform.SetAsFirstSibling();
                    SocietiesGradeRewardPopup.SetCenter(
                        entry.Column.rectTransform,
                        0f, 0f,
                        SocietiesGradeRewardPopup.ColumnWidth[SocietiesGradeRewardPopup.FirstTierColumn],
                        SocietiesGradeRewardPopup.RowSize.y
                    );

                    // 整列切角卡片底（置底）。
                    entry.Card = ResultShapeGraphic.Create(
                        "img_RowCard",
                        go.transform,
                        ResultShapeGraphic.ShapeType.Chamfer,
                        SocietiesGradeRewardPopup.RowColor,
                        SocietiesGradeRewardPopup.RowChamfer
                    );
                    entry.Card.transform.SetAsFirstSibling();
                    SocietiesGradeRewardPopup.SetCenter(
                        entry.Card.rectTransform,
                        0f, 0f,
                        SocietiesGradeRewardPopup.RowSize.x, SocietiesGradeRewardPopup.RowSize.y
                    );
                }

                for (int col = 0; col < SocietiesGradeRewardPopup.ColumnCount; col++)
                {
                    // prefab 無該欄 cell（txt_ColN）→ 保持 null。
                    Transform cellTransform = go.transform.Find(SocietiesGradeRewardPopup.NodeCellPrefix + col);
                    Text target = cellTransform != null ? cellTransform.GetComponent<Text>() : null;
                    entry.Cells[col] = target;
                    // A column the prefab lacks stays null in Cells. Later reads either check for
                    // null or go through SetText, which ignores null.
                    if (target == null) continue;

                    SocietiesGradeRewardPopup.SetCenter(
                        target.rectTransform,
                        SocietiesGradeRewardPopup.ColumnX[col],
                        0f,
                        SocietiesGradeRewardPopup.ColumnWidth[col],
                        isHeader ? SocietiesGradeRewardPopup.HeaderHeight : SocietiesGradeRewardPopup.CellHeight
                    );
                    // Header cells use size 30, the HP column 31, and the rank and reward columns
                    // 37.
                    target.fontSize = isHeader
                        ? SocietiesGradeRewardPopup.HeaderFontSize
                        : col == 1
                            ? SocietiesGradeRewardPopup.HpFontSize
                            : SocietiesGradeRewardPopup.RewardFontSize;
                    target.color = isHeader
                        ? SocietiesGradeRewardPopup.HeaderColor
                        : col == 1
                            ? SocietiesGradeRewardPopup.HpColor
                            : SocietiesGradeRewardPopup.RewardColor;

                    // 獎勵欄(col>=2)預裝外描邊（預設關閉），本難度那一格在 ApplyHighlight 切白字 + 啟用描邊。
                    if (!isHeader && col >= SocietiesGradeRewardPopup.FirstTierColumn)
                    {
                        // An outline already on the prefab cell is reused, otherwise one is added.
                        // Either way it ends up disabled until ApplyHighlight selects that cell.
                        var outline = target.gameObject.GetComponent<BoxOutline>();
                        if (outline == null) outline = target.gameObject.AddComponent<BoxOutline>();
                        outline.effectColor = SocietiesGradeRewardPopup.OutlineColor;
                        outline.effectDistance = SocietiesGradeRewardPopup.ActiveOutlineDistance;
                        outline.useGraphicAlpha = true;
                        outline.halfSampleCountX = SocietiesGradeRewardPopup.ActiveOutlineSamples;
                        outline.halfSampleCountY = SocietiesGradeRewardPopup.ActiveOutlineSamples;
                        outline.enabled = false;
                        entry.Outlines[col] = outline;
                    }
                }

                if (!isHeader)
                {
                    // 排名圖示（prefab 無，這裡新建）。
                    entry.Badge = this.BuildBadge(go.transform, SocietiesGradeRewardPopup.RowRanks[row - 1]);
                }
                this._rows.Add(entry);
            }
            template.SetActive(false);
        }

        /// <summary>
        /// Creates nothing and returns null when there is no sprite, and ApplyTable then shows the
        /// rank text instead.
        /// </summary>
        private Image BuildBadge(Transform rowTransform, int rank)
        {
            Sprite sprite = this.BadgeSprite(rank);
            if (sprite == null) return null;
            var go = new GameObject("img_RowBadge", typeof(RectTransform));
            go.layer = rowTransform.gameObject.layer;
            go.transform.SetParent(rowTransform, false);
            var image = go.AddComponent<Image>();
            image.sprite = sprite;
            // preserveAspect fits the sprite inside the 130×113 box without stretching it.
            image.preserveAspect = true;
            image.raycastTarget = false;
            SocietiesGradeRewardPopup.SetCenter(
                image.rectTransform,
                SocietiesGradeRewardPopup.BadgeOffset.x,
                SocietiesGradeRewardPopup.BadgeOffset.y,
                SocietiesGradeRewardPopup.BadgeSize.x,
                SocietiesGradeRewardPopup.BadgeSize.y
            );
            return image;
        }

        private Sprite BadgeSprite(int rank)
        {
            // A null array, a negative rank or a rank beyond the array all yield null, meaning no
            // badge for that row.
            if (this._rankBadges == null || rank < 0 || rank >= this._rankBadges.Length) return null;
            return this._rankBadges[rank];
        }

        private void ApplyTexts()
        {
            SocietiesGradeRewardPopup.SetText(
                this._txtTitle,
                SocietiesBossDefine.Msg(
                    SocietiesGradeRewardPopup.MsgTitle,
                    SocietiesGradeRewardPopup.TxtTitle
                )
            );
            // This literal id goes to Msg in the same way as the named ids. The result fills the
            // placeholder of TxtSubtitleFormat.
            string clubMedal = SocietiesBossDefine.Msg(
                1121,
                SocietiesGradeRewardPopup.TxtClubMedal
            );
            SocietiesGradeRewardPopup.SetText(
                this._txtSubtitle,
                string.Format(SocietiesGradeRewardPopup.TxtSubtitleFormat, clubMedal)
            );
            SocietiesGradeRewardPopup.SetText(
                this._txtClose,
                SocietiesBossDefine.Msg(SocietiesGradeRewardPopup.MsgClose, SocietiesGradeRewardPopup.TxtClose)
            );
        }

        /// <summary>
        /// Fills the header labels, then for each data row the rank label or badge, the HP
        /// threshold and three reward cells, using the reward matrix of the given day boss.
        /// </summary>
        private void ApplyTable(long dayBossID)
        {
            if (this._rows.Count == 0) return;
            Row header = this._rows[0];
            SocietiesGradeRewardPopup.SetText(
                header.Cells[0],
                SocietiesBossDefine.Msg(
                    SocietiesGradeRewardPopup.MsgRankHeader,
                    SocietiesGradeRewardPopup.TxtRankHeader
                )
            );
            SocietiesGradeRewardPopup.SetText(
                header.Cells[1],
                SocietiesBossDefine.Msg(
                    SocietiesGradeRewardPopup.MsgHpHeader,
                    SocietiesGradeRewardPopup.TxtHpHeader
                )
            );

            // 獎勵欄表頭＝難度名稱（col2..4 = 難度 1..3）。
            for (int tier = 1; tier <= 3; tier++)
            {
                SocietiesGradeRewardPopup.SetText(
                    header.Cells[SocietiesGradeRewardPopup.FirstTierColumn + tier - 1],
                    SocietiesBossDefine.DifficultyName(tier)
                );
            }

            // The matrix is fetched once and shared by all rows. Its lookup is left to
            // RewardCellText with tierIndex 0..2 and the row's rank.
            List<long[]> matrix = SocietiesBossDefine.RewardMatrixOfDayBoss(dayBossID);
            // The second condition stops at the rows actually built, so a short _rows list is
            // never indexed past its end.
            for (int row = 0; row < SocietiesGradeRewardPopup.RowRanks.Length && row + 1 < this._rows.Count; row++)
            {
                int rank = SocietiesGradeRewardPopup.RowRanks[row];
                Row data = this._rows[row + 1];
                bool hasBadge = data.Badge != null;
                // The rank text cell is hidden whenever a badge exists, so only one of the two is
                // shown.
                if (data.Cells[0] != null) data.Cells[0].gameObject.SetActive(!hasBadge);
                if (!hasBadge)
                {
                    // Rank 0 shows UnreachedName instead of a rank name.
                    SocietiesGradeRewardPopup.SetText(data.Cells[0], rank <= 0 ? SocietiesBossDefine.UnreachedName() : SocietiesBossDefine.RankName(rank));
                }
                SocietiesGradeRewardPopup.SetText(
                    data.Cells[1],
                    SocietiesGradeRewardPopup.HpCellText(rank)
                );
                for (int tier = 1; tier <= 3; tier++)
                {
                    SocietiesGradeRewardPopup.SetText(
                        data.Cells[SocietiesGradeRewardPopup.FirstTierColumn + tier - 1],
                        SocietiesGradeRewardPopup.RewardCell(matrix, tier - 1, rank)
                    );
                }
            }
        }

        private static string HpCellText(int rank)
        {
            return SocietiesBossDefine.GradeHpThresholdText(rank);
        }

        /// <summary>
        /// Any rank of 0 or below returns the dash before SocietiesBossDefine is consulted.
        /// </summary>
        private static string RewardCell(List<long[]> matrix, int tierIndex, int rank)
        {
            if (rank <= 0) return SocietiesGradeRewardPopup.RewardCellNone;  // 討伐失敗 = 無獎勵
            return SocietiesBossDefine.RewardCellText(matrix, tierIndex, rank);
        }

        /// <summary>高亮：表頭本難度獎勵欄改深橘字；討伐結果那一列卡片底與本難度欄底改高亮色，
        /// 本難度那一格白字 + 外描邊。rank 0 時不高亮任何列；難度不在 1..3 時不顯示本難度欄底。</summary>
        private void ApplyHighlight(int difficulty, int rank)
        {
            bool hasTier = difficulty >= 1 && difficulty <= 3;
            // tierColumn is computed for any difficulty but read only when hasTier is true.
            int tierColumn = SocietiesGradeRewardPopup.FirstTierColumn + difficulty - 1;  // 本難度獎勵欄 col index（2..4）

            // 表頭：本難度獎勵欄標題深橘，其餘一般色。
            Row header = this._rows.Count > 0 ? this._rows[0] : null;
            if (header != null)
            {
                for (int tier = 1; tier <= 3; tier++)
                {
                    var cell = header.Cells[SocietiesGradeRewardPopup.FirstTierColumn + tier - 1];
                    if (cell == null) continue;
                    cell.color = hasTier && tier == difficulty
                        ? SocietiesGradeRewardPopup.HeaderActiveColor
                        : SocietiesGradeRewardPopup.HeaderColor;
                }
            }

            for (int row = 1; row < this._rows.Count; row++)
            {
                Row data = this._rows[row];
                // For example, rank 3 highlights only _rows[2], since RowRanks[1] is 3, while rank
                // 0 highlights no row.
                bool highlight = rank > 0 && SocietiesGradeRewardPopup.RowRanks[row - 1] == rank;

                // 整列卡片底：討伐結果列高亮，其餘一般色
                if (data.Card != null)
                    data.Card.color =
                        highlight ? SocietiesGradeRewardPopup.RowActiveColor : SocietiesGradeRewardPopup.RowColor;

                // 本難度欄底：移到本難度欄 x
                if (data.Column != null)
                {
                    // Without a valid difficulty every row's background is hidden, although its
                    // color is still reset.
                    data.Column.gameObject.SetActive(hasTier);
                    data.Column.color =
                        highlight ? SocietiesGradeRewardPopup.CellActiveColor : SocietiesGradeRewardPopup.CellColor;
                    if (hasTier)
                    {
                        // For example, difficulty 2 gives tierColumn 3, so every data row's
                        // background moves to x 197. Only the result row uses CellActiveColor
                        // there.
                        data.Column.rectTransform.anchoredPosition = new Vector2(
                            SocietiesGradeRewardPopup.ColumnX[tierColumn],
                            0f
                        );
                    }
                }

                for (int col = SocietiesGradeRewardPopup.FirstTierColumn; col < SocietiesGradeRewardPopup.ColumnCount; col++)
                {
                    var cell = data.Cells[col];
                    // Only the cell where the result row meets the difficulty column turns white
                    // with its outline on. Every other reward cell is reset to RewardColor with
                    // its outline off.
                    bool active = highlight && hasTier && col == tierColumn;
                    if (cell != null) cell.color = active ? Color.white : SocietiesGradeRewardPopup.RewardColor;
                    if (data.Outlines[col] != null) data.Outlines[col].enabled = active;
                }
            }
        }

        /// <summary>
        /// With centered anchors and pivot, anchoredPosition is the offset from the parent's center
        /// and sizeDelta is the actual size, which matches the design coordinates used throughout.
        /// </summary>
        private static void SetCenter(RectTransform rect, float x, float y, float width, float height)
        {
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = new Vector2(x, y);
            rect.sizeDelta = new Vector2(width, height);
        }

        /// <summary>
        /// Null nodes are skipped. Otherwise the component's sound type is set to Cancel and any
        /// previous OnClickCall is replaced.
        /// </summary>
        private static void BindClick(GameObject go, Action call)
        {
            if (go == null) return;
            Utility.UI.ClickEventWithSound click = go.GetOrAddComponent<Utility.UI.ClickEventWithSound>();
            click.SoundType = Utility.UI.SoundType.Cancel;
            click.OnClickCall = call;
        }

        /// <summary>
        /// A null target is ignored, and a null value becomes empty so that an absent message
        /// clears the label.
        /// </summary>
        private static void SetText(Text target, string value)
        {
            if (target == null) return;
            LegacyTextWrap.SetText(target, value ?? string.Empty);
        }

        /// <summary>
        /// Holds the references for one row. Card, Column and Badge stay null for the header, Badge
        /// is also null when no sprite exists, and Outlines is filled only for reward columns of
        /// data rows.
        /// </summary>
        private sealed class Row
        {
            public RectTransform Rect;
            public Text[] Cells;
            public ResultShapeGraphic Card;    // 整列切角卡片底（置底）
            public ResultShapeGraphic Column;  // 本難度欄底（置底）
            public Image Badge;        // 排名圖示
            public BoxOutline[] Outlines;
        }
    }
}
