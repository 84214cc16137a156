/*
 * Adds a confirm step to DialogWindow. Subclasses call OnAffirmed when the user confirms, which
 * raises Affirmed. LaunchAffirmDialog hands the owner, this window and a launch callback to
 * AffirmDialogHelper and returns its bool.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using BradaTro.Outlook.Addon.Core;

namespace BradaTro.Outlook.Addon.WpfDialogs {
    public class AffirmDialogWindow : DialogWindow, IAffirmDialog {

        public event EventHandler Affirmed;

        /// <summary>
        /// Forwards the interface's Closed event to the Window's own Closed event, so subscribers
        /// reached through IAffirmDialog get the normal window close.
        /// </summary>
        event EventHandler IAffirmDialog.Closed { add { Closed += value; } remove { Closed -= value; } }


        public AffirmDialogWindow()
            : this((ArchivingCoordinator)null) {
        }
        protected AffirmDialogWindow(ArchivingCoordinator archivingCoordinator)
            : this(archivingCoordinator, null) {
        }
        protected AffirmDialogWindow(ArchivingCoordinator archivingCoordinator, IOwnerDialog ownerDialog)
            : base(archivingCoordinator, ownerDialog) {
        }


        protected virtual bool LaunchAffirmDialog(Action preLaunch = null) {
            bool affirmed = AffirmDialogHelper.LaunchDialog(OwnerDialog, this,
                () => {
                    if (preLaunch != null) {
                        preLaunch();
                    }

                    Launch();
                });

            return affirmed;
        }


        protected virtual void OnAffirmed() {
            OnAffirmed(EventArgs.Empty);
        }
        protected virtual void OnAffirmed(EventArgs args) {
            // Copying the delegate first means that a handler removed between the null check and
            // the call cannot cause a null invocation.
            EventHandler handler = Affirmed;
            if (handler != null) {
                handler(this, args);
            }
        }
        protected virtual void OnClosed() {
            OnClosed(EventArgs.Empty);
        }

    }

}
