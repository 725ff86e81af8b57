/*
 * One pending floating word, identified by hit player and hit result index, with its status, mode
 * and values.
 */
namespace GameCharacter
{
    /// <summary>
    /// 待顯示的飄字：第幾位受擊玩家的第幾段結果
    /// </summary>
    public class FloatingWordInfo
    {
        public int PlayerHitIndex;
        public int HitResultIndex;
        public int HitStatus;
        public string HitMode;
        public float Shield;
        public float HP;
        public float TmpShield;
    }
}
