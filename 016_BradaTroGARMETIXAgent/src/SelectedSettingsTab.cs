namespace BradaTro.GARMETIX.Agent
{
    /// <summary>
    /// The tab AgentSettings opens on; the value is the tab's index.
    /// </summary>
    public enum SelectedSettingsTab
    {
        Configuration
    }
}
