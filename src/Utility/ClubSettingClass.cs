using System;
using Newtonsoft.Json;

namespace Utility
{
    /// <summary>
    /// Defaults for the club settings. Newtonsoft.Json assigns only the members present in the
    /// JSON, so each initializer is the value used when the server omits that field. A server-sent
    /// array replaces the default whole and is not merged with it.
    /// </summary>
    [Serializable]
    public class ClubSettingClass
    {
        // ----- 基底共用欄位（規格文件 § 2.1，伺服器應提供）-----
        public string   CLUB_UNLOCK_STAGE           = "S1C05";  // [待伺服器] 1-5，Extra 未通關不可開元首關卡
        public int      CLUB_UNLOCK_SCORE           = 200;      // [待伺服器] 基地總積分閘門，暫以客端 fallback
        public int      CLUB_CREATE_COST            = 300;      // [待伺服器] 建立社團扣款（C/C）
        public int      CLUB_BADGE_COUNT            = 20;       // [待伺服器] 徽章：圖示 10 × 顏色 5
        public int      CLUB_MEMBER_MAX             = 30;       // [待伺服器] 成員上限由基地篩，活動只寫這裡
        /// <summary>
        /// 8 h × 3,600,000 ms = 28,800,000.
        /// </summary>
        public long     DISPATCH_DURATION_MS        = 28800000; // [待伺服器] 派遣時長 ms（8h）
        public int      DISPATCH_EXP                = 100;      // [待伺服器] 派遣產出 EXP
        public int      DISPATCH_FUND               = 120;      // [待伺服器] 派遣產出資金
        public int      DISPATCH_TRAIN              = 10;       // [待伺服器] 派遣產出 TP
        /// <summary>
        /// This field has no initializer, so it is 0 whenever the server omits it.
        /// </summary>
        public int      EXCHANGE_UNLOCK_LEVEL;                  // [待伺服器] 兌換解鎖等級
        public int      EXCHANGE_R_PER_DISPATCH     = 3;        // [待伺服器] 領取來源 = 完成派遣次數 × N
        public int[]    EXCHANGE_PIECE              = new int[] { 10, 5, 1 };   // [待伺服器] 碎片兌換需求（R/SR/SSR）
        public int[]    EXCHANGE_BADGE              = new int[] { 50, 10, 1 };  // [待伺服器] 徽章兌換需求（R/SR/SSR）
        public int      EXCHANGE_OPTIONS            = 4;        // [待伺服器] 每次揭露 4 個選項（2 門 × 2 選 1）
        public int      EXCHANGE_BADGE_MAX          = 99;       // [待伺服器] 徽章持有上限（溢出丟棄）
        /// <summary>
        /// 48 h × 3,600,000 ms = 172,800,000. EXCHANGE_ORDER_EXPIRE_H holds the same span in hours.
        /// Nothing derives one from the other, so change both together.
        /// </summary>
        public long     EXCHANGE_ORDER_EXPIRE_MS    = 172800000; // [待伺服器] 兌換訂單有效期 ms（48h）
        public int      EXCHANGE_DAILY_PER_SLOT     = 1;        // [待伺服器] 每格每天可兌換次數
        public int      EXCHANGE_SLOTS_DEFAULT      = 3;        // [待伺服器] 預設可領格子數
        /// <summary>
        /// One row per extra slot, as {coins, badges}. Row 0 is slot 2, so a slot past the third
        /// has no cost row.
        /// </summary>
        public int[][]  EXCHANGE_SLOT_COST          = new int[][] {
            new int[] { 60000, 4 },   // 第 2 格 60,000C + 4 徽章
            new int[] { 140000, 7 },  // 第 3 格 140,000C + 7 徽章
        };
        public float    EVAL_EXCHANGE_TARGET_RATE   = 0.2f;     // [待伺服器] 兌換窗口覆蓋率目標

        // 未上線欄位（待企劃定盤再要伺服器）
        public int      MINOR_DAILY_FREE            = 1;        // [待企劃定盤] （規格：每日 1 次未命中不扣傷）
        public int[]    MINOR_GRADE_DMG_PCT         = new int[] { 7500, 5000, 2500, 0 };  // [待企劃定盤] [SSR/SR/R/客] 殘餘傷比
        public int      TICKET_WEEKLY_FREE          = 2;        // [待企劃定盤]
        public int      TICKET_PASS_BONUS           = 1;        // [待企劃定盤]
        public int      DIAMOND_RUN_MAX             = 2;        // [待企劃定盤]
        public int[]    DIAMOND_RUN_PRICE           = new int[] { 20, 40 };         // [待企劃定盤] [第1, 第2]
        public int      KING_TARGET_LV              = 5;        // [待企劃定盤] 週王目標等級（WeekBoss 打到此級獲「週王 DMG 字級」，對應 ASSET_TEXT Lv5「王者」）

