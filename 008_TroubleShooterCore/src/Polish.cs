namespace TroubleShooter.Core
{
    /// <summary>
    /// Declares constants of the Polish language.
    /// </summary>
    public static class Polish
    {

        /// <summary>
        /// Declares a culture value equal to "pl-PL"
        /// </summary>
        public const string CULTURE = "pl-PL";

        /// <summary>
        /// Declares a culture value equal to "PL"
        /// </summary>
        public const string SHORT_CAPS = "PL";

        /// <summary>
        /// Declares a culture value equal to "pl"
        /// </summary>
        public const string SHORT_SMALL = "pl";

        /// <summary>
        /// Declares a culture value equal to "polish"
        /// </summary>
        public const string FULL_NAME = "polish";

        /// <summary>
        /// Declares a culture value equal to "1045"
        /// </summary>
        public const string LCID = "1045";
    }
}
