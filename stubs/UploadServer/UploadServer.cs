// Stand-in for the support site's upload server that the troubleshooter sends its archive to: an
// HTTP listener on 127.0.0.1 that keeps the file part of a multipart/form-data POST ("fileToUpload" from
// the HTTP upload, "file" from the WebClient upload) in a folder and answers 201 Created; a HEAD
// request (the WebClient upload's probe) is answered 200.
// Start: mono UploadServer.exe <port> <folder>
using System;
using System.IO;
using System.Linq;
using System.Net;
using MimeKit;

namespace UploadServer
{
    public class UploadServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        public UploadServer(int port, string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public static void Main(string[] args)
        {
            var server = new UploadServer(int.Parse(args[0]), args[1]);
            server.Start();
            Console.WriteLine("Upload server on 127.0.0.1:{0}, keeping files in {1}. Press Enter to stop.", args[0], args[1]);
            Console.ReadLine();
            server.Stop();
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        public void Stop()
        {
            listener.Close();
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return; // stopped
            }

            try
            {
                context.Response.StatusCode = context.Request.HttpMethod == "POST" ? Keep(context.Request) : 200;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                context.Response.StatusCode = 400;
            }

            context.Response.Close();
        }

        private int Keep(HttpListenerRequest request)
        {
            var body = (Multipart)MimeEntity.Load(ContentType.Parse(request.ContentType), request.InputStream);
            MimePart file = body.OfType<MimePart>().FirstOrDefault(p => p.ContentDisposition?.Parameters["name"] is "fileToUpload" or "file");
            if (file == null)
            {
                return 400;
            }

            using (var stream = File.Create(Path.Combine(folder, Path.GetFileName(file.FileName))))
            {
                file.Content.DecodeTo(stream);
            }

            return 201;
        }
    }
}