        // 破盾里程碑（伺服器設值）
        public double[] MILESTONE_D                 = new double[0];

        // 班底四階門檻（UI 進度條會用；對應 TRAIN_THRESHOLDS / TRAIN_DMG_BONUS）
        public int[]    TRAIN_THRESHOLDS            = new int[] { 600, 1300, 2000, 2750 };
        /// <summary>
        /// Entry i belongs to TRAIN_THRESHOLDS[i], so 1300 pairs with 8. Both arrays must keep the
        /// same length.
        /// </summary>
        public int[]    TRAIN_DMG_BONUS             = new int[] { 5, 8, 12, 15 };  // 單位：百分比

        // 一基地實力評等（6 項加權和）
        public int[]    EVAL_WEIGHTS                = new int[] { 120, 80, 400, 200, 140, 60 };

        // 一基地實力評等（5 檔）
        public int[]    EVAL_GRADE_MIN              = new int[] { 850, 700, 550, 400 };

        // ----- 週王 BOSS（規格 § 4） -----
        public int      BOSS_RANK_MIN_RUNS          = 1;        // 入選門檻：本週週王挑戰次數滿 N 次才上榜

        // 本週成就榜「本基地獎勵」：依週王等級分檔，對應 Prize 表 ID（對齊前端 PanelClubWeekBossRank ClubRewardType）
        // 0 / 1 / 2 王／3~10 支援組／11~20 主攻組／21~∞ 一般組
        public int[]    BOSS_RANK_CLUB_TOP_PRIZE_ID  = BuildClubTopPrizeDefault();
        public int      BOSS_RANK_CLUB_JOIN_PRIZE_ID = 60307;   // 只要有人上榜（挑戰次數 ≥ 1）固定發放，規格 2.2.6 沿用非王獎
        public int      BOSS_RANK_CLUB_REFRESH_SEC  = 60;       // 本週成就榜伺服器端快取秒數

        /// <summary>
        /// Default rank-to-prize table, indexed by rank − 1. Rank 1 gets 60301, 2 gets 60302 and 3
        /// gets 60303. Ranks 4–10 get 60304, 11–20 get 60305 and 21–50 get 60306. Ranks above 50
        /// have no entry.
        /// </summary>
        private static int[] BuildClubTopPrizeDefault()
        {
            int[] arr = new int[50]; // 1..50，超過 20 名後端應該就不發本基地獎
            for (int i = 1; i <= arr.Length; i++)
            {
                if (i == 1)       arr[i - 1] = 60301; // 王
                else if (i == 2)  arr[i - 1] = 60302; // 副王
                else if (i == 3)  arr[i - 1] = 60303; // 榜眼
                else if (i <= 10) arr[i - 1] = 60304; // 支援組
                else if (i <= 20) arr[i - 1] = 60305; // 主攻組
                else              arr[i - 1] = 60306; // 一般組
            }
            return arr;
        }
        // ----- 社團週王（規格 § 2.1 / § 2.3）-----
        public int[]  CLUB_WEEK_DAYS          = new int[] { 0, 0, 0, 0, 0, 1, 1 };
        /// <summary>
        /// 48 h × 3,600,000 ms = 172,800,000. DISBAND_COUNTDOWN_H repeats this span in hours for
        /// display. The two are not linked, so change both.
        /// </summary>
        public long   DISBAND_COUNTDOWN_MS    = 172800000;  // [待伺服器] 解散預約倒數長度（48h / 2 天）
        public int    DISBAND_COUNTDOWN_H     = 48;         // [待伺服器] 解散預約倒數長度（小時，供顯示用）
        public int    EXCHANGE_ORDER_EXPIRE_H = 48;         // [待伺服器] 兌換訂單有效期（小時）
        public int    CONTRIB_LOGIN           = 2;          // LOGIN 任務貢獻值
        public int    CONTRIB_DAILY_TASK      = 8;          // 每日任務貢獻值
        public int    CONTRIB_PERSON_DAY_MAX  = 10;         // 個人每日貢獻值上限
        public int    CONTRIB_CLUB_DAY_MAX    = 300;        // 社團每日貢獻值上限
        /// <summary>
        /// ClubUpLvTable logs an error when this differs from its highest level, but only if the
        /// server sent this field. The level table's value is still the one used.
        /// </summary>
        public int    CLUB_LEVEL_MAX          = 8;          // [待伺服器] 社團等級上限（8 = 已接通；5 = 未接通）
        /// <summary>
        /// Seven amounts give one per step from LV1 up to LV8 when CLUB_LEVEL_MAX is 8.
        /// </summary>
        public int[]  CLUB_LEVEL_EXP          = new int[] { 100, 400, 700, 1200, 1500, 1800, 1800 };  // [待伺服器] 每級所需 EXP（LV1, LV2, ..., LV7）
        /// <summary>
        /// This has the same meaning as EXCHANGE_OPTIONS, and nothing keeps the two equal.
        /// </summary>
        public int    EXCHANGE_OFFER_MAX      = 4;          // [待伺服器] 每次揭露選項數（2 門 x 2 = 4）
        public int    EXCHANGE_PIECE_R        = 50;         // [待伺服器] R 碎片需求
        public int    EXCHANGE_PIECE_SR       = 10;         // [待伺服器] SR 碎片需求
        public int    EXCHANGE_PIECE_SSR      = 1;          // [待伺服器] SSR 碎片需求
        public int    BOSS_UNLOCK_LEVEL       = 2;          // [待伺服器] 週王解鎖等級
        public int    BOSS_DAILY_RUNS         = 2;          // [待伺服器] 每日挑戰次數
        public int    BOSS_WEEKLY_RUNS        = 2;          // [待伺服器] 每週挑戰次數
        public int    BOSS_TEAM_SIZE          = 1;          // [待伺服器] 隊伍大小
        public int    BOSS_DIFFICULTY_COUNT   = 3;          // [待伺服器] 難度梯階數
        public int    BOSS_CHEST_CLAIM_DAY    = 7;          // 週五寶箱發放日（ISO 週一 = 1, ..., 週日 = 7；7 = 週日）
        public int    QUEST_MULT_LOGIN        = 5;          // LOGIN 任務乘數（破盾 +5 -> N -> D 分程）
        public int    QUEST_MULT_DRILL        = 8;          // DRILL 任務乘數（穿透 +8 -> N -> D 分程）
        public int    EVENT_QUEST_MULT        = 100;        // 贖罪券任務 +100 D

