/*
 * Broadcasts an announcement through EventMGR by overwriting one shared static struct with the
 * given type and optional list, then sending that struct as the notification.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utility.Event;

namespace Lobby
{
    public struct AnnouncementEvent
    {
        public AnnouncementEventType Type;
        public List<AnnouncementInfo> AnnouncementList;
        static AnnouncementEvent _event;

        public static void Trigger(AnnouncementEventType type, List<AnnouncementInfo> announcementList = null)
        {
            _event.Type = type;
            _event.AnnouncementList = announcementList;
            EventMGR.SendNotify<AnnouncementEvent>(_event);
        }
    }
}
