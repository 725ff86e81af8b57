namespace Utility
{
    /// <summary>
    /// 新手引導（BaseCreate.CloneGuide 登記）
    /// </summary>
    public class CanvasGuide : PlainCanvas
    {
        /// <summary>QA：從第一步重跑引導</summary>
        public void RestartForQa() => Show("新手引導：第 1 步");
    }
}
