/*
 * Declares the dialog contracts. IAffirmDialog gives most dialogs Affirmed and Closed events.
 * IOwnerDialog lets callers check RequiresInvoke and run work through Invoke. IDialogFactory
 * creates each dialog, and some of them are tied to an owner dialog passed in.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.Core
{
    public interface IAffirmDialog
    {
        event EventHandler Affirmed;
        event EventHandler Closed;
    }

    public interface IOwnerDialog
    {
        bool RequiresInvoke();
        void Invoke(Action action);
        /// <summary>
        /// This generic overload returns the function's result to the caller, while the Action
        /// overload returns nothing.
        /// </summary>
        TResult Invoke<TResult>(Func<TResult> function);
    }

    public interface IArchiveToDialog : IAffirmDialog, IOwnerDialog
    {
        Mailbox TargetMailbox { get; }
        String TargetFolderPath { get; }

        void Launch(ArchiveWhat archiveWhat);
    }

    public interface IArchiveSettingsDialog : IAffirmDialog
    {
        void Launch();
    }

    public interface IAboutAddonDialog : IAffirmDialog
    {
        void Launch();
    }

    public interface INewFolderDialog : IAffirmDialog 
    {
        /// <summary>
        /// ParentFolder has a setter, unlike the other dialog properties, so callers can assign it
        /// on the dialog they receive.
        /// </summary>
        FolderViewModel ParentFolder { get; set; }
        String FolderName { get; }
        
        void Launch();
    }

    public interface IFormsCredentialsDialog : IAffirmDialog
    {
        bool LaunchDialog();
    }

    public interface IIncludeSubfoldersDialog : IAffirmDialog
    {
        /// <summary>
        /// The result is a three-way IncludeSubfoldersResult rather than a bool, so callers must
        /// handle Cancel as well as Yes and No.
        /// </summary>
        IncludeSubfoldersResult LaunchDialog();
    }

    public interface ISelectFilesDialog : IAffirmDialog
    {
        IList<String> SourceFilePaths { get; }

        void Launch();
    }

    public interface IDialogFactory : IDisposable
    {
        void Initialize(ArchivingCoordinator archivingCoordinator);
        IArchiveProgressDialog CreateArchiveProgressDialog();
        IArchiveToDialog CreateArchiveToDialog();
        /// <summary>
        /// Unlike the plain Create methods, these return a bool and hand the dialog back through an
        /// out parameter.
        /// </summary>
        bool CreateOrActivateArchiveSettingsDialog(out IArchiveSettingsDialog archiveSettingsDialog);
        bool CreateOrActivateAboutAddonDialog(out IAboutAddonDialog aboutAddonDialog);
        INewFolderDialog CreateNewFolderDialog(IOwnerDialog ownerDialog);
        IFormsCredentialsDialog CreateFormsCredentialsDialog(IOwnerDialog ownerDialog);
        IIncludeSubfoldersDialog CreateIncludeSubfoldersDialog(IOwnerDialog ownerDialog);
        ISelectFilesDialog CreateSelectFilesDialog();
    }

    public interface ILocalizableException
    {
        /// <summary>
        /// LocalizedMessage is a separate property from Exception.Message, so both can be read from
        /// an exception that implements this interface.
        /// </summary>
        string LocalizedMessage { get; }
    }
}
