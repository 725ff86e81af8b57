/*
 * Loads invite prize rows and indexes them for lookup by role and level, keeping the single
 * INVITER_EACH row apart. SaveData clears the previous state and then sorts each row into the
 * dictionary or the each slot, and Find and FindEach read only those two.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Utility.Singleton;

namespace Utility
{
    /// <summary>KeySetting.InvitePrizes：邀請獎勵。
    /// 一列：INVITE_ID / INVITE_ROLE（"INVITER"、"INVITEE" 或 "INVITER_EACH"）/ INVITE_LV / INVITE_COUNT / PRIZE_ID。
    /// INVITER / INVITEE 以（角色, INVITE_LV）索引；INVITER_EACH 是每成功一次都拿的那一列。
    /// 例：{ ID: 24, Setting: { INVITE_ID: 24, INVITE_ROLE: "INVITEE", INVITE_LV: 0,
    ///                      INVITE_COUNT: 0, PRIZE_ID: 3 } }。</summary>
    public class InvitePrizeTable : Singleton<InvitePrizeTable>
    {
        public const string TableName = "InvitePrizes";
        public const string RoleInvitee = "INVITEE";
        public const string RoleInviter = "INVITER";
        public const string RoleInviterEach = "INVITER_EACH";

        /// <summary>InvitePrizes 資料是否有任何可用的列。</summary>
        public bool IsFromServer { get; private set; }

        private Dictionary<string, InvitePrizeClass> _dictByRoleLv = new Dictionary<string, InvitePrizeClass>();
        private InvitePrizeClass _each;

        public void SaveData(string data)
        {
            // Reset before the empty check, so empty input clears all earlier prizes.
            IsFromServer = false;
            _dictByRoleLv = new Dictionary<string, InvitePrizeClass>();
            _each = null;

            if (string.IsNullOrEmpty(data))
            {
                TableCheck.Inst.CheckTableList.Add(TableName + " _ Missing");
                return;
            }

            List<InvitePrizeParse> parseData = TableJson.DeserializeList<InvitePrizeParse>(data, TableName);
            foreach (InvitePrizeParse parse in parseData)
            {
                InvitePrizeClass row = parse?.Setting;
                // Rows without a role are dropped; every other role except INVITER_EACH, including
                // unlisted ones, goes into the dictionary and is matched case-sensitively.
                if (row == null || string.IsNullOrEmpty(row.INVITE_ROLE))
                {
                    continue;
                }

                if (row.INVITE_ROLE == RoleInviterEach)
                {
                    // When several INVITER_EACH rows arrive, the last one is kept.
                    _each = row;
                }
                else
                {
                    // 以「邀請角色 + 等級」複合索引。
                    _dictByRoleLv[Key(row.INVITE_ROLE, row.INVITE_LV)] = row;
                }
            }

            TableCheck.Inst.CheckTableList.Add(TableName + " _ True");
            // True is recorded even when no row was usable, but IsFromServer needs at least one
            // stored row.
            IsFromServer = _dictByRoleLv.Count > 0 || _each != null;
        }

        /// <summary>依邀請角色與等級找這一列的獎勵；找不到時回 null。</summary>
        public InvitePrizeClass Find(string role, int lv)
        {
            if (_dictByRoleLv.TryGetValue(Key(role, lv), out InvitePrizeClass row))
            {
                return row;
            }
            return null;
        }

        /// <summary>每成功一次都拿的那顆；沒有下發時回 null。</summary>
        public InvitePrizeClass FindEach()
        {
            return _each;
        }

        /// <summary>
        /// E.g. ("INVITER", 3) gives "INVITER|3"; a repeated role and level pair keeps the last
        /// row.
        /// </summary>
        private static string Key(string role, int lv)
        {
            return $"{role}|{lv}";
        }
    }

    [Serializable]
    public class InvitePrizeParse
    {
        public long ID = 0;
        public InvitePrizeClass Setting = null;
    }

    [Serializable]
    public class InvitePrizeClass
    {
        [JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int INVITE_ID = 0;
        public string INVITE_ROLE = null;
        [JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int INVITE_LV = 0;
        [JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int INVITE_COUNT = 0;
        [JsonConverter(typeof(EmptyAsZeroIntConverter))]
        public int PRIZE_ID = 0;
    }
}
