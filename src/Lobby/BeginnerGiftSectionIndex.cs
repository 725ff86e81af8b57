/*
 * Tab indexes 0 and 1 are the fixed tabs. Every index from 2 up is a character section, paired
 * with a character id below.
 */
namespace Lobby
{
    public static class BeginnerGiftSectionIndex
    {
        public const int FirstRecharge = 0;
        public const int Featured = 1;
        public const int Character = 2;

        public static bool IsCharacterSection(int index) => index >= Character;
    }

    public class BeginnerGiftCharacterSection
    {
        public int SectionIndex;
        public int CharacterId;
    }
}
