using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace AiHub;

/// <summary>
/// Writes the pieces of one file at their offsets, one write at a time, into the temp file.
/// </summary>
public class DownloadFileWriter : IDisposable
{
    private readonly FileStream r_stream;
    private readonly SemaphoreSlim r_lock = new(1, 1);

    public DownloadFileWriter(string path, bool create)
    {
        r_stream = new FileStream(path, create ? FileMode.Create : FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
    }

    public async Task WriteAsync(byte[] buffer, int offset, int count, long position, CancellationToken cancellationToken)
    {
        await r_lock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            r_stream.Position = position;
            await r_stream.WriteAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            r_lock.Release();
        }
    }

    /// <summary>
    /// Records the progress after the data (at dataLength) and cuts the file there.
    /// </summary>
    internal async Task SaveAsync(DownloadTempFile tempFile, long dataLength)
    {
        await r_lock.WaitAsync().ConfigureAwait(false);
        try
        {
            var trailer = tempFile.ToTrailer();
            r_stream.Position = dataLength;
            await r_stream.WriteAsync(trailer, 0, trailer.Length).ConfigureAwait(false);
            r_stream.SetLength(dataLength + trailer.Length);
            await r_stream.FlushAsync().ConfigureAwait(false);
        }
        finally
        {
            r_lock.Release();
        }
    }

    /// <summary>
    /// Cuts the file to its data, dropping the progress record.
    /// </summary>
    internal void SetLength(long length)
    {
        r_lock.Wait();
        try
        {
            r_stream.SetLength(length);
            r_stream.Flush();
        }
        finally
        {
            r_lock.Release();
        }
    }

    public void Dispose()
    {
        r_stream.Dispose();
        r_lock.Dispose();
    }
}
