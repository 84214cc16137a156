using System;

namespace TroubleShooter.Core.Actions
{
    /// <summary>
    /// An action task: ActionType names the IAction class in this namespace that writes File.
    /// </summary>
    [Serializable()]
    public class Action : BaseTask
    {
        public string ActionType { get; set; }
        public string File { get; set; }
        public string Folder { get; set; }
    }
}
