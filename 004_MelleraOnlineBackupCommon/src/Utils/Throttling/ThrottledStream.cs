using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Mellera.OnlineBackup.Common.Utils.Throttling
{
    /// <summary>
    /// Passes reads and writes to the wrapped stream and waits after each one as long as needed
    /// to keep the bytes moved since the stream was made to NetworkThrottling.MaxTransferSpeed a
    /// second. Disposing it disposes the wrapped stream.
    /// </summary>
    public class ThrottledStream : Stream
    {
        private readonly Stream m_BaseStream;
        private readonly Stopwatch m_Stopwatch = Stopwatch.StartNew();
        private long m_TransferredBytes;

        public ThrottledStream(Stream baseStream)
        {
            m_BaseStream = baseStream;
        }

        public override bool CanRead => m_BaseStream.CanRead;
        public override bool CanSeek => m_BaseStream.CanSeek;
        public override bool CanWrite => m_BaseStream.CanWrite;
        public override long Length => m_BaseStream.Length;

        public override long Position
        {
            get => m_BaseStream.Position;
            set => m_BaseStream.Position = value;
        }

        public override void Flush() => m_BaseStream.Flush();
        public override long Seek(long offset, SeekOrigin origin) => m_BaseStream.Seek(offset, origin);
        public override void SetLength(long value) => m_BaseStream.SetLength(value);

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = m_BaseStream.Read(buffer, offset, count);
            Thread.Sleep(GetDelay(read));
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            m_BaseStream.Write(buffer, offset, count);
            Thread.Sleep(GetDelay(count));
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            int read = await m_BaseStream.ReadAsync(buffer, offset, count, cancellationToken);
            await Task.Delay(GetDelay(read), cancellationToken);
            return read;
        }

        public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            await m_BaseStream.WriteAsync(buffer, offset, count, cancellationToken);
            await Task.Delay(GetDelay(count), cancellationToken);
        }

        /// <summary>
        /// How long to wait so that the bytes moved so far have taken at least bytes / limit
        /// seconds.
        /// </summary>
        private TimeSpan GetDelay(int bytes)
        {
            m_TransferredBytes += bytes;

            long maxTransferSpeed = NetworkThrottling.Instance.MaxTransferSpeed;
            if (maxTransferSpeed <= 0)
                return TimeSpan.Zero;

            TimeSpan delay = TimeSpan.FromSeconds((double)m_TransferredBytes / maxTransferSpeed) - m_Stopwatch.Elapsed;
            return delay > TimeSpan.Zero ? delay : TimeSpan.Zero;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_BaseStream.Dispose();

            base.Dispose(disposing);
        }
    }
}
