using System.IO;
using System.Security.Cryptography;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Write-only stream that Base64-encodes what is written into the target stream; the last
    /// partial block is written when the stream is closed. Closing it closes the target too.
    /// </summary>
    public class ENStream : CryptoStream
    {
        public ENStream(Stream targetStream)
            : base(targetStream, new ToBase64Transform(), CryptoStreamMode.Write)
        {
        }
    }
}
