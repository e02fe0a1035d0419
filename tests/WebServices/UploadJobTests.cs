/*
 * Runs the upload handler in-process. UploadWorkerRequest plays the web host, handing the handler
 * part of a multipart body up front and the rest in reads of whatever size it asks for. Post wraps
 * that in an HttpContext and HttpApplication and calls ProcessRequest. The tests then check the
 * UploadProgress the handler leaves in application state, the files written under the share root
 * from WithFileShare, and the AMS_UploadedFiles rows. Varying the preloaded count and the
 * handler's BufferSize moves read edges across the multipart framing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using AdminStudio.Web.FileShare;
using WFM.Tests.Infrastructure;
using Xunit;
using static WFM.Tests.Infrastructure.TestHost;

namespace WFM.Tests.WebServices
{
    /// <summary>The upload handler (FileUpload.axd) fed a browser's multipart POST through a worker request, as the host feeds it.</summary>
    [Collection("Database")]
    public class UploadJobTests
    {
        /// <summary>
        /// Must match the boundary in the Content-Type header of UploadWorkerRequest; changing only
        /// one of them leaves the handler unable to find the parts.
        /// </summary>
        const string Boundary = "----WFMBoundary7MA4YWxkTrZu0gW";
        public UploadJobTests(DatabaseFixture db) { Use(db); }

        /// <summary>A multipart form as a browser posts the upload page: the file, then the submit button.</summary>
        static byte[] Form(string clientPath, string content) => Encoding.UTF8.GetBytes(
            "--" + Boundary + "\r\nContent-Disposition: form-data; name=\"file1\"; filename=\"" + clientPath + "\"\r\nContent-Type: text/plain\r\n\r\n" + content
            + "\r\n--" + Boundary + "\r\nContent-Disposition: form-data; name=\"submit\"\r\n\r\nUpload\r\n--" + Boundary + "--\r\n");

        /// <summary>Runs the handler on a POST of body to FileUpload.axd?query whose first preloaded bytes come with the request.</summary>
        static HttpContext Post(string query, byte[] body, int preloaded, long bufferSize)
        {
            var context = new HttpContext(new UploadWorkerRequest(query, body, preloaded));
            var app = new HttpApplication();
            // HttpApplication offers no public setter for its context, so the private field is set
            // by reflection. The handler can then reach Application and Response through the
            // application instance.
            typeof(HttpApplication).GetField("context", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(app, context);
            context.ApplicationInstance = app;
            // BufferSize sets the read size the handler asks the worker request for; the tests use
            // 700, 7 and 0.
            new UploadHttpHandlerImpl { BufferSize = bufferSize }.ProcessRequest(context);
            return context;
        }

        [Fact]
        public void I8_UploadHandler_StreamsMultipartToShareWithProgressAndRecordsFile()
        {
            string app = NewApplication("Upload App");
            // Each line is 47 characters, so the content is 40 × 47 + 3 = 1883 bytes. After the
            // 301 preloaded bytes, the rest of the body needs several 700-byte reads.
            string content = string.Concat(Enumerable.Range(0, 40).Select(i => "line " + i.ToString("D2") + " of the uploaded setup notes .........\r\n")) + "end";
            byte[] body = Form(@"C:\Users\packager\setup notes.txt", content);
            InRequest(() => WithFileShare(root =>
            {
                // 301 bytes preloaded, the rest read in 700-byte chunks
                string uploadId = Guid.NewGuid().ToString();
                HttpContext context = Post("UploadID=" + uploadId + "&AppID=" + app + "&FileType=Doc&PersonID=" + AdminID, body, 301, 700);
                // The handler stores its progress in application state under the UploadID from the
                // query string.
                var progress = (UploadProgress)context.Application[uploadId];
                Assert.Contains("ProgressBar.aspx?UploadID=" + uploadId, context.Response.RedirectLocation);

                Assert.True(progress.IsUploadDone, progress.UploadError);
                Assert.Equal("", progress.UploadError);
                Assert.Equal(body.Length, progress.TotalBytes);
                Assert.Equal(body.Length, progress.BytesDone);
                Assert.Equal(1, progress.FilesCount);
                Assert.Equal("Upload App", progress.AMSApplicationName);

                string file = Directory.GetFiles(root, "*.txt*", SearchOption.AllDirectories).Single();
                // A Doc upload lands in a folder named 3_DOC_Files under the share, keeping the
                // client's file name without its client-side path.
                Assert.Equal(Path.Combine("3_DOC_Files", "setup notes.txt"), Path.Combine(Path.GetFileName(Path.GetDirectoryName(file)), Path.GetFileName(file)));
                Assert.Equal(content, File.ReadAllText(file));
                // Status 1, file type 3, the server path, the full client path and the content
                // length in bytes (1883), joined with '|'.
                Assert.Equal("1|3|" + file + "|C:\\Users\\packager\\setup notes.txt|" + content.Length, Scalar(
                    "SELECT GROUP_CONCAT(CONCAT_WS('|', STATUS, FILETYPE, ServerFilePath, CLIENTFILEPATH, FILESIZE)) FROM AMS_UploadedFiles WHERE ApplicationId = '" + app + "'"));

                // in 7-byte chunks: chunk edges fall in the boundary, in the headers and on the CRLFs
                Post("UploadID=" + Guid.NewGuid() + "&AppID=" + app + "&FileType=Doc&PersonID=" + AdminID, Form("small parts.txt", content), 7, 7);
                Assert.Equal(content, File.ReadAllText(Directory.GetFiles(root, "small parts.txt", SearchOption.AllDirectories).Single()));
                Assert.Equal((long)content.Length, Convert.ToInt64(Scalar("SELECT FILESIZE FROM AMS_UploadedFiles WHERE ServerFilePath LIKE '%small parts.txt' AND ApplicationId = '" + app + "'")));
            }));
        }

        [Fact]
        public void UploadHandler_RenamesASecondFileOfTheSameNameAndRefusesARequestWithoutUploadID()
        {
            string app = NewApplication("Upload Twice");
            byte[] body = Form("notes.txt", "first");
            InRequest(() => WithFileShare(root =>
            {
                string query = "AppID=" + app + "&FileType=Doc&PersonID=" + AdminID;
                // Without an UploadID, nothing is written to the share.
                Post(query, body, body.Length, 0);
                Assert.Empty(Directory.GetFiles(root, "notes*", SearchOption.AllDirectories));

                Post("UploadID=" + Guid.NewGuid() + "&" + query, body, body.Length, 0);   // the whole body preloaded, as fastcgi-mono-server hands it
                // a file of over 2 GB put in the share beside it is registered by the next upload
                using (FileStream image = File.Create(Path.Combine(Path.GetDirectoryName(Directory.GetFiles(root, "notes.txt", SearchOption.AllDirectories).Single()), "image.iso")))
                    image.SetLength(3L << 30);
                // "second" is one byte longer than "first", so body.Length + 1 again preloads the
                // whole body.
                Post("UploadID=" + Guid.NewGuid() + "&" + query, Form("notes.txt", "second"), body.Length + 1, 0);
                // The second notes.txt is stored as notes_1.txt, leaving the first file untouched.
                Assert.Equal(new[] { "first", "second" }, new[] { "notes.txt", "notes_1.txt" }.Select(n => File.ReadAllText(Directory.GetFiles(root, n, SearchOption.AllDirectories).Single())));
                Assert.Equal(2L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM AMS_UploadedFiles WHERE STATUS = 1 AND FILETYPE = 3 AND ApplicationId = '" + app + "'")));
                Assert.Equal(3L << 30, Convert.ToInt64(Scalar("SELECT FILESIZE FROM AMS_UploadedFiles WHERE STATUS = 3 AND ServerFilePath LIKE '%image.iso' AND ApplicationId = '" + app + "'")));
            }));
        }
    }

    /// <summary>The host's side of one POST: headers, the preloaded part of the body, the rest read on demand.</summary>
    class UploadWorkerRequest : HttpWorkerRequest
    {
        readonly string query;
        readonly byte[] body;
        readonly int preloaded;
        int read;

        /// <summary>
        /// A preloaded count larger than the body is clamped to its length, and reading starts
        /// right after the preloaded part.
        /// </summary>
        public UploadWorkerRequest(string query, byte[] body, int preloaded) { this.query = query; this.body = body; this.preloaded = Math.Min(preloaded, body.Length); read = this.preloaded; }

        public override string GetKnownRequestHeader(int index) =>
            index == HeaderContentType ? "multipart/form-data; boundary=----WFMBoundary7MA4YWxkTrZu0gW" : index == HeaderContentLength ? body.Length.ToString() : null;
        public override byte[] GetPreloadedEntityBody() => body.Take(preloaded).ToArray();
        /// <summary>
        /// True when the whole body came preloaded, as in the tests that preload body.Length bytes
        /// or more, so the handler need not call ReadEntityBody.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded() => preloaded == body.Length;
        public override int ReadEntityBody(byte[] buffer, int size)
        {
            // Returns at most size bytes and 0 once the body is used up; with 7-byte reads the
            // last one returns whatever fewer bytes are left.
            int n = Math.Min(size, body.Length - read);
            Buffer.BlockCopy(body, read, buffer, 0, n);
            read += n;
            return n;
        }
        public override string GetUriPath() => "/FileUpload.axd";
        public override string GetFilePath() => "/FileUpload.axd";
        public override string GetAppPath() => "/";
        public override string GetQueryString() => query;
        public override string GetRawUrl() => "/FileUpload.axd?" + query;
        public override string GetHttpVerbName() => "POST";
        public override string GetHttpVersion() => "HTTP/1.1";
        public override string GetRemoteAddress() => "127.0.0.1";
        public override int GetRemotePort() => 50000;
        public override string GetLocalAddress() => "127.0.0.1";
        public override int GetLocalPort() => 80;
        /// <summary>
        /// Response output is discarded; the tests read the redirect from Response.RedirectLocation
        /// instead.
        /// </summary>
        public override void SendStatus(int statusCode, string statusDescription) { }
        public override void SendKnownResponseHeader(int index, string value) { }
        public override void SendUnknownResponseHeader(string name, string value) { }
        public override void SendResponseFromMemory(byte[] data, int length) { }
        public override void SendResponseFromFile(string filename, long offset, long length) { }
        public override void SendResponseFromFile(IntPtr handle, long offset, long length) { }
        public override void FlushResponse(bool finalFlush) { }
        public override void EndOfRequest() { }
    }
}
