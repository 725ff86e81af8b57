/*
 * One serializable announcement: id, title, content, and start and end times.
 */
using System;

namespace Lobby
{
    /// <summary>
    /// 一則公告
    /// </summary>
    [Serializable]
    public class AnnouncementInfo
    {
        public int ID;
        public string Title;
        public string Content;
        public long StartTime;
        public long EndTime;
    }
}
