/*
 * Implements a single-use dialog. Setup fills the title and content, shows or hides the cancel
 * button, localizes both button labels and wires the clicks. GetReplyAsync awaits the first reply.
 * The reply lives in one TaskCompletionSource, so only the first Confirm or Cancel counts, and
 * destroying the box cancels any pending wait. The box never closes itself.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Utility.Localization;
using Utility.UI;

/// <summary>
/// 一個訊息視窗（CanvasMessageBox 由樣板複製）。按鈕回覆 BoxResult，關閉由呼叫端 CanvasMessageBox.Close。
/// 視窗被銷毀而未回覆時 GetReplyAsync 丟 OperationCanceledException。
/// </summary>
public class MessageBox : MonoBehaviour
{
    public enum BoxResult
    {
        Confirm,
        Cancel,
    }

    private const string ConfirmKey = "71";
    private const string CancelKey = "14";

    [SerializeField] private Text _txtTitle;
    [SerializeField] private Text _txtContent;
    [SerializeField] private Button _btnConfirm;
    [SerializeField] private GameObject _btnCancel;
    [SerializeField] private GameObject _imgDim;

    /// <summary>
    /// Created once per instance, so a box cannot take a second answer.
    /// </summary>
    private readonly TaskCompletionSource<BoxResult> _reply = new TaskCompletionSource<BoxResult>();
    private bool _isDimClose;

    /// <summary>
    /// 設定內容；isShowCancel 顯示取消鈕，isDimClose 點背景回覆取消
    /// </summary>
    public void Setup(string title, string content, bool isShowCancel, bool isDimClose)
    {
        _txtTitle.text = title;
        // An empty or null title hides the title text.
        _txtTitle.gameObject.SetActive(!string.IsNullOrEmpty(title));
        _txtContent.text = content;
        _btnCancel.SetActive(isShowCancel);
        // 按鈕文字依語系（確認 / 取消）
        _btnConfirm.GetComponentInChildren<Text>(true).text = LocalizationMGR.Inst.GetLocalizedString(ConfirmKey);
        _btnCancel.GetComponentInChildren<Text>(true).text = LocalizationMGR.Inst.GetLocalizedString(CancelKey);
        _isDimClose = isDimClose;
        _btnConfirm.GetComponent<ClickEvent>().OnClickCall = OnConfirm;
        _btnCancel.GetComponent<ClickEvent>().OnClickCall = () => Reply(BoxResult.Cancel);
        _imgDim.GetComponent<ClickEvent>().OnClickCall = () =>
        {
            // The flag is read at click time, so the value from the latest Setup call applies.
            if (_isDimClose) Reply(BoxResult.Cancel);
        };
    }

    public void SetConfirmInteractable(bool interactable)
    {
        _btnConfirm.interactable = interactable;
    }

    public async UniTask<BoxResult> GetReplyAsync()
    {
        return await _reply.Task;
    }

    private void OnConfirm()
    {
        // 確定鈕不可按時忽略點擊
        if (_btnConfirm.interactable) Reply(BoxResult.Confirm);
    }

    private void Reply(BoxResult result)
    {
        // TrySetResult returns false after the first reply, so any later clicks are ignored.
        _reply.TrySetResult(result);
    }

    private void OnDestroy()
    {
        // After a reply this does nothing; before one, it makes the awaiting caller throw.
        _reply.TrySetCanceled();
    }
}
