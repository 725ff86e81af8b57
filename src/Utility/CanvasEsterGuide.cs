namespace Utility
{
    /// <summary>
    /// Ester 引導（BaseCreate.CloneEsterGuide 登記）
    /// </summary>
    public class CanvasEsterGuide : PlainCanvas
    {
        public void ShowFromStart() => Show("Ester 引導：第 1 步");
    }
}
