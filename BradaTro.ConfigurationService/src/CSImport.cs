namespace BradaTro.ConfigurationService.Base
{
    /// <summary>
    /// The users exported by the configuration service, looked up by guid.
    /// </summary>
    public class CSImport
    {
        public ImportUser[] Users { get; private set; }

        public CSImport(ImportUser[] users)
        {
            Users = users;
        }

        /// <summary>
        /// Null when the configuration service does not know the user.
        /// </summary>
        public bool? IsUserAssignedDefaultSettings(string userGuid)
        {
            ImportUser user = Users == null ? null : System.Array.Find(Users, u => u.Guid == userGuid);
            return user == null ? (bool?)null : user.DefaultSettings;
        }
    }
}
