using System;
using System.Runtime.InteropServices;

namespace LANDETRO.MimeCOM
{
    /// <summary>
    /// Declares class members and methods specific to a MIME body part. 
    /// </summary>
    [ComImport,
    TypeIdentifier,
    Guid("01F22852-0C09-4A4C-B41C-BBC6153078DB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMimeEntity
    {
        /// <summary>
        /// Adds a part to the body of a MIME entity. The MIME entity that you are
        /// adding the part to, called
        /// the "parent" entity, can already have a body part. However, the parent
        /// entity's existing body part must be of the multipart MIME type. Call
        /// IMimeEntity::GetData to retrieve a reference to the parent body part.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        IMimeEntity AddBodyPart(
            [In, MarshalAs(UnmanagedType.LPStr)]string ContentType);

        /// <summary>
        /// Adds a new header to the current header collection. This method adds the
        /// header to the top of the collection. However, this method can only add
        /// text headers.
        /// </summary>
        void AddHeader(
            [In, MarshalAs(UnmanagedType.LPStr)]string Name,
            [In, MarshalAs(UnmanagedType.LPWStr)]string Value);

        /// <summary>
        /// Sets the first instance of the specified header to the passed value. If an
        /// instance of the specified header does not exist, a new header is created and
        /// added to the header collection as if AddHeader had been called.
        /// </summary>
        void SetHeader(
            [In, MarshalAs(UnmanagedType.LPStr)]string Header,
            [In, MarshalAs(UnmanagedType.LPWStr)]string Value);

        /// <summary>
        /// Returns a reference to the data that defines the MIME entity body, most
        /// commonly an IMimeBody object.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object GetData();


    }
}
