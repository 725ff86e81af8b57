using UnityEngine;

namespace Lobby
{
    /// <summary>新手營畫面</summary>
    public class CanvasTiroFrame : MonoBehaviour
    {
    }
}
