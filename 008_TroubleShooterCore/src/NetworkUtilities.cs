/*
 * Uploads an archive file to a remote server over FTP, FTPS or HTTP(S) and turns each outcome into
 * a TASK_STATUS: Done on success, Cancelled when the token fires, and Failed on any other
 * exception. HTTPUpload also returns Failed for any status other than 201. The FTP, FTPS and
 * HTTPUpload paths stream the file in 80 KiB chunks and check the token before writing each chunk.
 * WebClientUpload uses ExtendedWebClient instead, which copies its timeout and authentication
 * settings onto every request it creates. It first calls RequestSafeFix to send a HEAD request to
 * AltPath, then uploads to Path. Errors are logged, not rethrown.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using System.Net.Security;
using System.Net;

namespace TroubleShooter.Core
{
    /// <summary>
    /// This is "extended" WebClient class to correct an issue in .NET implementation
    /// http://support.microsoft.com/kb/957018
    /// </summary>
    public class ExtendedWebClient : WebClient
    {
        /// <summary>
        /// The timeout in milliseconds applied to each request. The constructor sets 100000, which
        /// is 100 seconds, and WebClientUpload sets -1, which means no timeout.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// These three flags are copied onto each HttpWebRequest this client creates. With write
        /// buffering off, the request body is streamed and not held in memory.
        /// </summary>
        public bool AllowWriteStreamBuffering { get; set; }
        public bool PreAuthenticate { get; set; }
        public bool UnsafeAuthenticatedConnectionSharing { get; set; }
        /// <summary>
        /// This applies the same settings as GetWebRequest, then sends a HEAD request to the
        /// address before any body is sent. With PreAuthenticate on, later requests to that URI can
        /// send credentials without waiting for a challenge. It returns the request object after
        /// that round trip.
        /// </summary>
        public WebRequest RequestSafeFix(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (request != null)
            {
                request.Timeout = this.Timeout;
                var httpWebRequest = request as HttpWebRequest;
                if (httpWebRequest != null)
                {
                    httpWebRequest.AllowWriteStreamBuffering = this.AllowWriteStreamBuffering;
                    httpWebRequest.PreAuthenticate = this.PreAuthenticate;
                    httpWebRequest.UnsafeAuthenticatedConnectionSharing = this.UnsafeAuthenticatedConnectionSharing;
                    httpWebRequest.Method = "HEAD";
                    // GetResponse throws WebException for error statuses such as 401 or 404, and
                    // the exception reaches the caller. The response body is not read.
                    HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse();
                    response.Close();
                }
            }
            return request;
        }

        /// <summary>
        /// WebClient calls this for every request it makes, including UploadFile, so the settings
        /// reach each one. A non-HTTP request gets only the timeout.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (request != null)
            {
                request.Timeout = this.Timeout;
                var httpWebRequest = request as HttpWebRequest;
                if (httpWebRequest != null)
                {
                    httpWebRequest.AllowWriteStreamBuffering = this.AllowWriteStreamBuffering;
                    httpWebRequest.PreAuthenticate = this.PreAuthenticate;
                    httpWebRequest.UnsafeAuthenticatedConnectionSharing = this.UnsafeAuthenticatedConnectionSharing;
                }
            }
            return request;
        }

        public ExtendedWebClient()
        {
            this.Timeout = 100000;
        }
    }

    public static class UploadUtilities
    {
        #region FTP
        /// <summary>
        /// This uploads in active mode (UsePassive false), so the server opens the data connection
        /// back to the client. The target URI is Server, a colon, Port, a slash and the file name;
        /// Path and Scheme are not used.
        /// </summary>
        internal static TASK_STATUS FTPUpload(string archiveFilePath, CancellationToken ct, FTP ftp)
        {
            TASK_STATUS status;
            try
            {
                string filename = Path.GetFileName(archiveFilePath);
                string ftpPath = string.Format("{0}:{1}/{2}", ftp.Server, ftp.Port, filename);
                var FTPRequest = (FtpWebRequest)WebRequest.Create(ftpPath);
                ct.ThrowIfCancellationRequested();
                FTPRequest.KeepAlive = true; // Optimize the Connection for Speed.
                // Requests with the same ConnectionGroupName share pooled connections, which
                // KeepAlive holds open between requests.
                FTPRequest.ConnectionGroupName = ftp.Connection;
                FTPRequest.Method = WebRequestMethods.Ftp.UploadFile;
                FTPRequest.Credentials = new NetworkCredential(ftp.User, ftp.Password);
                FTPRequest.UsePassive = false;
                using (BinaryReader sourceStream = new BinaryReader(File.OpenRead(archiveFilePath)))
                {
                    // ContentLength can be set only before the request stream is opened;
                    // FtpWebRequest does not use it for uploads.
                    FTPRequest.ContentLength = sourceStream.BaseStream.Length;
                    using (Stream targetStream = FTPRequest.GetRequestStream())
                    {
                        int buffersize = 1024 * 80;
                        // The loop ends when Position reaches Length, so an empty file opens the
                        // request stream but writes nothing.
                        while (sourceStream.BaseStream.Position < sourceStream.BaseStream.Length)
                        {
                            ct.ThrowIfCancellationRequested();
                            // ReadBytes returns at most buffersize bytes. For example, a
                            // 200000-byte file is sent as 81920, 81920 and 36160 bytes.
                            byte[] buffer = sourceStream.ReadBytes(buffersize);
                            targetStream.Write(buffer, 0, buffer.Length);
                        }
                    }
                }

                // Done is set once the request stream closes without an exception; no FTP response
                // is read.
                status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                status = TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Utilities FTP Upload failed with error: {0}", e));
                status = TASK_STATUS.Failed;
            }
            return status;
        }

        /// <summary>
        /// This uses the same chunked copy as FTPUpload, but with SSL, passive mode and binary
        /// transfer. The address is built by UriBuilder from Scheme, Server, Port and Path plus the
        /// file name.
        /// </summary>
        internal static TASK_STATUS FTPSUpload(string archiveFilePath, CancellationToken ct, FTP ftp)
        {
            TASK_STATUS status;
            try
            {
                Log.Info("Uploading using using FTP over SSL >>>");
                
                string filename = Path.GetFileName(archiveFilePath);
                
                var ftpsAddress = new UriBuilder();
                ftpsAddress.Scheme = ftp.Scheme;
                ftpsAddress.Host = ftp.Server;
                ftpsAddress.Port = ftp.Port;
                ftpsAddress.Path = ftp.Path + Path.DirectorySeparatorChar + filename;

                // The callback accepts a server certificate only when there are no SSL policy
                // errors. ServicePointManager is process-wide, so the callback applies to TLS
                // connections throughout the process, not just this upload.
                ServicePointManager.ServerCertificateValidationCallback +=
                    (sender, cert, chain, sslPolicyErrors) => 
                    { 
                        return sslPolicyErrors == SslPolicyErrors.None; 
                    }; 
                
                var FTPRequest = (FtpWebRequest)WebRequest.Create(ftpsAddress.ToString());
                ct.ThrowIfCancellationRequested();
                FTPRequest.ConnectionGroupName = ftp.Connection;
                FTPRequest.Method = WebRequestMethods.Ftp.UploadFile;
                
                FTPRequest.Credentials = new NetworkCredential(ftp.User, ftp.Password);
                FTPRequest.UsePassive = true;
                FTPRequest.UseBinary = true;

                FTPRequest.EnableSsl = true; // Enable FTPS/SSL/TLS.

                using (BinaryReader sourceStream = new BinaryReader(File.OpenRead(archiveFilePath)))
                {
                    FTPRequest.ContentLength = sourceStream.BaseStream.Length;
                    using (Stream targetStream = FTPRequest.GetRequestStream())
                    {
                        int buffersize = 1024 * 80;
                        while (sourceStream.BaseStream.Position < sourceStream.BaseStream.Length)
                        {
                            ct.ThrowIfCancellationRequested();
                            byte[] buffer = sourceStream.ReadBytes(buffersize);
                            targetStream.Write(buffer, 0, buffer.Length);
                        }
                    }
                }

                Log.Info("Finished uploading using FTP over SSL <<<");
                status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                status = TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Utilities FTPS Upload failed with error: {0}", e));
                status = TASK_STATUS.Failed;
            }
            return status;
        }
        #endregion

        #region HTTPS
        /// <summary>
        /// This posts the archive as a hand-built multipart/form-data body. Only status 201
        /// (Created) counts as success, so a 200 gives Failed. Error statuses make GetResponse
        /// throw, which also gives Failed.
        /// </summary>
        internal static TASK_STATUS HTTPUpload(string archiveFilePath, CancellationToken ct, HTTP http)
        {
            Stream requestStream = null;
            FileStream fileStream = null;
            TASK_STATUS status;

            try
            {
                // The boundary is a run of dashes plus the current tick count in hex, so it
                // changes from call to call.
                string formDataBoundary = String.Format("----------------------------{0:x}", DateTime.Now.Ticks);
                
                var address = new UriBuilder();
                address.Scheme = http.Scheme;
                address.Host = http.Server;
                address.Port = http.Port;
                address.Path = http.Path;

                var httpWebRequest = (HttpWebRequest)WebRequest.Create(address.ToString());
                httpWebRequest.KeepAlive = true;
                httpWebRequest.Method = WebRequestMethods.Http.Post;
                
                httpWebRequest.ContentType = "multipart/form-data; boundary=" + formDataBoundary;
                // The timeout of 1800000 ms is 30 minutes.
                httpWebRequest.Timeout = 1800000;
                // With buffering off the body streams straight out, sent with chunked transfer
                // encoding as no ContentLength is set.
                httpWebRequest.AllowWriteStreamBuffering = false;
                httpWebRequest.SendChunked = true;
                httpWebRequest.MaximumResponseHeadersLength = int.MaxValue;
                // Credentials are set only when User is not blank. PreAuthenticate then lets later
                // requests to the URI send them without waiting for a challenge.
                if (!string.IsNullOrWhiteSpace(http.User))
                {
                    httpWebRequest.Credentials = new NetworkCredential(http.User, http.Password);
                    httpWebRequest.PreAuthenticate = true;
                }

                // The body is written in this order: CRLF and the opening boundary, the file part
                // headers with the archive's file name, the raw file bytes, a "submit" field, and
                // the closing boundary ending in "--".
                byte[] formItemBytes = Encoding.ASCII.GetBytes("\r\n--" + formDataBoundary + "\r\n");

                string header = "Content-Disposition: form-data; name=\"fileToUpload\"; filename=\"{0}\"\r\nContent-Type: application/x-zip-compressed\r\n\r\n";
                string formitem = string.Format(header, Path.GetFileName(archiveFilePath));

                byte[] formItemBytes2 = Encoding.UTF8.GetBytes(formitem);

                requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(formItemBytes, 0, formItemBytes.Length);
                requestStream.Write(formItemBytes2, 0, formItemBytes2.Length);
                requestStream.Flush();

                fileStream = new FileStream(archiveFilePath, FileMode.Open, FileAccess.Read);

                const int bufferLength = 1024 * 80;
                byte[] buffer = new byte[bufferLength];

                int bytesRead = 0;
                // Read returns 0 only at end of file. The token is checked after each read and
                // before the chunk is written, so cancelling stops the body partway through.
                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    ct.ThrowIfCancellationRequested();
                    requestStream.Write(buffer, 0, bytesRead);
                    requestStream.Flush();
                }

                // This part ends the file data with CRLF, adds a form field named submit with the
                // value "Upload File", and closes the body with the final boundary.
                string post_data = "\r\n--" + formDataBoundary + "\r\nContent-Disposition: form-data; name=\"submit\"\r\n\r\nUpload File" + "\r\n--" + formDataBoundary + "--\r\n";
                byte[] postBuffer = Encoding.ASCII.GetBytes(post_data);
                requestStream.Write(postBuffer, 0, postBuffer.Length);
                requestStream.Flush();
                requestStream.Close();

                fileStream.Close();

                // GetResponse waits for the server's reply, and the token cannot interrupt it.
                var webResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                int statusCode = (int)webResponse.StatusCode;
                webResponse.Close();

                if (statusCode == 201)
                {
                    status = TASK_STATUS.Done;
                }
                else
                {
                    status = TASK_STATUS.Failed;
                }

            }
            catch (OperationCanceledException)
            {
                status = TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Utilities HTTPS Upload failed with error: {0}", e));
                status = TASK_STATUS.Failed;
            }
            finally
            {
                // On success both streams are already closed. The finally block disposes them on
                // the failure and cancellation paths, where closing was skipped.
                if (requestStream != null)
                {
                    requestStream.Dispose();
                }

                if (fileStream != null)
                {
                    fileStream.Dispose();
                }
            }

            return status;
        }

        /// <summary>
        /// This uploads through ExtendedWebClient with no timeout, pre-authentication, shared
        /// authenticated connections and the system proxy. The token is not checked anywhere in
        /// this method.
        /// </summary>
        internal static TASK_STATUS WebClientUpload(string archiveFilePath, CancellationToken ct, HTTP http)
        {
            ExtendedWebClient webClient = null;
            TASK_STATUS status;
            try
            {
                Log.Info("Uploading using Web Client Upload for HTTPS >>>");

                var altaddress = new UriBuilder();
                altaddress.Scheme = http.Scheme;
                altaddress.Host = http.Server;
                altaddress.Port = http.Port;
                altaddress.Path = http.AltPath;

                using (webClient = new ExtendedWebClient())
                {
                    webClient.Credentials = new NetworkCredential(http.User, http.Password);
                    webClient.Timeout = -1;

                    webClient.AllowWriteStreamBuffering = false;
                    webClient.PreAuthenticate = true;
                    webClient.UnsafeAuthenticatedConnectionSharing = true;
                    webClient.Proxy = WebRequest.GetSystemWebProxy();

                    // A HEAD request goes to AltPath with the same credentials first. If it
                    // throws, the upload is skipped and Failed is returned. The same builder is
                    // then pointed at Path for the upload.
                    webClient.RequestSafeFix(altaddress.Uri);
                    
                    altaddress.Path = http.Path;
                    // UploadFile sends the file as a POST multipart body and blocks until the
                    // server replies. An error status throws WebException, which gives Failed.
                    webClient.UploadFile(altaddress.ToString(), archiveFilePath);
                }

                Log.Info("Finished uploading using Web Client Upload for HTTPS <<<");
                status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                status = TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Utilities Web Client Upload failed with error: {0}", e));
                status = TASK_STATUS.Failed;
            }
            finally
            {
                if (webClient != null)
                {
                    webClient.Dispose();
                }
            }

            return status;
        }
        #endregion
    }
}
