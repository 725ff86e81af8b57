/*
 * Lists GameEvent kinds for a match: player actions with their failure variants, table pushes from
 * the server, and packet recording, room quit and result-screen steps. QuitRoomType has only Null.
 */
namespace QUAMEDOR
{
    /// <summary>
    /// GameEvent 事件類型：User* 為玩家操作回覆，Table* 為桌面推送。
    /// </summary>
    public enum GameEventType
    {
        RecordSendPacket,
        SERVER_PUSH_EVENT,
        QuitRoom,
        UserReady,
        UserSelectCard,
        UserSelectCardError,
        UserUnselectCard,
        UserReleaseSkill,
        UserReset,
        UserGiveup,
        UserGiveupFailed,
        UserEmoji,
        UserEmojiFailed,
        TableInit,
        TableFight,
        TableResult,
        TableHit,
        TablePosState,
        TableBoardstate,
        TableSkillRelease,
        TableSkillBreak,
        TableAddPower,
        TableCardInfo,
        TableSelectCard,
        TableUnselectCard,
        TableCancelSelect,
        ResultButtonShow,
        ResultFractionDone,
    }

    /// <summary>
    /// 離開房間的方式
    /// </summary>
    public enum QuitRoomType
    {
        Null,
    }
}
