/*
 * Broadcasts normal-match events through EventMGR by filling one static instance and sending it on
 * every Trigger call.
 */
using QUAMEDOR;
using Utility.Event;

namespace Utility
{
	public struct NormalMatchEvent
	{
		public NormalMatchEventType Type;
		public RoomNormalMatch		RoomNormalMatch;

		private static NormalMatchEvent _event;

		public static void Trigger(NormalMatchEventType type, RoomNormalMatch roomNormalMatch = null)
		{
			_event.Type = type;
			// The room is overwritten on each call, becoming null when omitted.
			_event.RoomNormalMatch = roomNormalMatch;

			EventMGR.SendNotify(_event);
		}
	}
}
