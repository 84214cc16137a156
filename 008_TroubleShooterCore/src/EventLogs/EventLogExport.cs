/*
 * Exports one configured event log into the product's collection folder as plain text: a header
 * with the log name, then one block per recent entry. Generator's Launch calls Execute once per
 * enabled event-log task. The outcome goes into the task's Status and Message; exceptions are
 * caught and never passed back to the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TroubleShooter.Core.Properties;

namespace TroubleShooter.Core.EventLogs
{
    /// <summary>
    /// Writes the entries of the named event log from the last FilterPeriodDays days to the task's file.
    /// </summary>
    public class EventLogExport : IEventLog
    {
        public void Execute(ProductModel model, EventLog eventLogs, CancellationToken ct)
        {
            Log.Info(string.Format("Event log {0} starting <<<", eventLogs.LogName));
            try
            {
                // A blank Folder writes straight into TargetFolder; for example, Folder "Logs"
                // gives TargetFolder\Logs.
                string folder = string.IsNullOrWhiteSpace(eventLogs.Folder) ? model.TargetFolder : Path.Combine(model.TargetFolder, eventLogs.Folder);
                // This does nothing when the folder already exists, so a rerun into the same
                // target does not fail.
                Directory.CreateDirectory(folder);
                // For example, FilterPeriodDays 7 keeps entries from the last seven days by local
                // time.
                DateTime since = DateTime.Now.AddDays(-eventLogs.FilterPeriodDays);
                using (var log = new System.Diagnostics.EventLog(eventLogs.LogName))
                using (var sw = new StreamWriter(Path.Combine(folder, eventLogs.File)))
                {
                    sw.WriteLine(StringExt.Separator);
                    sw.WriteLine(eventLogs.LogName);
                    sw.WriteLine(StringExt.Separator);
                    foreach (EventLogEntry entry in log.Entries)
                    {
                        // Cancellation is checked once per entry, so a cancel leaves a partly
                        // written file.
                        ct.ThrowIfCancellationRequested();
                        // Older entries are skipped rather than ending the loop, so every entry is
                        // read.
                        if (entry.TimeWritten >= since)
                        {
                            sw.WriteLine(StringExt.InfoLine("Time", entry.TimeWritten));
                            sw.WriteLine(StringExt.InfoLine("Type", entry.EntryType));
                            sw.WriteLine(StringExt.InfoLine("Source", entry.Source));
                            sw.WriteLine(StringExt.InfoLine("Event Id", entry.InstanceId));
                            sw.WriteLine(StringExt.InfoLine("Message", entry.Message));
                            sw.WriteLine();
                        }
                    }
                }

                Log.Info("Event log marked as Done >>>");
                // This is reached only after both the log and the writer are disposed, so Done
                // means the file is complete.
                eventLogs.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                eventLogs.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                eventLogs.Message = string.Format(Resources.Msg_EventLog, Resources.Name_EventLog, eventLogs.LogName);
                eventLogs.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Event log failed with error: {0}", e));
            }
        }
    }
}
