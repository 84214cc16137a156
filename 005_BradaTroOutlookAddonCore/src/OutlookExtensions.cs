/*
 * Extension methods over Outlook interop objects that read the application version, find the store
 * ID and message class of items, count subfolders, walk a selection, open a Redemption RDO session
 * on Outlook's own MAPI session and fetch the active window handle. Parents, folder collections,
 * selection entries and sessions are each handed to UsingComObject together with a callback, and
 * the callback's result is what the method returns. For appointment occurrences and exceptions,
 * the store ID and message class are read from the appointment's Parent item rather than the
 * appointment itself. Each Action overload adapts its delegate with ReturnTrue and forwards to the
 * matching Func overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;
using Redemption;


namespace BradaTro.Outlook.Addon.Core {
	public static class OutlookExtensions {

		#region Outlook _Application COM Object

		/// <summary>
		/// This wrapper provides type-safe access to the _Application.Version property,
		/// which has been defined as dynamic by PIA.
		/// </summary>
		[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
		public static Version GetVersion(this Microsoft.Office.Interop.Outlook._Application application) {
			// The interop Version property is dynamic, so assigning it to a string is what gives
			// the rest of the method a typed value.
			string strUnparsedVersion = application.Version;

			// Parse using regular expression, because this version may contain suffices like "13.0.4518.1045 (Preview)"
			Version version;
			if ( !Version.TryParse(strUnparsedVersion, out version)) {
				// Takes the first run of two to four dot-separated numbers, e.g. "13.0.4518.1045
				// (Preview)" fails TryParse but matches "13.0.4518.1045", which then parses.
				Match match = Regex.Match(strUnparsedVersion, @"\d+(\.\d+){0,3}");
				if ( !match.Success) {
					throw new FormatException(String.Format(
						"Could not parse version number of Outlook application: \"{0}\".", strUnparsedVersion));
				}
				// The regex also accepts a bare number such as "13", which Version.Parse rejects
				// because a Version needs at least two components; that failure is rethrown as a
				// FormatException with the raw string.
				try {
					version = Version.Parse(match.Value);
				} catch ( Exception exception ) {
					throw new FormatException(String.Format("Could not parse version number of Outlook application: \"{0}\".",
						strUnparsedVersion), exception);
				}
			}

			return version;
		}

		#endregion



		#region Outlook [Item] Objects

		public static string GetStoreID(this Microsoft.Office.Interop.Outlook.MailItem mailItem) {
			return mailItem.UsingParentFolder(parentFolder => parentFolder.StoreID);
		}

		public static string GetStoreID(this Microsoft.Office.Interop.Outlook.ReportItem reportItem) {
			return reportItem.UsingParentFolder(parentFolder => parentFolder.StoreID);
		}

		public static string GetStoreID(this Microsoft.Office.Interop.Outlook.DocumentItem documentItem) {
			return documentItem.UsingParentFolder(parentFolder => parentFolder.StoreID);
		}

		public static string GetStoreID(this Microsoft.Office.Interop.Outlook.MeetingItem meetingItem) {
			return meetingItem.UsingParentFolder(parentFolder => parentFolder.StoreID);
		}

		public static string GetStoreID(this Microsoft.Office.Interop.Outlook.AppointmentItem appointmentItem) {
			string storeId = string.Empty;

			// Occurrences and exceptions are read through their Parent, which is cast to an
			// AppointmentItem, and the store ID comes from that item's parent folder; other states
			// read their own parent folder.
			switch ( appointmentItem.RecurrenceState ) {
				case Microsoft.Office.Interop.Outlook.OlRecurrenceState.olApptOccurrence:
				case Microsoft.Office.Interop.Outlook.OlRecurrenceState.olApptException:
					storeId = appointmentItem.UsingParentItem(parentItem => parentItem.UsingParentFolder(parentFolder => parentFolder.StoreID));
					break;
				case Microsoft.Office.Interop.Outlook.OlRecurrenceState.olApptNotRecurring:
				case Microsoft.Office.Interop.Outlook.OlRecurrenceState.olApptMaster:
				default:
					storeId = appointmentItem.UsingParentFolder(parentFolder => parentFolder.StoreID);
					break;
			}

			return storeId;
		}

		public static string GetMessageClass(this Microsoft.Office.Interop.Outlook.AppointmentItem appointmentItem) {
			string storeId = string.Empty;

			// Same split as GetStoreID: occurrences and exceptions report the Parent item's
			// MessageClass, and every other state reports the appointment's own.
			switch ( appointmentItem.RecurrenceState ) {
				case Microsoft.Office.Interop.Outlook.OlRecurrenceState.olApptOccurrence:
				case Microsoft.Office.Interop.Outlook.OlRecurrenceState.olApptException:
					storeId = appointmentItem.UsingParentItem(parentItem => parentItem.MessageClass);
					break;
				case Microsoft.Office.Interop.Outlook.OlRecurrenceState.olApptNotRecurring:
				case Microsoft.Office.Interop.Outlook.OlRecurrenceState.olApptMaster:
				default:
					storeId = appointmentItem.MessageClass;
					break;
			}

			return storeId;
		}

		#endregion



		#region Outlook [Folder] Objects

		public static int CountFolders(this Microsoft.Office.Interop.Outlook.MAPIFolder parentFolder) {
			// The Folders collection is reached through UsingComObject, and only its Count is
			// returned.
			return parentFolder.Folders.UsingComObject(folders => folders.Count);
		}

		public static bool HasFolders(this Microsoft.Office.Interop.Outlook.MAPIFolder parentFolder) {
			return parentFolder.CountFolders() > 0;
		}

		#endregion



		#region Outlook [Folder] Objects via Parent (Strongly-typed AppointmentItem, MailItem, MeetingItem, DocumentItem or ReportItem)

		public static void UsingParentFolder(this Microsoft.Office.Interop.Outlook.MailItem mailItem, Action<Microsoft.Office.Interop.Outlook.MAPIFolder> action) {
			mailItem.UsingParentFolder(action.ReturnTrue());
		}

		public static TResult UsingParentFolder<TResult>(this Microsoft.Office.Interop.Outlook.MailItem mailItem, Func<Microsoft.Office.Interop.Outlook.MAPIFolder, TResult> function) {
			// The item's Parent is cast straight to MAPIFolder, so a Parent of any other type
			// throws InvalidCastException before the callback runs.
			return ( (Microsoft.Office.Interop.Outlook.MAPIFolder)mailItem.Parent ).UsingComObject(function);
		}

		public static void UsingParentFolder(this Microsoft.Office.Interop.Outlook.DocumentItem documentItem, Action<Microsoft.Office.Interop.Outlook.MAPIFolder> action) {
			documentItem.UsingParentFolder(action.ReturnTrue());
		}

		public static TResult UsingParentFolder<TResult>(this Microsoft.Office.Interop.Outlook.DocumentItem documentItem, Func<Microsoft.Office.Interop.Outlook.MAPIFolder, TResult> function) {
			return ( (Microsoft.Office.Interop.Outlook.MAPIFolder)documentItem.Parent ).UsingComObject(function);
		}

		public static TResult UsingParentFolder<TResult>(this Microsoft.Office.Interop.Outlook.ReportItem reportItem, Func<Microsoft.Office.Interop.Outlook.MAPIFolder, TResult> function) {
			return ( (Microsoft.Office.Interop.Outlook.MAPIFolder)reportItem.Parent ).UsingComObject(function);
		}

		public static TResult UsingParentFolder<TResult>(this Microsoft.Office.Interop.Outlook.MeetingItem meetingItem, Func<Microsoft.Office.Interop.Outlook.MAPIFolder, TResult> function) {
			return ( (Microsoft.Office.Interop.Outlook.MAPIFolder)meetingItem.Parent ).UsingComObject(function);
		}

		public static TResult UsingParentFolder<TResult>(this Microsoft.Office.Interop.Outlook.AppointmentItem appointmentItem, Func<Microsoft.Office.Interop.Outlook.MAPIFolder, TResult> function) {
			return ( (Microsoft.Office.Interop.Outlook.MAPIFolder)appointmentItem.Parent ).UsingComObject(function);
		}

		#endregion



		#region Outlook [Item] Objects via Parent (Strongly-typed AppointmentItem)

		public static TResult UsingParentItem<TResult>(this Microsoft.Office.Interop.Outlook.AppointmentItem appointmentItem, Func<Microsoft.Office.Interop.Outlook.AppointmentItem, TResult> function) {
			// Uses an as cast, so a Parent that is not an AppointmentItem reaches UsingComObject
			// as null instead of throwing.
			return ( appointmentItem.Parent as Microsoft.Office.Interop.Outlook.AppointmentItem ).UsingComObject(function);
		}

		#endregion



		#region Selection


		public static void Foreach(this Microsoft.Office.Interop.Outlook.Selection selection, Action<dynamic> action) {
			selection.Foreach(action.ReturnTrue());
		}

		public static Boolean Foreach(this Microsoft.Office.Interop.Outlook.Selection selection, Func<dynamic, Boolean> function) {
			// Selection indexes are 1-based, so the range runs from 1 to Count inclusive; an empty
			// selection yields no indexes and the method returns true.
			IEnumerable<int> indexes = Enumerable.Range(1, selection.Count);
			// All stops at the first callback that returns false and returns false, so any later
			// selected items are not visited.
			return indexes.All(i => MarshalHelper.UsingComObject(selection[i], function));
		}


		#endregion



		#region RDO / RedemptionHelper

		[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
		public static RDOSession CreateRdoSession(this Microsoft.Office.Interop.Outlook.Application application) {
			// Assigning MAPIOBJECT makes the new RDO session share Outlook's logged-on MAPI
			// session instead of logging on separately.
			return application.Session.UsingComObject(mapiSession => {
				RDOSession rdoSession = RedemptionHelper.CreateRdoSession();
				try {
					rdoSession.MAPIOBJECT = mapiSession.MAPIOBJECT;
					return rdoSession;
				} catch {
					rdoSession.ReleaseComObject();
					throw;
				}
			});
		}

		[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
		public static void UsingRdoSession(this Microsoft.Office.Interop.Outlook.Application application, Action<RDOSession> action) {
			application.UsingRdoSession(action.ReturnTrue());
		}

		[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
		public static TResult UsingRdoSession<TResult>(this Microsoft.Office.Interop.Outlook.Application application, Func<RDOSession, TResult> function) {
			// The session is created first and then handed with the callback to UsingComObject,
			// whose result is returned.
			var rdoSession = application.CreateRdoSession();
			return rdoSession.UsingComObject(function);
		}

		#endregion



		#region Window Handle

		[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
		public static IntPtr GetActiveWindowHandle(this Microsoft.Office.Interop.Outlook.Application application) {
			// ActiveWindow is passed as a delegate, so the window is fetched within the
			// UsingComObject call rather than before it.
			return MarshalHelper.UsingComObject<Object, IntPtr>(new Func<Object>(application.ActiveWindow), activeWindow => {

				// If a modal dialog is open (like an 'Options' dialog), this will return null, even though there are open windows
				if ( activeWindow == null ) {
					return IntPtr.Zero;
				}

				IntPtr hWnd;
				// Only windows that implement IOleWindow can report a native handle; any other
				// object yields IntPtr.Zero, as does a null window.
				IOleWindow oleWindow = activeWindow as IOleWindow;
				if ( oleWindow == null ) {
					return IntPtr.Zero;
				} else {
					oleWindow.GetWindow(out hWnd);
				}

				return hWnd;
			});
		}

		#endregion

	}

}
