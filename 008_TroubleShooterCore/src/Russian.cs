namespace TroubleShooter.Core
{
    /// <summary>
    /// Declares constants of the Russian language.
    /// </summary>
    public static class Russian
    {

        /// <summary>
        /// Declares a culture value equal to "ru-RU"
        /// </summary>
        public const string CULTURE = "ru-RU";

        /// <summary>
        /// Declares a culture value equal to "RU"
        /// </summary>
        public const string SHORT_CAPS = "RU";

        /// <summary>
        /// Declares a culture value equal to "ru"
        /// </summary>
        public const string SHORT_SMALL = "ru";

        /// <summary>
        /// Declares a culture value equal to "russian"
        /// </summary>
        public const string FULL_NAME = "russian";

        /// <summary>
        /// Declares a culture value equal to "1049"
        /// </summary>
        public const string LCID = "1049";
    }
}
