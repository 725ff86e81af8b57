/*
 * Deserializes table init and acts on it only when e is 0 and ErrString is empty. In that case it
 * stores the packet in GameData, sets up players from it, and raises GameEvent with the packet. A
 * packet with an error is dropped without any notice.
 */
using Newtonsoft.Json.Linq;
using Utility;

namespace QUAMEDOR
{
    /// <summary>
    /// table|init 桌子初始化：成功時存入 GameData 並送出 GameEvent（第八個位置 tableInit）
    /// </summary>
    public class TableInitComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            var tableInit = data.ToObject<TableInit>();
            if (tableInit.e == 0 && tableInit.ErrString == "")
            {
                GameData.Inst.TableInitInfo = tableInit;
                GameData.Inst.SetPlayers(tableInit);
                GameEvent.Trigger(GameEventType.TableInit, QuitRoomType.Null, null, null, null, null, null, tableInit);
            }
        }
    }
}
