/*
 * Applies a local deletion policy to every item whose "LANDETRO Archived" property equals 1.
 * Depending on the policy, it deletes the item at once, stamps "LANDETRO Delete On" as the archive
 * date plus a number of days, or clears that stamp. Separate email and calendar policies live in
 * static properties, set by the constructor and by CreateInstance. Start runs
 * ProcessFlagsRetroactively synchronously in an RDO session. That method finishes a started
 * ProcessDeletion, saves Running to user settings, walks the stores, then saves Updated and goes
 * Idle unless stopped. ProcessDeletion.Start reads this saved state. The static helpers add user
 * properties to a mail item and save it.
 */
using Redemption;
using System;
using System.Linq;
using System.Diagnostics;
using BradaTro.Outlook.Addon.Core;
using System.Threading;
using Microsoft.Office.Interop.Outlook;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Provides a singleton that processes delete flag updates
    /// </summary>
    public class UpdateFlags : Maintenance
    {
        /// <summary>
        /// Singleton slot returned by GetInstance and checked by CreateInstance.
        /// </summary>
        static UpdateFlags INSTANCE = null;
        /// <summary>
        /// Static, so every instance and DoAction call reads the latest policies assigned.
        /// </summary>
        public static LocalDeletionPolicy LocalDeletionPolicyEmails { get; set; }
        public static LocalDeletionPolicy LocalDeletionPolicyCalendar { get; set; }

        public static UpdateFlags GetInstance()
        {
            return INSTANCE;
        }

        /// <summary>
        /// With an existing instance, it swaps in the new policies and, if the saved state is
        /// Updated, stops that instance before returning it; otherwise it constructs a new one with
        /// the given policies.
        /// </summary>
        public static UpdateFlags CreateInstance(LocalDeletionPolicy newPolicyEmails, LocalDeletionPolicy newPolicyCalendar)
        {
            if (INSTANCE != null)
            {
                LocalDeletionPolicyEmails = newPolicyEmails;
                LocalDeletionPolicyCalendar = newPolicyCalendar;

                if (Properties.Settings.Default.UpdateFlagsState == UpdateFlagsState.Updated)
                {
                    INSTANCE.Stop();
                }

                return INSTANCE;
            }
            else
            {
                return new UpdateFlags(newPolicyEmails, newPolicyCalendar);
            }
        }

        /// <summary>
        /// The whole pass runs on the calling thread while holding the lock on this instance.
        /// </summary>
        public void Start(ArchivingCoordinator archivingCoordinator)
        {
            Application application = archivingCoordinator.OutlookApplication;
            lock(this)
            {
                application.UsingRdoSession(ProcessFlagsRetroactively);
            }
        }


        private UpdateFlags(LocalDeletionPolicy newPolicyEmails, LocalDeletionPolicy newPolicyCalendar)
        {
            LocalDeletionPolicyEmails = newPolicyEmails;
            LocalDeletionPolicyCalendar = newPolicyCalendar;
        }

        private void ProcessFlagsRetroactively(RDOSession rdoSession)
        {
            try
            {
                ProcessDeletion processDeletion = ProcessDeletion.GetInstance();
                // A started ProcessDeletion is finished before flags are rewritten.
                if (processDeletion != null && processDeletion.CurrentState == ProcessState.Started)
                {
                    processDeletion.Finish();
                }

                // Running is saved before any work; it is replaced by Updated only when a pass
                // completes without being stopped or throwing here.
                UpdateStateFlag(UpdateFlagsState.Running);
                this.CurrentState = ProcessState.Started;

                rdoSession.Stores.UsingComObject(IterateStores);


                // A stopped pass signals both handles and leaves the saved state at Running.
                if (CurrentState == ProcessState.Stopped)
                {
                    this.stopWaitHandle.Set();
                    this.finishedWaitHandle.Set();
                }
                else
                {
                    finishedWaitHandle.Set();
                    UpdateStateFlag(UpdateFlagsState.Updated);

                    this.CurrentState = ProcessState.Idle;
                }
            }
            catch (System.Exception e)
            {
                stopWaitHandle.Set();
                finishedWaitHandle.Set();
                Trace.WriteLine(string.Format("Error: ProcessFlagsRetroactively failed with {0}", e.Message), traceCat);
            }
        }

        /// <summary>
        /// Saves immediately, so the state survives a restart and is seen by ProcessDeletion.Start.
        /// </summary>
        private void UpdateStateFlag(UpdateFlagsState state)
        {
            Properties.Settings.Default.UpdateFlagsState = state;
            Properties.Settings.Default.Save();
        }

        protected override void DoAction(RDOItems items)
        {
            try
            {
                //restrict items to those with the archived property set to true
                string filter = string.Format("SELECT \"{0}\", \"{1}\", MessageClass FROM Folder WHERE \"{2}\" = 1 ",
                                                    "LANDETRO Archived On",
                                                    "LANDETRO Delete On",
                                                    "LANDETRO Archived");

                //50 milliseconds is the maximum value to just pause without visible impact to UI operation;
                int delayValue = RegistryReader.Current.DelayValue.Value;
                Trace.WriteLine(string.Format("Delay Value found for email restriction [{0}]", delayValue), traceCat);

                //Skip items in Outlook that are a custom Outlook Form or what not. 
                //Things that are not really supported, but exist. (See WEB-12934)
                LocalDeletionPolicy currentDeletionPolicy;

                // The restriction selects Archived On, Delete On and MessageClass for items whose
                // Archived property equals 1.
                items.FindAll(filter,
                    mail =>
                    {
                        // Pauses delayValue ms before each item.
                        Thread.Sleep(delayValue);

                        // Items without a message class are skipped unchanged.
                        if (String.IsNullOrEmpty(mail.MessageClass))
                        {
                            return;
                        }

                        // Appointments use the calendar policy, and any appointment whose
                        // RecurrenceState is not olApptNotRecurring is skipped entirely;
                        // everything else uses the email policy.
                        if (MessageClassHelper.IsAppointment(mail.MessageClass, true))
                        {
                            currentDeletionPolicy = UpdateFlags.LocalDeletionPolicyCalendar;
                            var appointment = mail as RDOAppointmentItem;
                            if (appointment != null && appointment.RecurrenceState != rdoRecurrenceState.olApptNotRecurring)
                            {
                                Trace.WriteLine(
                                    $"Email with subject \"{mail.Subject}\" not flagged for deletion since its a recurring item",
                                    "Outlook.Addon.Deletes");
                                return;
                            }
                        }
                        else
                        {
                            currentDeletionPolicy = UpdateFlags.LocalDeletionPolicyEmails;
                        }

                        // A policy value outside these three cases leaves the item unchanged.
                        switch (currentDeletionPolicy.DeletionPolicy)
                        {
                            case DeletionPolicies.DeleteImmediately:
                                Trace.WriteLine(
                                    $"Email with subject {mail.Subject} deleted", "Outlook.Addon.Deletes");
                                // Deletes now through ProcessDeletion.DeleteMailItem, with its
                                // fallback delete modes.
                                ProcessDeletion.DeleteMailItem(mail);
                                break;


                            case DeletionPolicies.DeleteAfterDays:
                                Trace.WriteLine(
                                    $"Email with subject {mail.Subject} updated with delete after days",
                                    "Outlook.Addon.Maintenance");
                                // Delete On becomes Archived On plus DeleteAfter days; for
                                // example, archived at 10:00 with DeleteAfter 30 gives 10:00
                                // thirty days later, after which the ProcessDeletion restriction
                                // matches the item.
                                mail.UserProperties.UsingComObject(props =>
                                {
                                    props.UsingProperty("LANDETRO Archived On", archivedOnProperty =>
                                    {
                                        if (archivedOnProperty != null)
                                        {
                                            DateTime archivedOn = archivedOnProperty.Value;
                                            props.UsingProperty("LANDETRO Delete On", deleteOnProperty =>
                                            {
                                                // A missing Delete On is created through
                                                // SetDateTimeUserProperty; an existing one is
                                                // overwritten and saved, so each pass recomputes the
                                                // date from the current policy.
                                                if (deleteOnProperty == null)
                                                {
                                                    UpdateFlags.SetDateTimeUserProperty("LANDETRO Delete On",
                                                                                        archivedOn.AddDays(
                                                                                            currentDeletionPolicy
                                                                                                .DeleteAfter),
                                                                                        mail);
                                                }
                                                else
                                                {
                                                    deleteOnProperty.Value =
                                                        archivedOn.AddDays(currentDeletionPolicy.DeleteAfter);
                                                    mail.Save();
                                                }
                                            });
                                        }
                                        else
                                        {
                                            // Without an Archived On value, the item is only
                                            // traced and left unchanged.
                                            Trace.WriteLine(
                                                string.Format("Could not locate {0} field", "LANDETRO Archived On"),
                                                "Outlook.Addon.Maintenance");
                                        }
                                    });
                                });
                                break;

                            case DeletionPolicies.DeleteNever:
                                Trace.WriteLine(
                                    $"Email with subject {mail.Subject} updated with never delete option",
                                    "Outlook.Addon.Maintenance");
                                mail.UserProperties.UsingComObject(props =>
                                {
                                    props.UsingProperty("LANDETRO Delete On", deleteOnProperty =>
                                    {
                                        // Clearing the value to null keeps the item out of
                                        // ProcessDeletion's restriction, which requires Delete On
                                        // IS NOT NULL.
                                        if (deleteOnProperty != null)
                                        {
                                            deleteOnProperty.Value = null;
                                            mail.Save();
                                        }
                                    });
                                });
                                break;
                        }

                    });
            }
            //This is only expected, and happens with the softdelete (reversible) option;
            //It just means that no email updated with delete flag, and then none can be deleted;
            catch (ArgumentException e)
            {
                // An ArgumentException whose message contains "Unknown property name" is ignored
                // silently; other ArgumentExceptions are traced.
                if (!e.Message.Contains("Unknown property name"))
                {
                    Trace.WriteLine(string.Format("Error: Update Flags failed with {0}", e.Message), traceCat);
                }
            }
            //for some other reason (that's not by design), might as well log it, but not kill the service
            catch (System.Exception e)
            {
                // Any other error is traced and swallowed, so ProcessFlagsRetroactively still goes
                // on to save Updated.
                Trace.WriteLine(string.Format("Error: Update Flags failed with {0}", e.Message), traceCat);
            }

        }

        /// <summary>
        /// Sets the UserProperty. If not exist, then it will add. 
        /// </summary>
        /// <param name="typeDesc">Property name</param>
        /// <param name="value">Property value</param>
        /// <param name="mailItem">RedemptionEmail</param>
        public static void SetDateTimeUserProperty(string typeDesc, DateTime? value, RDOMail mailItem)
        {
            // Adds the named property as olDateTime, marks it not printable, assigns the value
            // (null allowed) and saves the mail item.
            mailItem.UserProperties.UsingComObject(userProperties =>
            {
                RDOUserProperty rdoProp = userProperties.Add(typeDesc,
                                                             rdoUserPropertyType.olDateTime);

                rdoProp.UsingComObject(() =>
                {
                    rdoProp.Printable = false;
                    rdoProp.Value = value;
                    mailItem.Save();
                });
            });
        }


        /// <summary>
        ///  Adds the archived yes/no field to the item and sets it. 
        /// </summary>
        /// <param name="typeDesc">Field Name</param>
        /// <param name="value">Field value</param>
        /// <param name="mailItem">RedemptionEmail</param>
        public static void SetArchivedUserProperty(string typeDesc, bool value, RDOMail mailItem)
        {
            mailItem.UserProperties.UsingComObject(userProperties =>
            {
                // Adds the named property as olYesNo, marks it not printable, assigns true and
                // saves the mail item.
                RDOUserProperty rdoProp = userProperties.Add(typeDesc,
                                                             rdoUserPropertyType.olYesNo, true, 3);

                rdoProp.UsingComObject(() =>
                {
                    rdoProp.Printable = false;
                    rdoProp.Value = true;
                    mailItem.Save();
                });
            });
        }
    }
}
