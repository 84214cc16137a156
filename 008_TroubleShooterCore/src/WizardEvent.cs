namespace TroubleShooter.Core
{
    /// <summary>
    /// The generator step a wizard page starts; the flow file gives it as a number.
    /// </summary>
    public enum WizardEvent
    {
        Init = 0,
        Generate = 1
    }
}
