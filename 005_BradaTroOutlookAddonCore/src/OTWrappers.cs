using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Redemption;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Standard COM interface (IID 00000114) for getting the native window handle of an object such
    /// as an Outlook window. Method order must follow the COM vtable: GetWindow, then
    /// ContextSensitiveHelp.
    /// </summary>
    [ComImport]
    [Guid("00000114-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleWindow
    {
        /// <summary>
        /// Declared without PreserveSig, so a failing HRESULT surfaces as a COMException.
        /// </summary>
        void GetWindow(out IntPtr phwnd);
        void ContextSensitiveHelp([In, MarshalAs(UnmanagedType.Bool)] bool fEnterMode);
    }

    /* *****************************************************************************
     * The types reside in Microsoft.Office.Interop.Outlook assembly.
     * We reference some types from the interop but cant add an assembly reference 
     * to the assembly itself due to the fact that it shared signed by MS.
     * However, we have the interop types (without implementation) in our own assembly
     ***************************************************************************** */
}

// Built from the stand-ins instead: Mono has no type equivalence for [TypeIdentifier] copies.
#if TYPE_EQUIVALENCE
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// TypeIdentifier with this GUID makes the CLR treat this as equivalent to the Outlook type.
    /// Only members declared here can be called, and their DispIds must match Outlook's.
    /// </summary>
    [ComImport()]
    [Guid("00063001-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface _Application
    {
        /// <summary>
        /// Returns the NameSpace object.
        /// </summary>
        NameSpace Session { [return: MarshalAs(UnmanagedType.Interface)] [DispId(61451)] get; }

        /// <summary>
        /// Version of the Microsoft Office program. Read-only.
        /// </summary>
        [DispId(278)]
        string Version
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Returns the active window object (Explorer or Inspector).
        /// </summary>
        /// <returns>Returns an object (dependent on the requirements).</returns>
        [DispId(287)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object ActiveWindow();
    }

    [ComImport()]
    [TypeIdentifier]
    [Guid("00063087-0000-0000-C000-000000000046")]
    
    public interface Selection : IEnumerable
    {
        int Count { [DispId(80)] get; }

        /// <summary>
        /// Index is marshalled as a VARIANT. Outlook collections such as Selection are 1-based, so
        /// valid positions run from 1 to Count.
        /// </summary>
        object this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [DispId(0)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("00063006-0000-0000-C000-000000000046")]
    public interface MAPIFolder
    {
        String EntryID { [return: MarshalAs(UnmanagedType.BStr)][DispId(61470)] get; }
        Folders Folders { [return: MarshalAs(UnmanagedType.Interface)][DispId(8451)] get; }
        String StoreID { [DispId(12552)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    /// <summary>
    /// Matched to the Outlook enum by scope and name. Values 0 to 3 follow declaration order, so
    /// members must not be reordered.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlRecurrenceState")]
    public enum OlRecurrenceState
    {
        olApptNotRecurring,
        olApptMaster,
        olApptOccurrence,
        olApptException
    }
}

namespace Redemption
{
    [Guid("4959BA11-F9D0-4E57-AA7E-125636EEE44A")]
    [DefaultMember("Subject")]
    [ComImport]
    [TypeIdentifier]
    public interface IRDOAppointmentItem : IRDOMail, _MAPIProp
    {
        /// <summary>
        /// new hides the members of the same name on IRDOMail. Calls through this interface use the
        /// DispIds given here.
        /// </summary>
        [DispId(6)]  new void Save();
        [DispId(72)] new void SaveAs([In][MarshalAs(UnmanagedType.BStr)] string Path, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Type);
        
      
        /// <summary>
        /// DispIds select the member on the COM object. A different number calls a different
        /// member.
        /// </summary>
        [DispId(1610874899)]
        string GlobalAppointmentID
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1610874899)]
            get;
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [DispId(1610874899)]
            set;
        }

        [DispId(1610874926)]
        rdoRecurrenceState RecurrenceState { get; }

        /// <summary>
        /// The COM DATE converts to a DateTime with Kind Unspecified, so no time zone is attached.
        /// </summary>
        [DispId(1610874946)]
        DateTime Start
        {
            [DispId(1610874946)]
            get;
            [param: In]
            [DispId(1610874946)]
            set;
        }
    }
}
#endif
