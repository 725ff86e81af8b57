namespace Utility
{
    /// <summary>
    /// 可登記到服務定位器的遊戲服務（標記介面）。
    /// </summary>
    public interface IGameService
    {
    }

    /// <summary>
    /// 登記到定位器後由定位器呼叫一次 Initialize。
    /// </summary>
    public interface IInitializable
    {
        void Initialize(InitializeArgs args);
    }

    /// <summary>
    /// 從定位器移除（或定位器銷毀）時呼叫 OnDestroyEvent，用來取消事件訂閱。
    /// </summary>
    public interface IDestroyable
    {
        void OnDestroyEvent();
    }

    /// <summary>
    /// Initialize 的參數（目前無內容）。
    /// </summary>
    public class InitializeArgs
    {
    }
}
