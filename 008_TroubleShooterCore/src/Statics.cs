/*
 * Holds one process-wide status value in a public static field.
 */
namespace TroubleShooter.Core
{
    public static class Statics
    {
        public static STATUS GLOBAL_STATUS;
    }
}
