/*
 * Result screen for one outcome, named by Status. On TableResultSetData it finds the local player
 * by account, shows the name and score change and fills the optional award list. It then plays the
 * score animation, whose completion callback starts the award animation if one is assigned.
 */
using System.Collections.Generic;
using QUAMEDOR;
using UnityEngine;
using UnityEngine.UI;
using Utility.Event;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 結算畫面（勝/敗/平手，GameCreate 建立）：收到結果後顯示名字、跳分與獎勵列表
    /// </summary>
    public class CanvasResult : MonoBehaviour, IEventListener<CanvasResultDataEvent>
    {
        /// <summary>
        /// 動畫名稱前綴：victory / defeat / tie
        /// </summary>
        public string Status;
        [SerializeField] private Text _txtName;
        [SerializeField] private ResultFractionModule _fraction;
        [SerializeField] private ResultFractionAnimationModule _fractionAnimation;
        [SerializeField] private ResultAwardAnimationModule _awardAnimation;
        [SerializeField] private ResultAwardLoopVerticalScrollInitialize _awardList;

        private void Awake()
        {
            GetComponent<Character>().Initialization();
            EventMGR.Subscribe<CanvasResultDataEvent>(this);
        }

        private void OnDestroy()
        {
            EventMGR.UnSubscribe<CanvasResultDataEvent>(this);
        }

        public void OnEventTrigger(CanvasResultDataEvent events)
        {
            // Other event types, a null list or a list without the local account are ignored,
            // leaving the screen as it was.
            if (events.Type != CanvasResultDataEventType.TableResultSetData || events.Players == null) return;
            var player = events.Players.Find(p => p.Account == Singleton<GameData>.Inst.UserPlayerData.Account);
            if (player == null) return;
            _txtName.text = player.NickName;
            _fraction.SetData(player.Score, player.AddScore);
            // Missing awards become an empty list, so the score animation is told there are no
            // awards.
            var awards = player.Awards ?? new List<ResultAwardItemData>();
            if (_awardList != null)
            {
                _awardList.Initialize();
                _awardList.SetListBank(awards);
            }
            // 跳分完成後彈出獎勵
            _fractionAnimation.PlayAnimation(awards.Count > 0, Status, () => _awardAnimation?.PlayAnimation()).Forget();
        }
    }
}
