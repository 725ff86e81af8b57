/*
 * Reacts only to a SkillDemoEvent of type ShowCanvas, showing the canvas titled with the event's
 * character and skill IDs; other types are ignored.
 */
namespace Utility
{
    /// <summary>
    /// 技能展示（LobbyCreate.CloneSkillDemo 登記）
    /// </summary>
    public class CanvasSkillDemo : PlainCanvas<SkillDemoEvent>
    {
        public override void OnEventTrigger(SkillDemoEvent e)
        {
            if (e.Type == SkillDemoEventType.ShowCanvas) Show($"技能展示：角色 {e.CharacterID} 技能 {e.SkillID}");
        }
    }
}
