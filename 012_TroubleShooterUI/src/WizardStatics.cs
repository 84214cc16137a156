/*
 * Holds the wizard's shared state: the navigator view model, one generator, customer data, the
 * current progress label and the page flow model. Pages call EvaluateEvent and then GetNextPage as
 * they are reached. EvaluateEvent fires the generator action configured for the current flow
 * entry, and GetNextPage builds the next page type by name. Each call moves its own counter
 * forward by one.
 */
using System;
using System.Collections.Generic;
using LANDETRO.Common.WPF.Navigation;
using TroubleShooter.UI.Pages;
using System.Threading;
using TroubleShooter.Core;

namespace TroubleShooter.UI
{
    public class WizardUIModel
    {
        public List<WizardPage> WizardFlow { get; set; }
    }

    public class WizardPage
    {
        public string PageType { get; set; }
        public int Event { get; set; }
    }

    public static class WizardStatics
    {
        public const string MAINREGION = "MainRegion";

        /// <summary>
        /// Set elsewhere; every page reads it to add entries and disable navigation.
        /// </summary>
        public static NavigationViewModel MAINREGION_VM;
                
        public static Generator GENERATOR = new Generator();

        public static CustomerData CUSTOMER = null;     

        public static string PROGRESSBAR_LABEL = string.Empty;

        public static WizardUIModel UI_MODEL = null;

        /// <summary>
        /// Flow index whose event EvaluateEvent runs next; it rises by one per call.
        /// </summary>
        private static int PAGE_INDEX = 0;

        /// <summary>
        /// Flow index of the page GetNextPage creates next; it advances separately from PAGE_INDEX.
        /// </summary>
        private static int NEXT_PAGE_INDEX = 0;

        internal static INavigateable GetNextPage()
        {                            
            // PageType is a type name resolved at run time, and Activator.CreateInstance needs a
            // public parameterless constructor.
            Type wizardPageType = Type.GetType(WizardStatics.UI_MODEL.WizardFlow[NEXT_PAGE_INDEX].PageType);
            INavigateable inavigatablePage = (INavigateable)Activator.CreateInstance(wizardPageType);

            NEXT_PAGE_INDEX++;
            return inavigatablePage;
        }      

        internal static void EvaluateEvent()
        {
            int wizardEvent = UI_MODEL.WizardFlow[PAGE_INDEX].Event;

            // Values below zero mean no event for this step; any other value not matching Init or
            // Generate also does nothing.
            if (wizardEvent > -1)
            {
                if ((WizardEvent)wizardEvent == WizardEvent.Init)
                {
                    GENERATOR.Init();
                }
                else if ((WizardEvent)wizardEvent == WizardEvent.Generate)
                {
                    TriggerGenerator();
                }
            }

            // Advances whether or not an event fired, so each page arrival consumes exactly one
            // flow entry.
            PAGE_INDEX++;
        }

        private static void TriggerGenerator()
        {
            try
            {                
                // Launches only from the NEW status; the run itself goes to its own thread so the
                // UI thread is not held.
                if (Statics.GLOBAL_STATUS == STATUS.NEW)
                {
                    Thread createArchiveThread = new Thread(new ThreadStart(LaunchGenerator));
                    createArchiveThread.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Failure when triggering generator: {0}", ex));
            }

        }

        private static void LaunchGenerator()
        {
            try
            {
                GENERATOR.Launch();
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Failure when launching generator: {0}", ex));
            }
        }       
    }
}
