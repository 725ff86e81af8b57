namespace Utility
{
    /// <summary>
    /// 學員技能頁（LobbyCreate.CloneStudentSkill 登記）
    /// </summary>
    public class CanvasStudentSkill : PlainCanvas<StudentSkillEvent>
    {
        public override void OnEventTrigger(StudentSkillEvent e)
        {
            if (e.Type == StudentSkillEventType.Open) Show($"學員技能：角色 {e.CharacterID}");
        }
    }
}
