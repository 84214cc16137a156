/*
 * Undoes earlier archiving so items can be archived again. A filter selects items whose archived
 * flag property is 1, and DoAction clears both archive user properties on each match and saves it.
 * The manager starts this run and blocks on FinishWaitHandle, which SetLocalCompletion sets after
 * saving CompletedReImport. Server completion also zeroes the imported and processed counts,
 * matching the local count the manager zeroed before starting.
 */
using BradaTro.Archiving.Core.Common;
using BradaTro.Web.Services.Base;
using Redemption;
using System;
using System.Linq;
using System.Text;

namespace BradaTro.Outlook.Addon.Core
{
    public class ArchiveAssistantReImport : ArchiveAssistantBase
    {
        /// <summary>
        /// Created unsignaled; once Set it stays signaled. Each CreateInstance makes a new handle,
        /// so only the instance the manager waits on releases it.
        /// </summary>
        public System.Threading.ManualResetEvent FinishWaitHandle = new System.Threading.ManualResetEvent(false);

        protected ArchiveAssistantReImport(ArchivingCoordinator archivingCoordinator, ArchiveAssistantManager archiveAssistantManager) : 
            base(archivingCoordinator, archiveAssistantManager)
        {
            
        }

        public static ArchiveAssistantReImport CreateInstance(ArchivingCoordinator archivingCoordinator, ArchiveAssistantManager archiveAssistantManager)
        {
            ArchiveAssistantReImport archiveAssistant = new ArchiveAssistantReImport(archivingCoordinator, archiveAssistantManager);
            
            archiveAssistant.Initialize();

            return archiveAssistant;
        }

        protected override void SetLocalCompletion()
        {
            Properties.Settings.Default.ArchiveAssistantState = ArchiveAssistantState.CompletedReImport;
            Properties.Settings.Default.Save();
            FinishWaitHandle.Set();
        }

        protected override void SetServerCompletion(BradaTro.Web.Services.Base.User userStatus)
        {
            userStatus.TotalImported = // Need to reset since already done
                0;
            // Together with TotalImported, the processed mailbox count goes back to zero on the
            // server.
            userStatus.ProcessedMbxs = 0;
            userStatus.CurrentStatus = BradaTro.Web.Services.Base.User.ArchiveStatus.CompletedReImport;

            StatusCoordinator.Instance.UpdateStatus(userStatus);
        }

        protected override void SetServerStartStatus(ArchiveAssistantInitData initData,
            BradaTro.Web.Services.Base.User userStatus)
        {
            userStatus.CurrentStatus = BradaTro.Web.Services.Base.User.ArchiveStatus.InProgressReImport;
            StatusCoordinator.Instance.UpdateStatus(userStatus);
        }


