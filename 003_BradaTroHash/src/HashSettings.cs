/*
 * Wraps an integer bit mask that picks which message parts feed a hash, and checks that the mask
 * picks at least three of them.
 */
namespace BradaTro.Hash
{
    using System;

    public class HashSettings
    {
        /// <summary>
        /// Each member is a distinct power of two so members combine with bitwise OR; StripBody and
        /// CaseSensitive are not counted by Check.
        /// </summary>
        [Flags]
        public enum SettingValues
        {
            Subject = 1,
            AttachmentsCount = 2,
            AttachmentsSize = 4,
            SentDate = 8,
            Recipients = 16,
            Body = 32,
            StripBody = 64,
            CaseSensitive = 128,
        }

        #region Constructors (1)

        /// <summary>
        /// Stores the value as given with no validation; Check has to be called separately.
        /// </summary>
        public HashSettings(int hashSettingValue)
        {
            SettingValue = hashSettingValue;
        }

        #endregion Constructors (1)

        #region Properties (1)

        public int SettingValue { get; set; }

        #endregion Properties (1)

        #region Methods (1)

        /// <summary>
        /// Counts six flags, skipping StripBody and CaseSensitive, and throws below three, so it
        /// never returns false; 1|2|64 = 67 counts two and throws, while 1|2|4 = 7 passes.
        /// </summary>
        public bool Check()
        {
            var count = 0;
            if ((SettingValue & (int)SettingValues.SentDate) == (int)SettingValues.SentDate)
            {
                count++;
            }

            if ((SettingValue & (int)SettingValues.Subject) == (int)SettingValues.Subject)
            {
                count++;
            }

            if ((SettingValue & (int)SettingValues.Recipients) == (int)SettingValues.Recipients)
            {
                count++;
            }

            if ((SettingValue & (int)SettingValues.AttachmentsCount) == (int)SettingValues.AttachmentsCount)
            {
                count++;
            }

            if ((SettingValue & (int)SettingValues.AttachmentsSize) == (int)SettingValues.AttachmentsSize)
            {
                count++;
            }

            if ((SettingValue & (int)SettingValues.Body) == (int)SettingValues.Body)
            {
                count++;
            }

            if (count < 3)
            {
                throw new ApplicationException("Less than 3 criteria for hash found.");
            }

            return true;
        }

        #endregion Methods (1)
    }
}
