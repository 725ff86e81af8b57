/*
 * Opens the main story page on ShowMainStory and only then sends EndWaiting; other MainStoryEvent
 * types are ignored.
 */
namespace Utility
{
    /// <summary>
    /// 主線劇情頁（UICreationService.OpenMainStory 登記）：MainStoryEvent ShowMainStory 開啟並結束等待
    /// </summary>
    public class CanvasMainStory : PlainCanvas<MainStoryEvent>
    {
        public override void OnEventTrigger(MainStoryEvent e)
        {
            if (e.Type != MainStoryEventType.ShowMainStory)
                return;
            Show("主線劇情");
            WaitingEvent.Trigger(WaitingEventType.EndWaiting);
        }
    }
}
