/*
 * Maps two-letter codes to English language names, held in mutable public static strings.
 */
namespace TroubleShooter.Core
{
    public static class Languages
    {
        public static string EN = "English";
        public static string ES = "Spanish";
        public static string FR = "French";
        public static string IT = "Italian";
        public static string DE = "German";
        public static string NL = "Dutch";
    }
}
