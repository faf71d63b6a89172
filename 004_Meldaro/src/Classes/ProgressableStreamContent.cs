/*
 * Wraps another HTTP content so that sending it reports progress. The constructor copies the
 * wrapped headers onto the wrapper. SerializeToStreamAsync copies the wrapped bytes to the request
 * stream in 4096-byte chunks and calls the callback with the bytes sent and the total. Disposing
 * the wrapper disposes the wrapped content too, so the wrapper owns it from construction on.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Meldaro.Classes
{
    /// <summary>
    /// Sends the wrapped content in chunks, reporting the bytes sent so far and the total after
    /// each chunk. The wrapped content's headers (such as the multipart boundary) are kept.
    /// </summary>
    public class ProgressableStreamContent : HttpContent
    {
        private const int BUFFER_SIZE = 4096;

        private readonly HttpContent _content;
        private readonly Action<long, long> _progress;

        public ProgressableStreamContent(HttpContent content, Action<long, long> progress)
        {
            _content = content ?? throw new ArgumentNullException(nameof(content));
            _progress = progress;

            foreach (var header in content.Headers)
            {
                Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            var buffer = new byte[BUFFER_SIZE];
            // The total is taken once, before any bytes go out. A wrapped content with no
            // Content-Length gives 0, so a progress callback must cope with a zero total.
            TryComputeLength(out long size);
            long uploaded = 0;

            using (var input = await _content.ReadAsStreamAsync())
            {
                int length;
                while ((length = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await stream.WriteAsync(buffer, 0, length);
                    uploaded += length;
                    // Example: 10000 bytes read in full buffers report 4096, then 8192, then
                    // 10000, each against the same total.
                    _progress?.Invoke(uploaded, size);
                }
            }
        }

        protected override bool TryComputeLength(out long length)
        {
            length = _content.Headers.ContentLength.GetValueOrDefault();
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _content.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
