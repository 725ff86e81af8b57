/*
 * Result screen for a club race group. InitializeUI binds the summary component to the screen's
 * ResultFraction and ResultAward objects. Each ParseResult event fills the award text, opens the
 * screen with the localized title and shows the summary. Closing hides the summary before the base
 * close runs.
 */
using System.Collections.Generic;
using System.Linq;
using QUAMEDOR;
using UnityEngine.UI;

namespace Utility
{
    /// <summary>
    /// 社團競賽分組結算畫面（LobbyMGR 登記）：club|racegroupresult 到達（ParseResult）時開啟，
    /// 以畫面的 ResultFraction / ResultAward 顯示情報塊 ClubRaceGroupResultSummary，獎勵列加上勳章
    /// </summary>
    public class CanvasClubRaceGroupResult : PlainCanvas<ClubRaceGroupResultEvent>
    {
        private ClubRaceGroupResultSummary _summary;
        private Text _txtAwards;

        protected override void InitializeUI()
        {
            base.InitializeUI();
            _summary = GetComponent<ClubRaceGroupResultSummary>();
            _summary.Setup(GetCachedGameObject("ResultFraction"), GetCachedGameObject("ResultAward"));
            _txtAwards = GetCachedGameObject("txt_Awards").GetComponent<Text>();
        }

        public override void OnEventTrigger(ClubRaceGroupResultEvent e)
        {
            if (e.Type != ClubRaceGroupResultEvent.EventType.ParseResult) return;
            var awards = new List<ResultAward>();
            // AppendMedalAward fills the empty list from the result. Each entry then becomes one
            // line made of its PrizeType, "x" and its Amount.
            ClubRaceGroupResultSummary.AppendMedalAward(awards, e.Result);
            _txtAwards.text = string.Join("\n", awards.Select(a => $"{a.PrizeType} x{a.Amount}"));
            Show(SocietiesRaceGroupDefine.Title.Get());
            _summary.Show();
        }

        protected override void Close()
        {
            _summary.Hide();
            base.Close();
        }
    }
}
