/*
 * Deserializes the table animation packet and replaces the cached TableAnimation with it; this
 * handler does nothing else.
 */
using Newtonsoft.Json.Linq;
using Utility;

namespace QUAMEDOR
{
    /// <summary>
    /// table|animation 桌子当前动作：存入 CacheData.TableAnimation
    /// </summary>
    public class TableAnimationComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            CacheData.Inst.TableAnimation = data.ToObject<TableAnimation>();
        }
    }
}
