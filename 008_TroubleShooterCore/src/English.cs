namespace TroubleShooter.Core
{
    /// <summary>
    /// Declares constants of the English language.
    /// </summary>
    public static class English
    {

        /// <summary>
        /// Declares a culture value equal to "en-US"
        /// </summary>
        public const string CULTURE = "en-US";

        /// <summary>
        /// Declares a culture value equal to "EN"
        /// </summary>
        public const string SHORT_CAPS = "EN";

        /// <summary>
        /// Declares a culture value equal to "en"
        /// </summary>
        public const string SHORT_SMALL = "en";

        /// <summary>
        /// Declares a culture value equal to "english"
        /// </summary>
        public const string FULL_NAME = "english";
        
        /// <summary>
        /// Declares a culture value equal to "1033"
        /// </summary>
        public const string LCID = "1033";
    }
}
