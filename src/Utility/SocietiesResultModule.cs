/*
 * Handles a club boss table result: stores it on GameData, raises the TableResult event, then
 * loads and shows the result canvas for the local player's result. Loading runs fire-and-forget,
 * and a failed load shows nothing.
 */
using Cysharp.Threading.Tasks;
using QUAMEDOR;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 社團首領（日王 6／週王 7）結算：結果存入 GameData.TableResultInfo（SocietiesResultDaily 讀它）並通知結算，
    /// 再複製首領結算畫面 SocietiesResultCanvas（同時只留一個）
    /// </summary>
    public class SocietiesResultModule
    {
        private GameObject _canvas;

        public void Module(TableResult info)
        {
            // Stored before the event and before GetSelfResult, so anything that reads
            // TableResultInfo during either call sees this result.
            GameData.Inst.TableResultInfo = info;
            GameEvent.Trigger(GameEventType.TableResult, QuitRoomType.Null, null, null, null, tableResult: info);
            Player self = SocietiesResultDaily.GetSelfResult();
            if (self != null)
            {
                CloneAsync(self).Forget();
            }
        }

        private async UniTaskVoid CloneAsync(Player self)
        {
            var view = await AddressablesManager.LoadAssetAsync<GameObject>(nameof(SocietiesResultCanvas));
            if (!view.Succeeded)
            {
                return;
            }
            // Checked after the load finishes, so if two results overlap, the later load replaces
            // the earlier canvas.
            if (_canvas != null)
            {
                Object.Destroy(_canvas);
            }
            _canvas = Object.Instantiate(view.Value);
            _canvas.name = nameof(SocietiesResultCanvas);
            _canvas.GetComponent<SocietiesResultCanvas>().Show(self);
        }
    }
}
