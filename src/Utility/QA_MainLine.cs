namespace Utility
{
    /// <summary>
    /// QA 子畫面：主線
    /// </summary>
    public class QA_MainLine : QA_CanvasPanel
    {
        public System.Action actionCloseDone;
    }
}
