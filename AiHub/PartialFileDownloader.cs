using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace AiHub
{
    /// <summary>
    /// Fetches one piece of a file and writes it at its own offset, so several pieces can run at
    /// once.
    /// </summary>
    public class PartialFileDownloader
    {
        private readonly HttpClient r_httpClient;
        private readonly DownloadFileWriter r_writer;
        private PartialFileInfo _partialFileInfo;
        public PartialFileInfo PartialFileInfo
        {
            get => _partialFileInfo;
        }

        private readonly DownloadFileInfo r_downloadFileInfo;
        private readonly byte[] r_buffer;
        public PartialFileDownloader(HttpClient httpClient, DownloadFileWriter writer, DownloadFileInfo downloadFileInfo, PartialFileInfo partialFileInfo, int bufferLength = 1024 * 1024)
        {
            r_httpClient = httpClient;
            r_writer = writer;
            r_downloadFileInfo = downloadFileInfo;
            _partialFileInfo = partialFileInfo;
            r_buffer = new byte[bufferLength];
        }

        private async Task<HttpResponseMessage> CreateDownloadResponseAsync(CancellationToken cancellationToken)
        {
            using var reqMsg = new HttpRequestMessage(HttpMethod.Get, r_downloadFileInfo.Uri);
            if (r_downloadFileInfo.IsResumable)
            {
                // The range runs from the current position, not the piece start, so a restarted
                // piece resumes where it stopped; both ends are inclusive.
                reqMsg.Headers.Range = new RangeHeaderValue(_partialFileInfo.Position, _partialFileInfo.To);
            }
            // Headers-only completion lets the body stream in buffer-sized reads instead of
            // loading whole.
            return await r_httpClient.SendAsync(reqMsg, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            using HttpResponseMessage response = await CreateDownloadResponseAsync(cancellationToken);
            // A range request must be answered with 206, or the body is not this piece.
            if (response.StatusCode != (r_downloadFileInfo.IsResumable ? HttpStatusCode.PartialContent : HttpStatusCode.OK))
            {
                throw new HttpRequestException($"Unexpected status {(int)response.StatusCode} from {r_downloadFileInfo.Uri}");
            }
            Stream reader = await response.Content.ReadAsStreamAsync();
            // Cancellation between reads just stops the loop without throwing.
            while (!cancellationToken.IsCancellationRequested)
            {
                int readCount = await reader.ReadAsync(r_buffer, 0, r_buffer.Length, cancellationToken).ConfigureAwait(false);
                if (readCount == 0)
                {
                    break;
                }
                // Position advances only after the write finishes, so a cancelled or failed write
                // is fetched again on resume.
                await r_writer.WriteAsync(r_buffer, 0, readCount, _partialFileInfo.Position, cancellationToken).ConfigureAwait(false);
                _partialFileInfo.Position += readCount;
            }
        }
    }
}