        // 社團賽事 Club League Race
        // 現場制（跑道籤表）規格，員工 → 伺服器）
        // 盤面：每組社團人數 N = 8（`CLUB_RACE_GROUP_SIZE`），每週兩輪×兩天＝4 天賽季
        public int[][]          CLUB_RACE_PACE_M                    = new int[][] {
            new int[] { 250, 0 },
            new int[] { 300, -50 },
            new int[] { 350, -150 },
        };
        /// <summary>
        /// CLUB_RACE_ROUND_POINT and CLUB_RACE_ROUND_PRIZE_ID each hold one entry per place, eight
        /// here, so resize them together with this.
        /// </summary>
        public int              CLUB_RACE_GROUP_SIZE                = 8;           // 每組社團人數 N = 8（`CLUB_RACE_GROUP_SIZE`）
        public int              CLUB_RACE_SEASON_ROUND              = 4;           // 每週兩輪×兩天＝4 天賽季（`CLUB_RACE_SEASON_ROUND`）
        /// <summary>
        /// Place 1 scores 8 and place 8 scores 1.
        /// </summary>
        public int[]            CLUB_RACE_ROUND_POINT               = new int[]   // 每輪給分（`CLUB_RACE_ROUND_POINT`）
            { 8, 7, 6, 5, 4, 3, 2, 1 };
        public int              CLUB_RACE_ROUND_RUN                 = 9;           // 一輪共 9 跑（一天結束算一輪，`CLUB_RACE_ROUND_RUN`）
        public int              CLUB_RACE_OPEN_MINUTE               = 60;          // 每天提前 1 小時開著（出發前 60 分鐘起，`CLUB_RACE_OPEN_MINUTE`）；決議週二起、週五早上結榜前打停
        public int[]            CLUB_RACE_MILESTONE_M               = new int[]   // 里程碑（規格 §06.3.2 第四步，`CLUB_RACE_MILESTONE_M`）；**跨路無差別**
            { 6000, 9000, 12000 };

