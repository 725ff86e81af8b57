/*
 * Character tab page; its title counts the cached characters and shows 0 while that list is not
 * loaded.
 */
namespace Utility
{
    /// <summary>
    /// 角色分頁（UICreationService.OpenCharacter 登記）：GoTo Character 顯示
    /// </summary>
    public class CanvasCharacter : LobbyPageCanvas
    {
        protected override LobbyTarget Page => LobbyTarget.Character;
        protected override string TitleOf(LobbyEvent e) => $"角色：{CacheData.Inst.CharacterListInfo?.Characters.Count ?? 0} 位";
    }
}
