namespace BradaTro.Outlook.Addon.WpfDialogs
{
    /// <summary>
    /// One slot of the select files dialog; an empty Path means the slot is unused.
    /// </summary>
    public class FilePath
    {
        public string Path { get; set; }
    }
}
