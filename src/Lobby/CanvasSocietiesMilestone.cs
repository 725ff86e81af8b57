/*
 * Shows one player's weekly boss-damage milestone tiers for a club, one week at a time, and
 * redraws whenever club, week or rank events arrive. An open event runs OpenWithInfo, which resets
 * to week index 0, asks the server for club and personal rank data and shows the canvas. Week data
 * then flows ApplyWeek → ApplyWeeks → AutoPickWeek → ApplyView, and ApplyView rebuilds every
 * label, chip and the tier scroll from `_weeks[_viewIndex]`. While an unsettled current week is
 * shown, a one-second countdown loop owned by `_clockCts` rewrites the settle label. Each redraw
 * and each hide cancels that loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Event;
using Utility.Extensions;
using Utility.Other;
using Utility.Singleton;
using Utility.UI;
using Event = Utility.Event.EventMGR;

namespace Lobby
{
    public class CanvasSocietiesMilestone : BaseUIController, IEventListener<SocietiesMilestoneEvent>,
        IEventListener<SocietiesBossEvent>, IEventListener<SocietiesEvent>,
        IEventListener<SocietiesWeekBossRankEvent>, IEventListener<LobbyEvent>
    {
        /// <summary>
        /// Set true in ShowCanvas and false in HideCanvas, so other code can check visibility
        /// without an instance.
        /// </summary>
        public static bool IsOpened { get; private set; }

        private Text _txtTitle;
        private Text _txtMine;
        /// <summary>
        /// Prefab font size captured at init. It stays 0 when the text node is missing, and SetMine
        /// then never changes the font.
        /// </summary>
        private int _mineFontSize;
        private Text _txtMineLabel;
        private Text _txtSettle;
        /// <summary>
        /// Baseline size the settle text returns to before shrinking. It is captured in
        /// LayoutHeaderRow, and 0 turns shrinking off.
        /// </summary>
        private int _settleFontSize;
        /// <summary>
        /// Group key of the last settle text. Countdown ticks share a key, so the shrunk font is
        /// kept instead of being reset every second.
        /// </summary>
        private string _settleGroup;
        /// <summary>
        /// The settle label spans x from -92 to 430, so LayoutHeaderRow centres it at (−92+430)/2 =
        /// 169 with width 522.
        /// </summary>
        private const float HeaderRowDrop = 18f;
        private const float SettleLeft = -92f;
        private const float SettleRight = 430f;
        /// <summary>
        /// Lowest font size the shrink loop in SetSettleText may reach.
        /// </summary>
        private const int SettleMinFontSize = 18;
        private Text _txtNote;
        private Text _txtBonusTip;
        private GameObject _bonusTipRoot;
        private Text _txtNext;
        private Text _txtGap;
        private Text _txtNoteSub;
        private Text _txtCloseHint;
        private Image _imgBoostChip;
        private Text _txtBoostChip;
        [SerializeField] private Sprite _boostLocked;
        [SerializeField] private Sprite _boostActive;
        private GameObject _btnPrevWeek;
        private GameObject _btnNextWeek;
        private GameObject _btnRedeemAll;
        private SocietiesMilestoneLoopScrollInitialize _scroll;

        private SocietiesMyInfo _myInfo;
        private SocietiesWeekBossInfo _week;
        /// <summary>
        /// Bound to the current-week and past-week labels in InitializeUI. Refresh(true) marks the
        /// past state.
        /// </summary>
        private readonly SocietiesWeekToggle _weekToggle = new SocietiesWeekToggle();
        /// <summary>
        /// Weeks built by SocietiesMilestoneDefine.BuildWeeks. Index 0 gets the current-week
        /// variant, and the prev-week button moves to higher indices.
        /// </summary>
        private List<SocietiesMilestoneWeekInfo> _weeks = new List<SocietiesMilestoneWeekInfo>();
        private int _viewIndex;
        /// <summary>
        /// Set by OpenWithInfo so the first week list after opening can jump to a week with
        /// something redeemable. Cleared after that pick or by any manual move.
        /// </summary>
        private bool _autoPickPending;
        /// <summary>
        /// Club target-cleared flag from a current-week club rank snapshot. Null means unknown, and
        /// ApplyWeek then falls back to the week's own IsComplete.
        /// </summary>
        private bool? _targetCleared;
        /// <summary>
        /// Personal rank for the previous week. TryGetMineDamage uses it when the week info carries
        /// no damage of its own.
        /// </summary>
        private SocietiesWeekBossRankListInfo _prevMemberRank;
        /// <summary>
        /// Owns the running countdown. It is linked to the destroy token, so either StopClock or
        /// object destruction ends the loop.
        /// </summary>
        private CancellationTokenSource _clockCts;

        private const int MsgTitle = 31075;
        private const int MsgNotSettled = 31147;
        private const int MsgNote = 31361;
        private const int MsgNoteSub = 31362;
        private const int MsgMineLabel = 31151;
        private const int MsgMineLabelPast = 31079;
        /// <summary>
        /// Shown in the damage field when neither the week nor the previous-week snapshot gives a
        /// damage value.
        /// </summary>
        private const string NoDamageText = "—";
        /// <summary>
        /// Smaller size used when the damage field shows a note instead of a number.
        /// </summary>
        private const int MineEmptyFontSize = 36;
        /// <summary>
        /// Fallback used by FormatOne when the localized format throws a FormatException.
        /// </summary>
        private const string NextTierFallback = "下一階：{0}";
        private const string GapFallback = "差 {0}";
        private const string InfoMark = " ⓘ";
        private const string BonusTipLineBreak = "\n";

        /// <summary>
        /// RecordUpdated rebuilds from the cached `_week` only while shown and once a week has
        /// arrived; otherwise it is ignored.
        /// </summary>
        public void OnEventTrigger(SocietiesMilestoneEvent events)
        {
            switch (events.Type)
            {
                case SocietiesMilestoneEventType.OpenMilestone:
                    OpenWithInfo(events.MyInfo, events.Week);
                    break;
                case SocietiesMilestoneEventType.CloseMilestone:
                    HideCanvas();
                    break;
                case SocietiesMilestoneEventType.RecordUpdated:
                    if (IsShow && _week != null)
                        ApplyWeek(_week);
                    break;
            }
        }

        public void OnEventTrigger(SocietiesBossEvent events)
        {
            // Only SetWeekInfo with a non-null week is handled. ApplyWeek runs even while hidden,
            // so `_week` and `_weeks` are already current at the next open; ApplyView then returns
            // early.
            if (events.Type != SocietiesBossEventType.SetWeekInfo)
                return;
            if (events.Week == null)
                return;
            ApplyWeek(events.Week);
        }

        public void OnEventTrigger(SocietiesEvent events)
        {
            switch (events.Type)
            {
                case SocietiesEventType.CloseInfo:
                    HideCanvas();
                    break;
                case SocietiesEventType.SetMyInfo:
                    // A null MyInfo is skipped, so it never clears a value stored earlier.
                    if (events.MyInfo != null)
                        _myInfo = events.MyInfo;
                    break;
            }
        }

        public void OnEventTrigger(SocietiesWeekBossRankEvent events)
        {
            // Only two kinds of snapshot matter: previous-week personal (RankType 0, WeekOffset 1)
            // and current-week club (RankType 1, WeekOffset 0). All others are dropped.
            if (events.Type != SocietiesWeekBossRankEventType.SetWeekBossRank)
                return;
            SocietiesWeekBossRankListInfo snapshot = events.Snapshot;
            if (IsMemberPreviousWeek(snapshot))
            {
                // Stored and redrawn so past-week damage can come from this snapshot.
                _prevMemberRank = snapshot;
                ApplyView();
                return;
            }
            if (!IsClubCurrentWeek(snapshot))
                return;
            // Compares a nullable bool with a bool. With `_targetCleared` null, either value
            // counts as a change, so the first club snapshot always triggers a rebuild.
            if (_targetCleared == snapshot.MyTargetCleared)
                return;
            _targetCleared = snapshot.MyTargetCleared;
            if (_week != null)
                ApplyWeek(_week);
        }

        public void OnEventTrigger(LobbyEvent events)
        {
            if (events.Type == LobbyEventType.HideAllCanvas)
                HideCanvas();
        }

        public override void ShowCanvas()
        {
            // Show pushes the close-hint text onto SocietiesCloseHintStack and Hide pops the same
            // text, so the two calls stay paired.
            base.ShowCanvas();
            IsOpened = true;
            SocietiesCloseHintStack.Push(_txtCloseHint);
        }

        public override void HideCanvas()
        {
            base.HideCanvas();
            IsOpened = false;
            SocietiesCloseHintStack.Pop(_txtCloseHint);
            // Stops the countdown so it doesn't keep writing to a hidden label.
            StopClock();
        }

        /// <summary>
        /// Nodes are found by name. A missing node leaves its field null, and every setter below
        /// checks for null.
        /// </summary>
        protected override void InitializeUI()
        {
            base.InitializeUI();
            _txtTitle = SelectText("txt_Title");
            _txtMine = SelectText("txt_MilestoneMine");
            // Read before SetMine can change the font, so the prefab size is the one kept.
            _mineFontSize = _txtMine != null ? _txtMine.fontSize : 0;
            _txtMineLabel = SelectText("txt_MilestoneMineLabel");
            _txtSettle = SelectText("txt_MilestoneSettle");
            // Must run after `_txtSettle` is assigned, because it repositions that label and
            // records its font size.
            LayoutHeaderRow();
            _txtNote = SelectText("txt_MilestoneNote");
            _txtBonusTip = SelectText("txt_MilestoneBonusTip");
            _bonusTipRoot = Select("img_MilestoneBonusTip");
            _txtNext = SelectText("txt_MilestoneNext");
            _txtGap = SelectText("txt_MilestoneGap");
            _txtNoteSub = SelectText("txt_MilestoneNoteSub");
            _txtCloseHint = SelectText("txt_CloseHint");
            _imgBoostChip = Select("img_MilestoneBoostChip")?.GetComponent<Image>();
            _txtBoostChip = SelectText("txt_MilestoneBoostChip");
            _btnPrevWeek = Select("btn_MilestonePrevWeek");
            _btnNextWeek = Select("btn_MilestoneNextWeek");
            _weekToggle.Bind(SelectText("txt_MilestoneWeekCur"), SelectText("txt_MilestoneWeekPast"));
            _btnRedeemAll = Select("btn_MilestoneRedeemAll");
            _scroll = Select("LoopVerticalScroll")?.GetComponent<SocietiesMilestoneLoopScrollInitialize>();
            _scroll?.Initialize();
            // The redeem-all button starts hidden, and ApplyView hides it again on every redraw.
            SetActive(_btnRedeemAll, false);
        }

        protected override void InitializeUIClickEvent()
        {
            base.InitializeUIClickEvent();
            BindClick("btn_CloseView", HideCanvas, SoundType.Cancel);
            BindClick("img_Mask", HideCanvas, SoundType.Cancel);
            BindClick("img_MilestoneBonusTip", () =>
            {
                // The bonus explanation opens only for the current week or when no week is loaded.
                if (CurrentWeek == null || CurrentWeek.IsCurrentWeek)
                    ShowTip(_txtBonusTip, BonusInfoText);
            });
            BindClick("txt_MilestoneNote", () => { CanvasSocietiesTip.ShowInfo(RulesTitle, NoteText, true); });
            // Jumps to index 0: from index 3 the step is −3. At index 0 the step is 0 and MoveWeek
            // ignores it.
            BindClick("txt_MilestoneWeekCur", () => { MoveWeek(-_viewIndex); });
            // Jumps to index 1: from 3 the step is −2, and from 0 it is +1.
            BindClick("txt_MilestoneWeekPast", () => { MoveWeek(1 - _viewIndex); });
            // Prev moves to a higher index and next to a lower one, matching the order produced by
            // BuildWeeks.
            BindClick("btn_MilestonePrevWeek", () => { MoveWeek(1); });
            BindClick("btn_MilestoneNextWeek", () => { MoveWeek(-1); });
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            Event.Subscribe<SocietiesMilestoneEvent>(this);
            Event.Subscribe<SocietiesBossEvent>(this);
            Event.Subscribe<SocietiesEvent>(this);
            Event.Subscribe<SocietiesWeekBossRankEvent>(this);
            Event.Subscribe<LobbyEvent>(this);
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            Event.UnSubscribe<SocietiesMilestoneEvent>(this);
            Event.UnSubscribe<SocietiesBossEvent>(this);
            Event.UnSubscribe<SocietiesEvent>(this);
            Event.UnSubscribe<SocietiesWeekBossRankEvent>(this);
            Event.UnSubscribe<LobbyEvent>(this);
        }

        protected override void InitializeData()
        {
            base.InitializeData();
            // ApplyView does nothing unless the canvas is shown. HideCanvas then makes sure the
            // panel starts hidden with no clock running.
            ApplyView();
            HideCanvas();
        }

        /// <summary>
        /// The order matters. Index and auto-pick are reset first, and `_targetCleared` is seeded
        /// from the cached club snapshot so the first render already uses it. `_prevMemberRank` is
        /// cleared before the personal rank request so an old snapshot isn't used meanwhile.
        /// ShowCanvas comes before ApplyWeek, because ApplyView draws nothing while hidden.
        /// </summary>
        private void OpenWithInfo(SocietiesMyInfo info, SocietiesWeekBossInfo week)
        {
            if (info != null)
                _myInfo = info;
            _viewIndex = 0;
            _autoPickPending = true;
            SocietiesWeekBossRankListInfo snapshot = SocietiesCache.WeekBossRank;
            // The cast lets the conditional expression mix a bool with null.
            _targetCleared = IsClubCurrentWeek(snapshot) ? (bool?)snapshot.MyTargetCleared : null;
            Singleton<ClientSend>.Inst.ClubWeekBossClubRank();
            _prevMemberRank = null;
            Singleton<ClientSend>.Inst.ClubWeekBossPersonalRank();
            if (!SocietiesEntryPrize.IsRunning)
                SocietiesRefresh.WeekBossPrizeGetRecord("");
            ShowCanvas();
            // Uses the week passed in, then the cached week, and otherwise draws the empty state.
            if (week != null)
                ApplyWeek(week);
            else if (_week != null)
                ApplyWeek(_week);
            else
                ApplyView();
        }

        private void ApplyWeek(SocietiesWeekBossInfo week)
        {
            if (week == null)
                return;
            _week = week;
            List<SocietiesMilestoneWeekInfo> weeks = SocietiesMilestoneDefine.BuildWeeks(week);
            // Picks the variant for week 0. When `_targetCleared` is null and weeks[0].IsComplete
            // is true, this calls ApplyVariant(weeks[0], true).
            if (weeks.Count > 0)
                SocietiesMilestoneDefine.ApplyVariant(weeks[0], _targetCleared ?? weeks[0].IsComplete);
            ApplyWeeks(weeks);
        }

        private static bool IsClubCurrentWeek(SocietiesWeekBossRankListInfo snapshot)
        {
            return snapshot != null && snapshot.RankType == 1 && snapshot.WeekOffset == 0;
        }

        private static bool IsMemberPreviousWeek(SocietiesWeekBossRankListInfo snapshot)
        {
            return snapshot != null && snapshot.RankType == 0 && snapshot.WeekOffset == 1;
        }

        private void ApplyWeeks(List<SocietiesMilestoneWeekInfo> weeks)
        {
            if (weeks == null)
                return;
            _weeks = weeks;
            // Keeps the index valid when the new list is shorter: index 2 with only 2 weeks resets
            // to 0.
            if (_viewIndex >= _weeks.Count)
                _viewIndex = 0;
            AutoPickWeek();
            ApplyView();
        }

        /// <summary>
        /// Runs once per open. It picks the lowest index from 1 up whose week HasRedeemable, or
        /// leaves the index as it is when none does. A list of one week returns without clearing
        /// the flag, so the pick waits for a longer list.
        /// </summary>
        private void AutoPickWeek()
        {
            if (!_autoPickPending || _weeks.Count <= 1)
                return;
            for (int i = 1; i < _weeks.Count; i++)
            {
                SocietiesMilestoneWeekInfo view = _weeks[i];
                if (view != null && view.HasRedeemable)
                {
                    _viewIndex = i;
                    break;
                }
            }
            // Cleared even without a match, so later updates never move the user.
            _autoPickPending = false;
        }

        private void MoveWeek(int step)
        {
            int target = _viewIndex + step;
            // A zero or out-of-range step is ignored, so the index always stays within `_weeks`.
            if (step == 0 || target < 0 || target >= _weeks.Count)
                return;
            _viewIndex = target;
            // A manual move cancels any pending auto-pick.
            _autoPickPending = false;
            ApplyView();
        }

        private void ApplyView()
        {
            if (!IsShow)
                return;
            SocietiesMilestoneWeekInfo view = CurrentWeek;
            // With no week loaded, the view is treated as the current week for labels.
            bool isCurrentWeek = view == null || view.IsCurrentWeek;
            SetText(_txtTitle, TitleOf(_viewIndex, isCurrentWeek));
            SetText(_txtMineLabel, isCurrentWeek ? MineLabelText : MineLabelPastText);
            // The sub-note shows when no week is loaded, or when the shown week is the current
            // week and not yet settled.
            bool showNoteSub = !(view != null && (view.Settled || !view.IsCurrentWeek));
            SetText(_txtNote, RulesEntryText);
            SetActive(_txtNoteSub != null ? _txtNoteSub.gameObject : null, showNoteSub);
            SetText(_txtNoteSub, NoteSubText);
            SetText(_txtCloseHint, CloseHintText);
            // The arrow buttons and redeem-all are hidden on every redraw; week switching goes
            // through the toggle labels.
            SetActive(_btnPrevWeek, false);
            SetActive(_btnNextWeek, false);
            _weekToggle.Refresh(!isCurrentWeek);
            SetActive(_btnRedeemAll, false);
            // Empty state: zero damage, the not-settled text, no next tier and an empty tier list.
            if (view == null)
            {
                ApplyBonusTip(false, true);
                SetMine(SocietiesBossDefine.DamageText(0), false);
                StopClock();
                SetSettleText(NotSettledText);
                ApplyNextTier(null);
                _scroll?.SetListBank(new List<SocietiesMilestoneInfo>());
                return;
            }
            ApplyBonusTip(view.IsComplete, isCurrentWeek);
            // True when the player has no damage for the week and JoinedAfterWeek reports joining
            // after the week's end. The damage field then shows a note in the small font, and the
            // scroll gets no damage.
            bool joinedAfterWeek = !view.HasMyDamage
                                   && SocietiesWeekBossRankDefine.JoinedAfterWeek(view.EndTime);
            SetMine(joinedAfterWeek
                ? SocietiesWeekBossRankDefine.NotInClubLastWeekText
                : MineText(view), joinedAfterWeek);
            ApplySettleText(view);
            // The next-tier line belongs to the current week only. Past weeks also hide the gap
            // line here.
            SetActive(_txtNext != null ? _txtNext.gameObject : null, view.IsCurrentWeek);
            if (view.IsCurrentWeek)
                ApplyNextTier(view);
            else
                SetActive(_txtGap != null ? _txtGap.gameObject : null, false);
            if (_scroll != null)
            {
                long myDamage = 0;
                bool hasMyDamage = !joinedAfterWeek && TryGetMineDamage(view, out myDamage);
                _scroll.MyDamage = myDamage;
                _scroll.HasMyDamage = hasMyDamage;
                _scroll.TierCount = view.Tiers?.Count ?? 0;
                // Unsettled current-week tiers are flagged as pending settlement in the scroll.
                _scroll.PendingSettle = view.IsCurrentWeek && !view.Settled;
                _scroll.SetListBank(view.Tiers);
            }
        }

        private void SetMine(string text, bool isNote)
        {
            // Notes use font size 36, and numbers go back to the captured prefab size.
            if (_txtMine != null && _mineFontSize > 0)
                _txtMine.fontSize = isNote ? MineEmptyFontSize : _mineFontSize;
            SetText(_txtMine, text);
        }

        private string MineText(SocietiesMilestoneWeekInfo view)
        {
            if (!TryGetMineDamage(view, out long myDamage))
                return NoDamageText;
            return SocietiesBossDefine.DamageText(myDamage);
        }

        /// <summary>
        /// Takes the week's own damage first. Otherwise it uses the previous-week snapshot only
        /// when both WeekIDs match and are positive. A week 12 with no damage and a snapshot for
        /// week 12 with 5000 gives 5000 and true; WeekID 0 never matches.
        /// </summary>
        private bool TryGetMineDamage(SocietiesMilestoneWeekInfo view, out long damage)
        {
            if (view.HasMyDamage)
            {
                damage = view.MyDamage;
                return true;
            }
            bool usePrev = _prevMemberRank != null && view.WeekID > 0
                                                   && _prevMemberRank.WeekID == view.WeekID;
            damage = usePrev ? _prevMemberRank.MyDamage : 0;
            return usePrev;
        }

        private void ApplySettleText(SocietiesMilestoneWeekInfo view)
        {
            // Cancels any earlier loop first, so at most one countdown writes the label.
            StopClock();
            if (view == null)
            {
                SetSettleText(NotSettledText);
                return;
            }
            // Settled weeks and past weeks both show the settled text.
            if (view.Settled || !view.IsCurrentWeek)
            {
                SetSettleText(SettledText);
                return;
            }
            // A missing end time or an unknown server time falls back to the not-settled text
            // instead of counting down.
            if (view.EndTime <= 0 || ServerNowMs() <= 0)
            {
                SetSettleText(NotSettledText);
                return;
            }
            _clockCts = CancellationTokenSource.CreateLinkedTokenSource(SafeGetDestroyToken());
            ClockAsync(view.EndTime, _clockCts.Token).Forget();
        }

        /// <summary>
        /// The chip root is visible for the current week, or for a past week that was completed.
        /// The chip sprite is replaced only when the serialized sprite is assigned.
        /// </summary>
        private void ApplyBonusTip(bool complete, bool isCurrentWeek)
        {
            SetActive(_bonusTipRoot, isCurrentWeek || complete);
            string body;
            if (_imgBoostChip != null)
            {
                Sprite boostSprite = complete ? _boostActive : _boostLocked;
                if (boostSprite != null)
                    _imgBoostChip.sprite = boostSprite;
            }
            SetText(_txtBoostChip, BoostChipText);
            // Past weeks show only the note that the bonus is included.
            if (!isCurrentWeek)
            {
                SetText(_txtBonusTip, BonusCompleteDescText);
                return;
            }
            body = BonusTargetText + InfoMark;
            // For the current week, a completed target adds a line break and the bonus-included
            // note after the target text.
            SetText(_txtBonusTip, complete ? body + BonusTipLineBreak + BonusCompleteDescText : body);
        }

        private static void ShowTip(Text anchor, string content)
        {
            if (anchor != null)
                CanvasSocietiesTip.Show(anchor.rectTransform, content);
        }

        /// <summary>
        /// The next tier is the first non-null unreached tier in list order. When there is none,
        /// the label shows the all-reached text, or nothing when no week is loaded.
        /// </summary>
        private void ApplyNextTier(SocietiesMilestoneWeekInfo view)
        {
            SocietiesMilestoneInfo next = null;
            if (view?.Tiers != null)
            {
                for (int i = 0; i < view.Tiers.Count; i++)
                {
                    if (view.Tiers[i] != null && !view.Tiers[i].Reached)
                    {
                        next = view.Tiers[i];
                        break;
                    }
                }
            }
            if (next == null)
            {
                SetText(_txtNext, view == null ? string.Empty : AllReachedText);
                SetActive(_txtGap != null ? _txtGap.gameObject : null, false);
                return;
            }
            SetText(_txtNext, FormatOne(NextTierFormat, NextTierFallback,
                SocietiesBossDefine.DamageText(next.TargetDamage)));
            // `view` can't be null here, because a found tier came from `view.Tiers`. For a target
            // of 10000 and MyDamage of 6500, the gap is 3500.
            long gap = next.TargetDamage - view.MyDamage;
            // The gap shows only when the week has its own damage, a positive target and a
            // positive gap.
            bool showGap = view.HasMyDamage && next.TargetDamage > 0 && gap > 0;
            SetActive(_txtGap != null ? _txtGap.gameObject : null, showGap);
            if (showGap)
                SetText(_txtGap, FormatOne(GapFormat, GapFallback, SocietiesBossDefine.DamageText(gap)));
        }

        /// <summary>
        /// Localized formats with broken placeholders make string.Format throw a FormatException,
        /// and the fallback format is used instead.
        /// </summary>
        private static string FormatOne(string format, string fallback, string value)
        {
            try { return string.Format(format, value); }
            catch (FormatException) { return string.Format(fallback, value); }
        }

        private void StopClock()
        {
            // With no running clock it returns at once, so repeated calls do nothing.
            if (_clockCts == null)
                return;
            _clockCts.Cancel();
            _clockCts.Dispose();
            _clockCts = null;
        }

        /// <summary>
        /// Rewrites the countdown each second, clamping the remaining time at 0. It returns after
        /// writing the zero value, or when the delay reports cancellation.
        /// SuppressCancellationThrow turns cancellation into a true result, so no exception
        /// escapes.
        /// </summary>
        private async UniTaskVoid ClockAsync(long endTime, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                long left = endTime - ServerNowMs();
                if (left < 0)
                    left = 0;
                SetSettleText(string.Format(SettleCountdownFormat,
                    SocietiesBossDefine.DayClockText(left)), SettleCountdownFormat);
                if (left <= 0)
                    return;
                if (await UniTask.Delay(TimeSpan.FromSeconds(1), cancellationToken: token)
                        .SuppressCancellationThrow())
                    return;
            }
        }

        private static long ServerNowMs()
        {
            return SocietiesBossDefine.ServerNowMs();
        }

        private static string TitleOf(int index, bool isCurrentWeek)
        {
            return TxtTitle;
        }

        private SocietiesMilestoneWeekInfo CurrentWeek
            => _viewIndex >= 0 && _viewIndex < _weeks.Count ? _weeks[_viewIndex] : null;

        private GameObject Select(string node)
        {
            return Utilities.Select(RootTransformCache, transform, node);
        }

        private Text SelectText(string node)
        {
            return Select(node)?.GetComponent<Text>();
        }

        /// <summary>
        /// A missing node binds nothing. An existing ClickEventWithSound is reused and its callback
        /// replaced, so binding a node twice keeps only the last call.
        /// </summary>
        private void BindClick(string node, Action call, SoundType soundType = SoundType.ButtonClick)
        {
            GameObject go = Select(node);
            if (go == null)
                return;
            ClickEventWithSound action = go.GetOrAddComponent<ClickEventWithSound>();
            action.SoundType = soundType;
            action.OnClickCall = call;
        }

        private static void SetText(Text target, string value)
        {
            if (target != null)
                target.text = value;
        }

        private void LayoutHeaderRow()
        {
            // Moves the header bar down by 18 and keeps its x.
            RectTransform barRect = Select("img_CardHeader")?.GetComponent<RectTransform>();
            if (barRect != null)
                barRect.anchoredPosition = new Vector2(barRect.anchoredPosition.x, -HeaderRowDrop);
            if (_txtSettle == null)
                return;
            RectTransform rect = _txtSettle.rectTransform;
            // Centre 169 and width 522, taken from SettleLeft and SettleRight.
            rect.anchoredPosition = new Vector2((SettleLeft + SettleRight) / 2, rect.anchoredPosition.y);
            rect.sizeDelta = new Vector2(SettleRight - SettleLeft, rect.sizeDelta.y);
            _settleFontSize = _txtSettle.fontSize;
            // Best fit is off and the text overflows horizontally, so only the shrink loop in
            // SetSettleText controls the size.
            _txtSettle.resizeTextForBestFit = false;
            _txtSettle.horizontalOverflow = HorizontalWrapMode.Overflow;
        }

        private void SetSettleText(string value, string group = null)
        {
            // Unchanged text returns early, so the font is not recomputed.
            if (_txtSettle == null || _txtSettle.text == value)
                return;
            _txtSettle.text = value;
            if (_settleFontSize <= 0)
                return;
            // A null group never counts as the same group. Plain texts therefore always start from
            // the baseline size, while countdown ticks only shrink further.
            bool sameGroup = group != null && group == _settleGroup;
            _settleGroup = group;
            if (!sameGroup)
                _txtSettle.fontSize = _settleFontSize;
            float width = _txtSettle.rectTransform.rect.width;
            // Steps down one point at a time until the preferred width fits the rect or size 18 is
            // reached.
            while (_txtSettle.fontSize > SettleMinFontSize && _txtSettle.preferredWidth > width)
                _txtSettle.fontSize--;
        }

        private static void SetActive(GameObject target, bool active)
        {
            if (target != null)
                target.SetActive(active);
        }

        /// <summary>
        /// Each text comes from SocietiesBossDefine.Msg with a message id and a built-in fallback
        /// literal.
        /// </summary>
        private static string TxtTitle => SocietiesBossDefine.Msg(MsgTitle, "個人里程碑");
        private static string NotSettledText => SocietiesBossDefine.Msg(MsgNotSettled, "週一結算後可逐階領取");
        private static string SettleCountdownFormat => SocietiesBossDefine.Msg(31099, "本週結算 {0}");
        /// <summary>
        /// The settled text reuses the sub-note text.
        /// </summary>
        private static string SettledText => NoteSubText;
        private static string NoteText => SocietiesBossDefine.Msg(MsgNote, "每個已達成階段均可獲得一份獎勵");
        private static string NoteSubText => SocietiesBossDefine.Msg(MsgNoteSub, "結算後系統自動發放");
        private static string MineLabelText => SocietiesBossDefine.Msg(MsgMineLabel, "本週你對首領的總傷害");
        private static string MineLabelPastText => SocietiesBossDefine.Msg(MsgMineLabelPast, "上週你對首領的總傷害");
        private static string BoostChipText => SocietiesBossDefine.Msg(31187, "1.5 倍");
        private static string CloseHintText => SocietiesBossDefine.Msg(825, "點擊空白處關閉");
        private static string NextTierFormat => SocietiesBossDefine.Msg(31419, NextTierFallback);
        private static string GapFormat => SocietiesBossDefine.Msg(31084, GapFallback);
        private static string AllReachedText => SocietiesBossDefine.Msg(780, "已達成");

        private static string BonusTargetText
        {
            get
            {
                // The level is 0 when the table or its setting is missing.
                int level = Singleton<ClubSettingTable>.Inst?.Setting?.KING_TARGET_LV ?? 0;
                try { return string.Format(SocietiesBossDefine.Msg(31192, "討伐目標 Lv.{0}｜達標後碎片獎勵 ×1.5"), level); }
                catch (FormatException) { return string.Format("討伐目標 Lv.{0}｜達標後碎片獎勵 ×1.5", level); }
            }
        }

        private static string BonusInfoText => SocietiesBossDefine.Msg(31193, "社團完成指定討伐目標後，個人里程碑的碎片獎勵提升至1.5倍。");
        private static string RulesTitle => SocietiesBossDefine.Msg(31542, "領獎規則");
        /// <summary>
        /// Built from the info mark without its leading space, then a space, the rules title and a
        /// trailing chevron.
        /// </summary>
        private static string RulesEntryText => InfoMark.TrimStart() + " " + RulesTitle + " ›";
        private static string BonusCompleteDescText => SocietiesBossDefine.Msg(31082, "下列獎勵已含 1.5 倍加成");
    }
}
