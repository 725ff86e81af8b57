/*
 * Carries a background change request (type, character ID, skin, background index, UI flag) to
 * listeners through EventMGR.SendNotify. Trigger fills one shared static instance and sends it.
 */
using Utility.Event;

namespace Utility
{
    public struct BackgroundEvent
    {
        public BackgroundEventType Type;
        public int CharacterID;
        public string CharacterSkin;
        public int BackgroundID;
        public bool UISwitch;
        /// <summary>
        /// Every Trigger call reuses and overwrites this instance. Because BackgroundEvent is a
        /// struct, SendNotify receives a copy of its current field values.
        /// </summary>
        private static BackgroundEvent _event;

        public static void Trigger(BackgroundEventType type, int characterID = 0, string characterSkin = null, int backgroundID = 0, bool uiSwitch = false)
        {
            _event.Type = type;
            _event.CharacterID = characterID;
            _event.CharacterSkin = characterSkin;
            _event.BackgroundID = backgroundID;
            _event.UISwitch = uiSwitch;
            EventMGR.SendNotify(_event);
        }
    }
}
