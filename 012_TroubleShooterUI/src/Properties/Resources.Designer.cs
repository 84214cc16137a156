namespace TroubleShooter.UI.Properties
{
    /// <summary>
    /// The wizard's texts, read from Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("TroubleShooter.UI.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        internal static string CaseDescEmptyToolTip
        {
            get { return ResourceManager.GetString("CaseDescEmptyToolTip"); }
        }

        internal static string CaseDescToolTip
        {
            get { return ResourceManager.GetString("CaseDescToolTip"); }
        }

        internal static string CaseNoInvalidToolTip
        {
            get { return ResourceManager.GetString("CaseNoInvalidToolTip"); }
        }

        internal static string CaseNoToolTip
        {
            get { return ResourceManager.GetString("CaseNoToolTip"); }
        }

        internal static string EmailEmptyToolTip
        {
            get { return ResourceManager.GetString("EmailEmptyToolTip"); }
        }

        internal static string EmailInvalidToolTip
        {
            get { return ResourceManager.GetString("EmailInvalidToolTip"); }
        }

        internal static string EmailToolTip
        {
            get { return ResourceManager.GetString("EmailToolTip"); }
        }

        internal static string LastNameEmtptyToolTip
        {
            get { return ResourceManager.GetString("LastNameEmtptyToolTip"); }
        }

        internal static string LastNameToolTip
        {
            get { return ResourceManager.GetString("LastNameToolTip"); }
        }

        internal static string ProgessBar_Cancelling
        {
            get { return ResourceManager.GetString("ProgessBar_Cancelling"); }
        }

        internal static string ProgessBar_Completed
        {
            get { return ResourceManager.GetString("ProgessBar_Completed"); }
        }

        internal static string ProgessBar_Compressing
        {
            get { return ResourceManager.GetString("ProgessBar_Compressing"); }
        }

        internal static string ProgessBar_ExecutingTasks
        {
            get { return ResourceManager.GetString("ProgessBar_ExecutingTasks"); }
        }

        internal static string ProgessBar_Uploading
        {
            get { return ResourceManager.GetString("ProgessBar_Uploading"); }
        }
    }
}
