/*
 * Builds the finish page's warning text on UpdateView: the generator's product model is read from
 * WizardStatics, the failed tasks' messages are joined one per line, and the Warnings setter
 * raises a change notification so the bound view refreshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANDETRO.Common.WPF.MVVM;
using TroubleShooter.Core;

namespace TroubleShooter.UI
{
    /// <summary>
    /// The finish page's warnings: the messages of the tasks that failed in the run.
    /// </summary>
    public class SuccessFinishPageViewModel : SimpleViewModelBase
    {
        private string warnings = string.Empty;

        public string Warnings
        {
            get { return this.warnings; }
            set
            {
                this.warnings = value;
                OnPropertyChanged("Warnings");
            }
        }

        public void UpdateView()
        {
            ProductModel model = WizardStatics.GENERATOR.ProductModel;
            IEnumerable<BaseTask> tasks = model.Actions.Cast<BaseTask>().Concat(model.EventLogs).Concat(model.ExternalProcesses).Concat(model.FileCopyProcesses);
            // When no task failed, the join gives an empty string, the same as the initial value.
            this.Warnings = string.Join(Environment.NewLine, tasks.Where(t => t.Status == TASK_STATUS.Failed).Select(t => t.Message));
        }
    }
}
