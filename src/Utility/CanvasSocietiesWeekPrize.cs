/*
 * Defines weekly settlement prize data and a canvas that renders it as plain text. Open finds the
 * canvas in the lobby service locator, registering it if it is missing. It then shows one line per
 * section, giving the section's kind, its award count, and each award's prize type, target ID and
 * amount.
 */
using System.Collections.Generic;
using System.Linq;

namespace Utility
{
    /// <summary>週結算獎勵池的獎勵類型</summary>
    public enum SocietiesWeekRewardPoolType
    {
        SkillCurrency,
        SkillCrystal,
        ClubSkillExchangeVoucher,
    }

    /// <summary>週結算獎勵區段：里程碑（大獎）/ 方案（一般獎勵）</summary>
    public enum SocietiesWeekPrizeKind
    {
        Milestone,
        Plan,
    }

    /// <summary>
    /// One reward section. StartMs and EndMs are carried but not read by Open. Awards starts as an
    /// empty list, so Open can count and join it directly.
    /// </summary>
    public class SocietiesWeekPrizeSection
    {
        public SocietiesWeekPrizeKind Kind;
        public long StartMs;
        public long EndMs;
        public List<SocietiesAwardInfo> Awards = new List<SocietiesAwardInfo>();
    }

    /// <summary>
    /// 社團週結算獎勵：每個區段一行（種類、項數、各獎勵）
    /// </summary>
    public class CanvasSocietiesWeekPrize : PlainCanvas
    {
        public static void Open(List<SocietiesWeekPrizeSection> sections)
        {
            // If the lookup fails, the canvas is registered and then fetched again, so Open also
            // works the first time it is called.
            if (!LobbyServiceLocator.Inst.TryGetService(out CanvasSocietiesWeekPrize canvas))
            {
                LobbyServiceLocator.Inst.RegisterMono<CanvasSocietiesWeekPrize>(null);
                canvas = LobbyServiceLocator.Inst.GetService<CanvasSocietiesWeekPrize>();
            }
            // Sections are joined by newlines and awards by 、. A section with no awards still gets
            // a line that ends at the colon, e.g. Milestone（0）：.
            canvas.Show(string.Join("\n", sections.Select(s =>
                $"{s.Kind}（{s.Awards.Count}）：" + string.Join("、", s.Awards.Select(a => $"{a.PrizeType} {a.TargetID}×{a.Amount}")))));
        }
    }
}
