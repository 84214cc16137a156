/*
 * Groups upload destinations into serializable settings: one HTTP endpoint and two FTP endpoints.
 * UploadUtilities builds request addresses from Scheme, Server, Port and Path. For HTTP, AltPath
 * is where WebClientUpload sends a HEAD request before posting to Path.
 */
using System;
using System.Xml.Serialization;
using System.DirectoryServices;

namespace TroubleShooter.Core
{
    [Serializable()]
    public class Upload
    {
        public HTTP HTTP { get; set; }
        public FTP FTP { get; set; }
        public FTP ManualFTP { get; set; }
    }

    [Serializable()]
    public class FTP
    {
        public string Scheme { get; set; }
        public string Server { get; set; }
        public int Port { get { return this.port; } set { this.port = value; } }
        public string Path { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string Connection { get; set; }

        /// <summary>
        /// The port defaults to -1, which UriBuilder treats as the scheme's default port when an
        /// address is built.
        /// </summary>
        private int port = -1;
    }

    [Serializable()]
    public class HTTP
    {
        public string Scheme { get; set; }
        public string Server { get; set; }
        public int Port { get { return this.port; } set { this.port = value; } }
        public string Path { get; set; }
        public string AltPath { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string Connection { get; set; }

        /// <summary>
        /// The HTTP port also defaults to -1, so an unset port falls back to the scheme's default,
        /// such as 443 for https.
        /// </summary>
        private int port = -1;
    }
}
