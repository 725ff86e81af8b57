namespace Lobby
{
    /// <summary>社團入口：有社團開社團頁，沒有開加入頁</summary>
    public static class SocietiesEntry
    {
        public static void Open() { }

        public static void OpenInit() { }
    }

    /// <summary>社團共用狀態</summary>
    public static class SocietiesDefine
    {
        /// <summary>所屬社團（0 = 未加入）</summary>
        public static long MyClubID;
    }

    /// <summary>社團競賽分組頁</summary>
    public static class CanvasSocietiesRaceGroup
    {
        public static void OpenRaceShop() { }
    }
}
