/*
 * Holds process-wide mutable settings: an upload flag and a customer string.
 */
namespace TroubleShooter.Core
{
    public static class Archive
    {
        public static bool UPLOAD = true;
        public static string CUSTOMER = string.Empty;
    }
}
