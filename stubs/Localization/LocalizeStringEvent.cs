// Stands in for Unity Localization's LocalizeStringEvent component (a Text's localized-string binding); it does nothing here.
namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
    }
}