        /// <summary>
        /// Builds the query text: the archived-flag condition first, then a message class condition
        /// chosen by the archiving mode, with date limits only when both bounds are given.
        /// </summary>
        public override string GenerateFilter(bool disableProperties = false)
        {
            StringBuilder filter = new StringBuilder(string.Format("SELECT ReceivedTime, Size, EntryId, MessageClass FROM Folder WHERE \"{0}\" = 1 ",
                LANDETROPropertyNames.LANDETROArchived));

            // The appointment pattern matches classes starting with the appointment value. The
            // mail pattern matches classes containing the mail value anywhere, or starting with
            // the document or meeting value.
            string appPattern = string.Format(" MESSAGECLASS LIKE '{0}%'", BradaTro.Web.Services.Base.ScanEmailsCriteria.MessageClass.Appointments);
            string mailPattern = string.Format(" (MESSAGECLASS LIKE '%{0}%' OR MESSAGECLASS LIKE '{1}%' OR MESSAGECLASS LIKE '{2}%')",
                BradaTro.Web.Services.Base.ScanEmailsCriteria.MessageClass.Mails,
                BradaTro.Web.Services.Base.ScanEmailsCriteria.MessageClass.Documents,
                BradaTro.Web.Services.Base.ScanEmailsCriteria.MessageClass.Meetingitems);

            #region specified dates

            bool noDatesSpecified = false; // default to false in all cases !!important
            DateTime? minDate = this.initData.ImportSettings.EmailSettings.MinEmailDate;
            DateTime? maxDate = this.initData.ImportSettings.EmailSettings.MaxEmailDate;

            // Do this first, then below we override based on each case
            if (!minDate.HasValue || !maxDate.HasValue)
            {
                // A single missing bound drops the date limits entirely; both bounds must be set.
                noDatesSpecified = true;
            }
            #endregion

            // Example: EmailsOnly with no dates appends AND (mail pattern). All with both dates
            // limits mail items on the received-time field and appointments on the start field. A
            // mode matching no case leaves only the archived-flag condition, which selects every
            // archived item.
            switch ((ArchiveAssistant_ArchivingMode)this.initData.ImportSettings.ArchivingMode)
            {
                case ArchiveAssistant_ArchivingMode.All:
                    if (noDatesSpecified) // simple case
                    {
                        filter.Append(string.Format(" AND ({0} OR {1})", mailPattern, appPattern));
                    }
                    else
                    {
                        filter.Append(string.Format(" AND (({0} AND {1}) OR ({2} AND {3})) ", mailPattern,
                            GenerateWhereClauseWithDateRestriction(constants.Field_ReceivedTime),
                        appPattern, GenerateWhereClauseWithDateRestriction(constants.Field_Start)));
                    }
                    break;
                case ArchiveAssistant_ArchivingMode.CalendarItemsOnly:
                    if (noDatesSpecified) // simple case
                    {
                        filter.Append(string.Format(" AND ({0})", appPattern));
                    }
                    else
                    {
                        filter.Append(string.Format(" AND ({0} AND {1})", appPattern,
                            GenerateWhereClauseWithDateRestriction(constants.Field_Start)));
                    }
                    break;
                case ArchiveAssistant_ArchivingMode.EmailsOnly:
                    if (noDatesSpecified) // simple case
                    {
                        filter.Append(string.Format(" AND ({0})", mailPattern));
                    }
                    else
                    {
                        filter.Append(string.Format(" AND ({0} AND {1})", mailPattern,
                          GenerateWhereClauseWithDateRestriction(constants.Field_ReceivedTime)));
                    }
                    break;
            }

            return filter.ToString();
        }
        /// <summary>
        /// Handles every matching item in turn: the thread sleeps for the registry delay, the
        /// archived-on and archived properties are set to null where present, and the item is saved
        /// once after both.
        /// </summary>
        protected override void DoAction(RDOItems items)
        {
            try
            {

                // .Value throws when the registry holds no delay; the catch below traces and
                // rethrows that exception.
                int delayValue = RegistryReader.Current.DelayValue.Value;
                System.Diagnostics.Trace.WriteLine(string.Format("Delay Value found for email restriction [{0}]", delayValue), traceCat);

                RedemptionExtensions.FindAll(items, GenerateFilter(), (mail =>
                {
                    System.Threading.Thread.Sleep(delayValue);
                    System.Diagnostics.Trace.WriteLine(string.Format("  Resetting email [{0}]", mail.Subject), traceCat);
                    MarshalHelper.UsingComObject(mail.UserProperties, props =>
                    {
                        props.UsingProperty(LANDETROPropertyNames.LANDETROArchivedOn, archivedOnProp =>
                        {
                            if (archivedOnProp != null)
                            {
                                archivedOnProp.Value = null;
                            }
                        });
                        props.UsingProperty(LANDETROPropertyNames.LANDETROArchived, archivedProp =>
                        {
                            if (archivedProp != null)
                            {
                                archivedProp.Value = null;
                            }
                        });
                        // One save per item, after both properties have been cleared.
                        mail.Save();
                    });
                }));
            }
            catch (Exception ex)
            {
                // An error whose message contains the unknown landetro property text is swallowed,
                // so DoAction returns normally. The match is case sensitive. Every other error is
                // traced and rethrown with its stack intact.
                if (!ex.Message.Contains("Unknown property name: landetro"))
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("Error: failed with: {0}", ex.ToString()), traceCat);
                    throw;
                }
            }
        
        }

    }
}
