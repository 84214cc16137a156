namespace TroubleShooter.Core
{
    /// <summary>
    /// Declares constants of the German language.
    /// </summary>
    public static class German
    {

        /// <summary>
        /// Declares a culture value equal to "de-DE"
        /// </summary>
        public const string CULTURE = "de-DE";

        /// <summary>
        /// Declares a culture value equal to "DE"
        /// </summary>
        public const string SHORT_CAPS = "DE";

        /// <summary>
        /// Declares a culture value equal to "de"
        /// </summary>
        public const string SHORT_SMALL = "de";

        /// <summary>
        /// Declares a culture value equal to "german"
        /// </summary>
        public const string FULL_NAME = "german";

        /// <summary>
        /// Declares a culture value equal to "1031"
        /// </summary>
        public const string LCID = "1031";
    }
}
