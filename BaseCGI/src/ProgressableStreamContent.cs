/*
 * Sends a file as an HTTP request body in 4096-byte blocks and raises OnProgress with the fraction
 * sent, before the first block and after each one. The HTTP stack calls TryComputeLength for the
 * body's length, then SerializeToStreamAsync to copy the file. Both read the same FileStream, and
 * a cancelled token stops the copy between blocks.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BaseCGI
{
    /// <summary>
    /// An upload body over a file: it streams the file in blocks, reports the share sent (0 to 1)
    /// after each block, and stops when the token is cancelled.
    /// </summary>
    public class ProgressableStreamContent : HttpContent
    {
        #region Constructors

        public ProgressableStreamContent(FileStream content, CancellationToken cancelToken)
        {
            _content = content;
            _cancelToken = cancelToken;
        }

        #endregion Constructors

        #region Methods

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            var buffer = new byte[BUFFER_SIZE];
            long size = _content.Length;
            long uploaded = 0;

            // Rewinds first, so a repeated serialization sends the whole file from its start and
            // the progress starts again from 0.
            _content.Position = 0;
            Report(0, size);
            while (true)
            {
                // Cancellation is checked before each block and also passed into the read and the
                // write. Either throws OperationCanceledException out of the send.
                _cancelToken.ThrowIfCancellationRequested();
                int length = await _content.ReadAsync(buffer, 0, buffer.Length, _cancelToken);
                // ReadAsync returns 0 at the end of the file, which ends the loop.
                if (length <= 0) break;

                await stream.WriteAsync(buffer, 0, length, _cancelToken);
                uploaded += length;
                Report(uploaded, size);
            }
        }

        protected override bool TryComputeLength(out long length)
        {
            // Always the whole file's length, whatever the position, which agrees with the rewind
            // done before copying.
            length = _content.Length;
            return true;
        }

        private void Report(long uploaded, long size)
        {
            if (null != OnProgress)
            {
                // An empty file counts as done, so 0 of 0 reports 1.0 instead of dividing by zero;
                // 8192 of 10000 bytes reports 0.8192.
                OnProgress(size == 0 ? 1.0 : (double)uploaded / size);
            }
        }

        #endregion Methods

        #region Fields

        private const int BUFFER_SIZE = 4096;

        private readonly FileStream _content;

        private readonly CancellationToken _cancelToken;

        #endregion Fields

        #region Events

        public event BaseCGI.ProgressChangeMethod OnProgress;

        #endregion Events
    }
}
