namespace TroubleShooter.Core
{
    /// <summary>
    /// Declares constants of the Spanish language.
    /// </summary>
    public static class Spanish
    {

        /// <summary>
        /// Declares a culture value equal to "es-ES"
        /// </summary>
        public const string CULTURE = "es-ES";

        /// <summary>
        /// Declares a culture value equal to "ES"
        /// </summary>
        public const string SHORT_CAPS = "ES";

        /// <summary>
        /// Declares a culture value equal to "es"
        /// </summary>
        public const string SHORT_SMALL = "es";

        /// <summary>
        /// Declares a culture value equal to "spanish"
        /// </summary>
        public const string FULL_NAME = "spanish";

        /// <summary>
        /// Declares a culture value equal to "1034"
        /// </summary>
        public const string LCID = "1034";
    }
}
