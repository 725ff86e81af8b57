/*
 * Builds one boss result screen from a player's result. Show is called once after the prefab is
 * instantiated. It creates the result view and grade popup over a shared node cache, fills the
 * header and awards, plays the entrance animation, and then wires up the grade button and the
 * background close.
 */
using System.Collections.Generic;
using QUAMEDOR;
using UnityEngine;
using Utility.Extensions;
using Utility.Other;
using Utility.UI;

namespace Utility
{
    /// <summary>
    /// 社團首領結算畫面（SocietiesResultModule 每次結算複製一份）：SocietiesResultDaily 顯示評級徽章、剩餘血量或總傷害與
    /// 獎勵並播放進場；徽章上的評級鈕（i）開評級與獎勵表 SocietiesGradeRewardPopup；點空白處關閉
    /// </summary>
    public class SocietiesResultCanvas : MonoBehaviour
    {
        private const int ResultTypeVictory = 1;
        private const string NodeGradeInfo = "img_GradeInfo";

        [SerializeField] private Sprite _spriteTitleBarDay;
        [SerializeField] private Sprite _spriteTitleBarWeek;
        [SerializeField] private Sprite _spriteResultWordDay;
        [SerializeField] private Sprite _spriteResultWordWeek;
        [SerializeField] private RectTransform _panel;
        [SerializeField] private CanvasGroup _panelGroup;
        [SerializeField] private ResultAwardLoopVerticalScrollInitialize _awardList;
        [SerializeField] private BackgroundCloseActor _backgroundClose;

        private readonly Dictionary<string, GameObject> _cache = new Dictionary<string, GameObject>();
        private SocietiesResultDaily _result;
        private SocietiesGradeRewardPopup _gradePopup;

        public void Show(Player self)
        {
            // Victory is result type 1; the result view and the grade popup share the same cache
            // of looked-up nodes under this transform.
            _result = new SocietiesResultDaily(_cache, transform, _spriteTitleBarDay, _spriteTitleBarWeek,
                _spriteResultWordDay, _spriteResultWordWeek, self.ResultType == ResultTypeVictory, null);
            _gradePopup = new SocietiesGradeRewardPopup(_cache, transform);
            _result.Apply();
            _result.ApplyHeader();
            // The award list is hooked to its scroll before any data is set; when reward cards are
            // hidden it gets no data.
            _awardList.Initialize();
            // 未達評級不發獎勵卡
            if (!_result.HideRewardCards)
            {
                // A null award list is replaced by an empty one.
                _awardList.SetListBank(self.Awards ?? new List<ResultAwardItemData>());
            }
            _result.PlayEntrance(_panel, _panelGroup);
            _result.ShowRewardArea();
            _result.EnableInput(transform);
            GameObject gradeInfo = Utilities.Select(_cache, transform, NodeGradeInfo);
            if (gradeInfo != null)
            {
                // The popup reads the day boss ID from GameData and the rank from the result at
                // click time, not when Show runs.
                gradeInfo.GetOrAddComponent<ClickEvent>().OnClickCall = () => _gradePopup.Show(GameData.Inst.ClubDayBossID, _result.Rank);
            }
            // Closing destroys the whole cloned canvas, not just the panel.
            _backgroundClose.CloseCallback = () => Destroy(gameObject);
        }
    }
}
