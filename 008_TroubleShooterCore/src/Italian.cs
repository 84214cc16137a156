namespace TroubleShooter.Core
{
    /// <summary>
    /// Declares constants of the Italian language.
    /// </summary>
    public static class Italian
    {

        /// <summary>
        /// Declares a culture value equal to "it-IT"
        /// </summary>
        public const string CULTURE = "it-IT";

        /// <summary>
        /// Declares a culture value equal to "IT"
        /// </summary>
        public const string SHORT_CAPS = "IT";

        /// <summary>
        /// Declares a culture value equal to "it"
        /// </summary>
        public const string SHORT_SMALL = "it";

        /// <summary>
        /// Declares a culture value equal to "italian"
        /// </summary>
        public const string FULL_NAME = "italian";

        /// <summary>
        /// Declares a culture value equal to "1040"
        /// </summary>
        public const string LCID = "1040";
    }
}