        // 晉級（兩條並行，任一達成就晉，規格M．`CLUB_RACE_QUAL_RUN_ROUND = 3`、`CLUB_RACE_QUAL_ROUND_SEASON = 2`）
        public int              CLUB_RACE_QUAL_RUN_ROUND            = 3;  // 單日任兩天累計 ≥ N 跑（`CLUB_RACE_QUAL_RUN_ROUND = 3`）
        public int              CLUB_RACE_QUAL_ROUND_SEASON         = 2;  // 或本週 ≥ 2 輪得分賽＝本週 ≥ 2 輪得分（`CLUB_RACE_QUAL_ROUND_SEASON = 2`）
        public int[]            CLUB_RACE_WEEK_DAYS                 = new int[] { 0, 1, 1, 1, 0, 0, 0 };  // 賽程＝週二－週四（`CLUB_RACE_WEEK_DAYS`），平日僅中午－晚上 20:00 開打，週五早上結榜
        public int              CLUB_RACE_REG_END_HOUR              = 12;          // 週二中午 12:00 起開報名（`CLUB_RACE_REG_END_HOUR`）
        public int              CLUB_RACE_OPEN_HOUR                 = 20;          // 每日 20:00 開打（`CLUB_RACE_OPEN_HOUR`）
        // NPC 參賽者（對齊 CLUB_LEAGUE_DESIGN.md:`CLUB_RACE_NPC_RATIO / CLUB_RACE_NPC_BASE_M`）：
        // 系統配「NPC 社團」到**玩家積分榜高處**壓陣；最後一組至少保留 N 組真人組（後端「真人線固定
        // 最後一組」護住，否則 NPC 墊底會把真人組晉升掉）
        public float[]          CLUB_RACE_NPC_RATIO                 = new float[] { 0.5f, 0.75f };  // 每組第幾跑塞 NPC 的比例（`CLUB_RACE_NPC_RATIO`）
        /// <summary>
        /// By that formula the default daily base is 7000 + 30 × 60 = 8800.
        /// </summary>
        public int              CLUB_RACE_NPC_BASE_M                = 7000;        // NPC 起始積累（公里）；每日 base = CLUB_RACE_NPC_BASE_M + 30 × CLUB_RACE_OPEN_MINUTE
        public int              CLUB_RACE_MIN_HUMAN_LAST_GROUP      = 2;           // 最後一組至少保留 N 組真人組（`CLUB_RACE_MIN_HUMAN_LAST_GROUP`）

        // 玩家積分初值／聯賽贊助（W_effective 恆定，規格 §S．`CLUB_RACE_RANK_INIT = 1000`）
        public int              CLUB_RACE_RANK_INIT                 = 1000;        // 初始積分 1000（`CLUB_RACE_RANK_INIT`）；為「空軍保護」的吸收量
        // 輪勝／階段獎及賽季獎的 PrizeTable ID（`prizeId` 和 `prizeId1/2/3`）
        // 規格釘定：**輪勝只分三檔——每輪第1／第2／第3，第4－8輪全出共用發**
        public int[]            CLUB_RACE_ROUND_PRIZE_ID            = new int[]   // 輪結獎（按名次，規格 §09，`CLUB_RACE_ROUND_PRIZE_ID`）
            { 60721, 60722, 60723, 60724, 60724, 60725, 60725, 60725 };  // 每輪第1／第2／第3，第4－8輪全出共用發
        /// <summary>
        /// This has the same shape as BOSS_RANK_CLUB_TOP_PRIZE_ID: 50 entries indexed by rank − 1.
        /// </summary>
        public int[]            CLUB_RACE_SEASON_TOP_PRIZE_ID       = BuildRaceSeasonTopPrizeDefault();  // 本週成就榜獎項（對齊 PanelClubRaceWeekRank / GameRuleManager.ClubLeagueWeekRankTopPrizeIds）
        public int              CLUB_RACE_SEASON_JOIN_PRIZE_ID      = 60757;       // 聯賽矩陣獎項：只要有參賽，本週最佳成績的那場固定發放賽季獎檔

        /// <summary>
        /// Rank 1 gets 60751, 2 gets 60752 and 3 gets 60753. Ranks 4–10 get 60754, 11–20 get 60755
        /// and 21–50 get 60756. Ranks above 50 have no entry.
        /// </summary>
        private static int[] BuildRaceSeasonTopPrizeDefault()
        {
            int[] arr = new int[50]; // 1..50，超過 20 名後端應該就不發本基地獎
            for (int i = 1; i <= arr.Length; i++)
            {
                if (i == 1)       arr[i - 1] = 60751; // 王
                else if (i == 2)  arr[i - 1] = 60752; // 副王
                else if (i == 3)  arr[i - 1] = 60753; // 榜眼
                else if (i <= 10) arr[i - 1] = 60754; // 支援組
                else if (i <= 20) arr[i - 1] = 60755; // 主攻組
                else              arr[i - 1] = 60756; // 一般組
            }
            return arr;
        }
        // 賽事時間（規格 §06.3.2 第三步，伺服器端決定；員工 → 伺服器）
        public int              CLUB_RACE_REG_END_WEEKDAY;                         // 報名截止星期（伺服器設值）
    }
}
