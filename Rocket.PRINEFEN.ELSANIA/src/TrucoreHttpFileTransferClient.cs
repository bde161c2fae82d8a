/*
 * Moves files to and from an HTTPS server in resumable pieces. Initialize stores the server
 * address and proxy settings and must run before any transfer. An upload first asks the server how
 * many bytes it already holds for the file. It then reads the file in 3 MB chunks from that offset
 * and posts each chunk as a multipart form: a JSON ChunkData part, then the raw bytes written in 1
 * MB slices with progress reports. A download resumes from the length of any local copy and
 * streams the response to disk. Both retry socket and web failures after a one-second pause, but
 * raise 401 and 403 at once as DataExchangeException.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Rocket.Prinefen.ELSANIA.Types.Interfaces;
using Rocket.Prinefen.SDK.Common;
using Rocket.Prinefen.API.Models;
using Rocket.Prinefen.API.Models.Common;
using SollaNo.Client;
using SollaNo.Crypto;
using System.Net;
using System.IO;
using Rocket.Prinefen.ELSANIA.Types.Models;
using Newtonsoft.Json;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Identity.Interfaces;
using System.Threading;
using Rocket.Prinefen.Configuration;
using System.Net.Sockets;
using System.Globalization;
using Rocket.Prinefen.SDK;
using Rocket.Prinefen.Repository.Factory;

namespace Rocket.PRINEFEN.ELSANIA
{
    internal class TrucoreHttpFileTransferClient : AbstractApiClient, IFileTransferClient
    {
        /// <summary>
        /// Upper bound of file bytes carried by one POST: 3 × 1024 × 1024 = 3,145,728.
        /// </summary>
        int chunkSize = 3 * 1024 * 1024;

        private int port;
        private string address;

        /// <summary>
        /// Sets process-wide connection defaults once for the type. It allows up to 10 concurrent
        /// connections per host and turns off the Expect: 100-continue handshake, so each POST body
        /// is sent without first waiting for a server go-ahead.
        /// </summary>
        static TrucoreHttpFileTransferClient()
        {
            ServicePointManager.DefaultConnectionLimit = 10;
            ServicePointManager.Expect100Continue = false;
        }

        /// <summary>
        /// The address serves two purposes. It is the prefix for upload.aspx and download.aspx, and
        /// it is the baseUrl that GetAsync in the base client uses for the size query. Setting
        /// SecurityProtocol limits every ServicePointManager connection in the process to TLS 1.2,
        /// not only this client's connections.
        /// </summary>
        public void Initialize(string address, int port, ELSANIAKeyPair serviceUserKeyPair, ProxySettings proxySettings)
        {
            this.address = address;
            this.port = port;
            this.proxySettings = proxySettings;
            this.baseUrl = address;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Resumable upload. The server-reported byte count becomes the offset where reading and
        /// sending restart.
        /// </summary>
        public async Task UploadFileAsync(IIdentityToken authenticationToken,
            FileInfo file, string fileGuid, string packageID, IProgress<FileTransferProgress> progress, CancellationToken ct = default(CancellationToken))
        {

            // The package ID goes into the query as given. The bare file name is URL-encoded
            // because it may hold spaces or reserved characters.
            var uploadedBytes = await GetAsync<long>(
                string.Format(@"api/elsania/GetFileSizeInStorage?packageID={0}&fileName={1}", packageID, WebUtility.UrlEncode(file.Name)), authenticationToken).ConfigureAwait(false);
            // more stored than the file holds: another file of this name was stored, so it is sent again from the start
            if (uploadedBytes > file.Length)
                uploadedBytes = 0;

            // Example: for a 10 MB file with 6 MB already stored, the upload starts at byte
            // 6,291,456 and sends only the last 4 MB.
            await UploadFileAsync(authenticationToken, address + "/upload.aspx", file, file.Length, packageID, progress, ct, uploadedBytes, fileGuid);

        }

        /// <summary>
        /// Same as the overload above with a null fileGuid.
        /// </summary>
        public async Task UploadFileAsync(IIdentityToken authenticationToken,
          FileInfo file, string packageID, IProgress<FileTransferProgress> progress, CancellationToken ct = default(CancellationToken))
        {
            await UploadFileAsync(authenticationToken, file, null, packageID, progress, ct);
        }

        /// <summary>
        /// Sends the file from startByte to its end, one chunk per request. It returns the full
        /// path and the total byte count joined by "|".
        /// </summary>
        private async Task<string> UploadFileAsync(IIdentityToken token, string url, FileInfo file, long fileSize,
          string packageID, IProgress<FileTransferProgress> progress, CancellationToken ct = default(CancellationToken), long startByte = 0, string fileGuid = null)
        {
            int readBytes = 0;

            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing.
            using (var fileStream = new System.IO.FileStream(file.FullName,
                  FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (startByte > 0)
                    fileStream.Seek(startByte, SeekOrigin.Begin);

                long totalBytesUploaded = startByte;
                do
                {
                    // If the file grew since the caller measured it, the target size grows with
                    // it, so data appended during the upload is also sent.
                    if (fileSize < fileStream.Length)
                        fileSize = fileStream.Length;

                    ct.ThrowIfCancellationRequested();

                    byte[] buffer;
                    // The buffer holds a full chunk or just the remainder. Example: fileSize 7 MB
                    // and startByte 6 MB give a 1 MB buffer. When startByte equals fileSize the
                    // buffer is empty, the read returns 0 and the loop ends.
                    if (startByte + chunkSize < fileSize)
                        buffer = new byte[chunkSize];
                    else
                        buffer = new byte[fileSize - startByte];

                    readBytes = await fileStream.ReadAsync(
                        buffer, 0, buffer.Length, ct).ConfigureAwait(false);

                    if (readBytes > 0)
                    {
                        // FileName carries the full local path, not just the name. The server gets
                        // this path both in the JSON and as the form part's name.
                        var chunk = new ChunkData()
                        {
                            PackageID = packageID,
                            FileName = file.FullName,
                            FileSize = fileSize,
                            StartByte = startByte,
                            FileGuid = fileGuid
                        };

                        // Each call returns the number of bytes it wrote to the request, so the
                        // total tracks what the server accepted.
                        totalBytesUploaded += await UploadFileDataAsync(token, url, chunk, buffer,
                            totalBytesUploaded, progress, ct).ConfigureAwait(false);

                        // The offset always advances by a whole chunk. Example for a 7 MB file:
                        // 0→3 MB→6 MB→9 MB, and 9 MB > 7 MB breaks out. For exactly 6 MB, the loop
                        // stops at 6 MB without breaking. The next pass reads 0 bytes and the
                        // while condition ends the loop.
                        startByte += chunkSize;
                        if (startByte > fileSize)
                            break;
                    }
                    else
                        if (startByte < fileSize)
                        await Task.Delay(3000);

                } while (readBytes > 0 || startByte < fileSize);

                return file.FullName + "|" + totalBytesUploaded.ToString();
            }
        }

        /// <summary>
        /// Writes the multipart preamble for one chunk. First comes a "data" part holding the
        /// ChunkData as JSON. Then comes the file part header, whose name and filename are both
        /// chunk.FileName, with an octet-stream content type. It ends with the blank line after
        /// which the raw bytes must follow. The boundary passed in already carries the leading
        /// "--".
        /// </summary>
        private void SetHeader(MemoryStream memStream, string boundary, ChunkData chunk)
        {
            var buffer = Encoding.ASCII.GetBytes(boundary + "\r\n");
            memStream.Write(buffer, 0, buffer.Length);

            buffer = Encoding.ASCII.GetBytes(
                string.Format("Content-Disposition: form-data; name=\"{0}\"{1}{1}", "data", "\r\n"));
            memStream.Write(buffer, 0, buffer.Length);

            // The JSON and the file-part header are UTF-8 encoded because paths may contain
            // non-ASCII characters. The fixed header text is plain ASCII.
            buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(chunk) + "\r\n");
            memStream.Write(buffer, 0, buffer.Length);

            buffer = Encoding.ASCII.GetBytes(boundary + "\r\n");
            memStream.Write(buffer, 0, buffer.Length);

            buffer = Encoding.UTF8.GetBytes(
                string.Format("Content-Disposition: form-data; " +
                        "name=\"{0}\"; filename=\"{1}\"{2}",
                        chunk.FileName, chunk.FileName, "\r\n"));
            memStream.Write(buffer, 0, buffer.Length);

            buffer = Encoding.ASCII.GetBytes(
                string.Format("Content-Type: {0}{1}{1}",
                  "application/octet-stream", "\r\n"));
            memStream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Builds the preamble in a different form layout. It writes separate plain fields
        /// Command=PutFile, TransID=PackageID and StartByte, then the same file part header as
        /// SetHeader.
        /// </summary>
        private void SetOldHeader(MemoryStream memStream, string boundary, ChunkData chunk)
        {
            var buffer = Encoding.ASCII.GetBytes(boundary + "\r\n");
            memStream.Write(buffer, 0, buffer.Length);

            buffer = Encoding.ASCII.GetBytes(
                string.Format("Content-Disposition: form-data; name=\"{0}\"{1}{1}",
                  "Command", "\r\n"));
            memStream.Write(buffer, 0, buffer.Length);

            buffer = Encoding.UTF8.GetBytes("PutFile" + "\r\n");
            memStream.Write(buffer, 0, buffer.Length);

            buffer = Encoding.ASCII.GetBytes(boundary + "\r\n");
            memStream.Write(buffer, 0, buffer.Length);
            buffer = Encoding.ASCII.GetBytes(
                string.Format("Content-Disposition: form-data; name=\"{0}\"{1}{1}",
                  "TransID", "\r\n"));
            memStream.Write(buffer, 0, buffer.Length);
            buffer = Encoding.UTF8.GetBytes(chunk.PackageID + "\r\n");
            memStream.Write(buffer, 0, buffer.Length);

            buffer = Encoding.ASCII.GetBytes(boundary + "\r\n");
            memStream.Write(buffer, 0, buffer.Length);
            buffer = Encoding.ASCII.GetBytes(
                string.Format("Content-Disposition: form-data; name=\"{0}\"{1}{1}",
                  "StartByte", "\r\n"));
            memStream.Write(buffer, 0, buffer.Length);
            buffer = Encoding.UTF8.GetBytes(chunk.StartByte.ToString() + "\r\n");
            memStream.Write(buffer, 0, buffer.Length);

            // Write the file data to the stream.
            buffer = Encoding.ASCII.GetBytes(boundary + "\r\n");
            memStream.Write(buffer, 0, buffer.Length);
            buffer = Encoding.UTF8.GetBytes(
                string.Format("Content-Disposition: form-data; " +
                        "name=\"{0}\"; filename=\"{1}\"{2}",
                        chunk.FileName, chunk.FileName, "\r\n"));
            memStream.Write(buffer, 0, buffer.Length);

            buffer = Encoding.ASCII.GetBytes(
                string.Format("Content-Type: {0}{1}{1}",
                  "application/octet-stream", "\r\n"));
            memStream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Posts one chunk and returns the number of file bytes written. On a socket or web failure
        /// it calls itself again with attempt+1, so the same chunk is resent as a brand-new
        /// request.
        /// </summary>
        private async Task<int> UploadFileDataAsync(IIdentityToken token, string url, ChunkData chunk,
          byte[] fileData, long bytesAlreadyUploaded, IProgress<FileTransferProgress> progress,
          CancellationToken ct = default(CancellationToken), int attempt = 1)
        {
            var request = WebRequest.Create(url) as HttpWebRequest;

            if (proxySettings != null)
                request.Proxy = CreateProxy();
            else
                request.Proxy = new WebProxy();


            // The configured Timeout is in minutes. Example: a setting of 5 gives 1000 × 60 × 5 =
            // 300,000 ms.
            request.Timeout = 1000 * 60 * IdentityConfig.Settings.Timeout;
            request.Headers.Add("Authorization", "Bearer " + token.JWT);
            request.Method = "POST";
            // A tick-based hex boundary is unlikely to occur in the payload. The header value
            // omits the dashes that the body delimiters add below.
            var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x", NumberFormatInfo.InvariantInfo);
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            boundary = "--" + boundary;

            byte[] headerBytes;
            using (var memStream = new MemoryStream())
            {
                SetHeader(memStream, boundary, chunk);
                headerBytes = memStream.ToArray();
            }

            var newLineBytes = Encoding.ASCII.GetBytes("\r\n");
            // The closing delimiter is the boundary with a trailing "--", which ends the multipart
            // body.
            var boundaryBuffer = Encoding.ASCII.GetBytes(boundary + "--" + "\r\n");

            // Must equal the bytes written below: header, chunk data, CRLF and closing boundary.
            // HttpWebRequest rejects a body whose size differs from ContentLength.
            request.ContentLength = fileData.Length + headerBytes.Length + newLineBytes.Length + boundaryBuffer.Length;

            // Records that the token fired inside the write loop. The catch block can then rethrow
            // it as an OperationCanceledException tied to ct.
            var isCancelled = false;
            try
            {
                var written = 0;
                using (var requestStream = request.GetRequestStream())
                {
                    // write file header
                    requestStream.Write(headerBytes, 0, headerBytes.Length);
                    requestStream.Flush();

                    // write file data in chunks
                    bool isMoreBytes = true;
                    int offset = 0;
                    // The chunk is written in 1 MB slices so cancellation is checked between
                    // slices. Example: a 3 MB chunk goes as three 1,048,576-byte writes, and a 1.5
                    // MB chunk as 1 MB then 0.5 MB.
                    int size = 1024 * 1024; // 1Mb chunks
                    do
                    {
                        if (ct.IsCancellationRequested)
                            isCancelled = true;
                        ct.ThrowIfCancellationRequested();

                        if (offset + size > fileData.Length)
                            size = fileData.Length - offset;

                        requestStream.Write(fileData, offset, size);
                        offset += size;
                        written += size;

                        if (offset >= fileData.Length)
                            isMoreBytes = false;

                        // Progress is reported after every slice except the last one. The last
                        // report waits until the server has answered.
                        if (progress != null & isMoreBytes)
                            progress.Report(new FileTransferProgress()
                            {
                                BytesExchanged = bytesAlreadyUploaded + written,
                                FileName = chunk.FileName,
                                FileSize = chunk.FileSize
                            });

                    } while (isMoreBytes);

                    // write file footer
                    requestStream.Write(newLineBytes, 0, newLineBytes.Length);
                    requestStream.Write(boundaryBuffer, 0, boundaryBuffer.Length);
                    requestStream.Flush();

                }

                // GetResponse waits for the server's verdict on this chunk. Error statuses
                // normally arrive as a WebException. A non-exception status other than 200 is
                // turned into a DataExchangeException carrying the response body, or the status
                // text if the body is empty.
                using (var response = (HttpWebResponse)request.GetResponse())
                {

                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        string message = string.Empty;
                        using (var stream = response.GetResponseStream())
                        {
                            using (var reader = new System.IO.StreamReader(stream))
                            {
                                message = reader.ReadToEnd();
                            }
                        }
                        if (message == string.Empty)
                            message = response.StatusDescription;

                        throw new DataExchangeException(message, (int)response.StatusCode);
                    }
                }
                if (progress != null)
                    progress.Report(new FileTransferProgress()
                    {
                        BytesExchanged = bytesAlreadyUploaded + written,
                        FileName = chunk.FileName,
                        FileSize = chunk.FileSize
                    });
                return written;
            }
            catch (Exception e)
            {
                if (isCancelled)
                    throw new OperationCanceledException(ct);

                // 401 and 403 are raised at once with their status code. Resending would fail the
                // same way.
                if (e is WebException)
                {
                    var response = (HttpWebResponse)((WebException)e).Response;
                    if (response != null)
                    {
                        var status = response.StatusCode;
                        if (status == System.Net.HttpStatusCode.Unauthorized || status == System.Net.HttpStatusCode.Forbidden)
                            throw new DataExchangeException(response.StatusDescription, (int)status);
                    }
                }

                // Anything other than a socket or web failure is rethrown unchanged. So is a
                // failure on attempt 4: attempts 1 to 3 each lead to one retry, for at most four
                // tries per chunk.
                if (!(e is SocketException || e is WebException || (e.InnerException != null && e.InnerException is SocketException)) || attempt > 3)
                    throw;

                // the failed response's connection goes back before the retry
                (e as WebException)?.Response?.Dispose();
                attempt++;
                await Task.Delay(TimeSpan.FromSeconds(1));
                // The retry keeps the same bytesAlreadyUploaded, so progress restarts from the
                // same base for this chunk.
                return await UploadFileDataAsync(token, url, chunk, fileData, bytesAlreadyUploaded, progress, ct, attempt);

            }
        }

        /// <summary>
        /// Download without a file GUID. A null GUID is formatted as an empty fileGuid value in the
        /// query string.
        /// </summary>
        public async Task DownloadFileAsync(IIdentityToken authenticationToken, string packageID, string fileName,
           string targetDir, IProgress<FileTransferProgress> progress, CancellationToken ct = default(CancellationToken))
        {
            await DownloadFileAsync(authenticationToken, address, packageID, fileName, null,
                targetDir, progress, ct, 1);
        }

        /// <summary>
        /// Credentials are set only when both the user name and the password are non-empty.
        /// Otherwise the process's default credentials are offered to the proxy.
        /// </summary>
        private IWebProxy CreateProxy()
        {
            var proxy = new WebProxy(proxySettings.Address, proxySettings.Port);
            if (!string.IsNullOrEmpty(proxySettings.UserName) && !string.IsNullOrEmpty(proxySettings.Password))
            {
                proxy.Credentials = new NetworkCredential(proxySettings.UserName, proxySettings.Password);
                proxy.UseDefaultCredentials = false;
            }
            else
                proxy.UseDefaultCredentials = true;

            return proxy;
        }

        /// <summary>
        /// Downloads one file into targetDir. If a local copy exists, it resumes from that copy's
        /// length. On a socket or web failure it calls itself again with attempt+1 after a
        /// one-second pause.
        /// </summary>
        private async Task DownloadFileAsync(IIdentityToken token, string baseUrl, string packageID, string fileName, string fileGuid,
            string targetDir, IProgress<FileTransferProgress> progress, CancellationToken ct = default(CancellationToken), int attempt = 1)
        {
            // Only the name part of fileName is used locally, so any directories in the
            // server-side name are dropped.
            var filePath = Path.Combine(targetDir, Path.GetFileName(fileName));
            long startByte = 0;
            var fileInfo = new FileInfo(filePath);

            // Example: a 2,097,152-byte partial file already on disk makes the request ask the
            // server to start at byte 2,097,152.
            if (fileInfo.Exists)
                startByte = fileInfo.Length;

            var url = baseUrl + string.Format(@"/download.aspx?packageID={0}&fileName={1}&startByte={2}&fileGuid={3}",
                packageID, WebUtility.UrlEncode(fileName), startByte, fileGuid);

            var request = WebRequest.Create(url) as HttpWebRequest;

            if (proxySettings != null)
                request.Proxy = CreateProxy();
            else
                request.Proxy = new WebProxy();

            // The download timeout is fixed at 3 minutes and does not use the configured setting.
            request.Timeout = 1000 * 60 * 3;

            // Registration tokens send their own header name and value. All other tokens send a
            // Bearer JWT.
            if (token is RegistrationRequestToken)
                request.Headers.Add(token.GetHeaderName(), token.AuthenticationToken);
            else
                request.Headers.Add("Authorization", "Bearer " + token.JWT);

            request.Method = "GET";

            fileName = Path.GetFileName(fileName);
            var chunkData = new ChunkData()
            {
                FileName = fileName,
                PackageID = packageID,
                StartByte = startByte,
                FileGuid = fileGuid
            };

            bool disconnected = false;

            if (!Directory.Exists(targetDir))
                Directory.CreateDirectory(targetDir);
            filePath = Path.Combine(targetDir, Path.GetFileName(fileName));
            try
            {

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    // A non-200 status that did not raise an exception becomes a
                    // DataExchangeException. Its message is the response body, or the status text
                    // when the body is empty.
                    if (response?.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        string message = string.Empty;
                        using (var stream = response?.GetResponseStream())
                        {
                            if (stream != null)
                            {
                                using (var reader = new StreamReader(stream))
                                {
                                    message = reader.ReadToEnd();
                                }
                            }
                            else
                            {
                                message = ErrorMessages.RESPONSE_OBTAIN_ERROR_MESSAGE;
                            }
                        }
                        if (message == string.Empty)
                            message = response?.StatusDescription;

                        throw new DataExchangeException(message, (int)response?.StatusCode);
                    }

                    using (var httpStream = response?.GetResponseStream())
                    {
                        if (httpStream != null)
                        {
                            using (var fileStream = File.OpenWrite(filePath))
                            {
                                // File.OpenWrite neither truncates nor appends. If the local
                                // length still matches startByte, the stream seeks to the end to
                                // append. Otherwise chunkData.StartByte is reset and writing
                                // begins at position 0 over the existing bytes.
                                if (startByte > 0)
                                {
                                    if (fileStream.Length == startByte)
                                    {
                                        fileStream.Seek(fileStream.Length, SeekOrigin.Begin);
                                    }
                                    else
                                        chunkData.StartByte = 0;

                                }

                                // Counting starts at startByte so that progress shows the whole
                                // file, not just this response.
                                var totalRead = startByte;

                                var buffer = new byte[4096];
                                bool isMoreToRead = true;
                                // The total size defaults to the response's ContentLength. A
                                // File-Size header, when present, overrides it.
                                long fileSize = response.ContentLength;
                                if (!String.IsNullOrEmpty(response.Headers.Get("File-Size")))
                                    fileSize = long.Parse(response.Headers.Get("File-Size"));
                                do
                                {
                                    ct.ThrowIfCancellationRequested();
                                    // The read is synchronous in 4 KB blocks. Cancellation is
                                    // checked only between blocks.
                                    var read = httpStream.Read(buffer, 0, buffer.Length);
                                    if (read == 0)
                                    {
                                        isMoreToRead = false;
                                    }
                                    else
                                    {
                                        fileStream.Write(buffer, 0, read);
                                        // Flushing after each block keeps the on-disk length
                                        // current. A retry measures resume progress from that
                                        // length.
                                        fileStream.Flush();
                                        totalRead += read;

                                        if (progress != null)
                                            progress.Report(new FileTransferProgress()
                                            {
                                                FileName = fileName,
                                                BytesExchanged = totalRead,
                                                FileSize = fileSize
                                            });

                                    }

                                } while (isMoreToRead);
                            }
                        }
                        else
                        {
                            throw new DataExchangeException(ErrorMessages.RESPONSE_OBTAIN_ERROR_MESSAGE, ErrorMessages.RESPONSE_OBTAIN_ERROR_ID);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (e is WebException)
                {
                    var response = (HttpWebResponse)((WebException)e).Response;
                    if (response != null)
                    {
                        var status = response.StatusCode;
                        // As in the upload path, 401 and 403 are raised at once and are never
                        // retried.
                        if (status == System.Net.HttpStatusCode.Unauthorized || status == System.Net.HttpStatusCode.Forbidden)
                            throw new DataExchangeException(response.StatusDescription, (int)status);
                    }
                }
                // This check also accepts a WebException wrapped as the inner exception. Attempts
                // 1 to 3 lead to a retry; a failure on attempt 4 is rethrown.
                if (!(e is SocketException || e is WebException || (e.InnerException != null && (e.InnerException is SocketException || e.InnerException is WebException))) || attempt > 3)
                    throw;
                (e as WebException)?.Response?.Dispose();

                if (e is SocketException || e is WebException || (e.InnerException != null && (e.InnerException is SocketException || e.InnerException is WebException)))
                    disconnected = true;
            }

            if (disconnected)
            {
                attempt++;
                if (fileInfo.Exists)
                {
                    startByte = fileInfo.Length;
                }
                await Task.Delay(TimeSpan.FromSeconds(1));
                // The recursive call builds a new FileInfo for the same path. It therefore resumes
                // from however many bytes reached disk before the failure.
                await DownloadFileAsync(token, baseUrl, packageID, fileName, fileGuid, targetDir, progress, ct, attempt);
            }

        }

        /// <summary>
        /// Reports success without any network check.
        /// </summary>
        public bool Ping()
        {
            return true;
        }

        public void Cancel()
        {
        }

        /// <summary>
        /// Identifies this client's transport as HTTPS.
        /// </summary>
        public Protocols GetProtocol()
        {
            return Protocols.HTTPS;
        }

        /// <summary>
        /// Download with a GUID, which is passed to the server as the fileGuid query parameter.
        /// </summary>
        public async Task DownloadFileAsync(IIdentityToken authenticationToken, string packageID, string fileName,
         string fileGuid, string targetDir, IProgress<FileTransferProgress> progress, CancellationToken ct = default(CancellationToken))
        {
            await DownloadFileAsync(authenticationToken, address, packageID, fileName, fileGuid,
                targetDir, progress, ct, 1);
        }
    }
}
