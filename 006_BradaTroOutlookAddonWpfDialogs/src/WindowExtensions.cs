using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using BradaTro.Outlook.Addon.Core;

namespace BradaTro.Outlook.Addon.WpfDialogs
{
    /// <summary>
    /// Extensions for Window
    /// </summary>
    public static class WindowExtensions
    {
        const string traceCat = Constants.DefaultTraceCategory + ".Dialogs";

        /// <summary>
        /// Localizes a window according to the current UI localization. This will set the window's flow direction for RTL languages.
        /// </summary>
        /// <param name="window"></param>
        public static void Localize(this Window window)
        {
            // Failures are only traced, so the window still opens with its default language and
            // left-to-right flow.
            try
            {
                // Language follows CurrentCulture, the formatting culture, while flow direction
                // follows CurrentUICulture. The two can differ.
                XmlLanguage xamlLanguage = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
                bool isRTL = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
                FlowDirection flowDirection = isRTL ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

                window.Language = xamlLanguage;
                window.FlowDirection = flowDirection;
            }
            catch (Exception ex)
            {
                // Don't want this routine to interrupt the operation...
                Trace.WriteLine("Error localizing dialog window." + Environment.NewLine + ex, traceCat);
            }
        }
    }
}
