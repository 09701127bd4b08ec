// Replaces Remoting (the product's remote-object library, not served by any registry): the
// frames both transports exchange. Each frame is a 4-byte little-endian length and UTF-8 JSON.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Remoting
{
    internal enum FrameKind
    {
        Call = 1,
        GetField = 2,
        Subscribe = 3,
        Unsubscribe = 4,
        Response = 5,
        Event = 6
    }

    internal sealed class RemoteError
    {
        public string Type;
        public string Message;
        public string StackTrace;
    }

    internal sealed class Frame
    {
        public FrameKind Kind;
        public long Id;
        public string Contract;
        public string Member;
        public WireValue[] Args;
        public WireValue Result;
        public RemoteError Error;
    }

    internal sealed class FrameStream
    {
        const int MaxFrame = 256 * 1024 * 1024;
        static readonly JsonSerializerSettings _settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None };

        readonly Stream _stream;
        readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);

        public FrameStream(Stream stream)
        {
            _stream = stream;
        }

        public async Task WriteAsync(Frame frame)
        {
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(frame, _settings));
            var header = new byte[4];
            BinaryPrimitives.WriteInt32LittleEndian(header, body.Length);
            await _writeLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await _stream.WriteAsync(header, 0, 4).ConfigureAwait(false);
                await _stream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
                await _stream.FlushAsync().ConfigureAwait(false);
            }
            finally
            {
                _writeLock.Release();
            }
        }

        /// <summary>The next frame, or null when the other side closed the connection.</summary>
        public async Task<Frame> ReadAsync()
        {
            var header = new byte[4];
            if (!await ReadExactly(header).ConfigureAwait(false))
                return null;
            var length = BinaryPrimitives.ReadInt32LittleEndian(header);
            if (length < 0 || length > MaxFrame)
                throw new InvalidDataException("Bad frame length " + length);
            var body = new byte[length];
            if (!await ReadExactly(body).ConfigureAwait(false))
                return null;
            return JsonConvert.DeserializeObject<Frame>(Encoding.UTF8.GetString(body), _settings);
        }

        async Task<bool> ReadExactly(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = await _stream.ReadAsync(buffer, read, buffer.Length - read).ConfigureAwait(false);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }

        internal static RemoteError ToError(Exception e)
        {
            while ((e is System.Reflection.TargetInvocationException || e is AggregateException) && e.InnerException != null)
                e = e.InnerException;
            return new RemoteError { Type = e.GetType().AssemblyQualifiedName, Message = e.Message, StackTrace = e.StackTrace };
        }

        /// <summary>
        /// The remote exception as its own type when that type is allowed here and takes a message;
        /// otherwise a RemoteException naming it.
        /// </summary>
        internal static Exception FromError(RemoteError error)
        {
            Exception result = null;
            try
            {
                var type = ContractHelper.Resolve(error.Type);
                if (typeof(Exception).IsAssignableFrom(type))
                {
                    if (type.GetConstructor(new[] { typeof(string), typeof(Exception) }) != null)
                        result = (Exception)Activator.CreateInstance(type, error.Message, null);
                    else if (type.GetConstructor(new[] { typeof(string) }) != null)
                        result = (Exception)Activator.CreateInstance(type, error.Message);
                }
            }
            catch (Exception)
            {
            }
            result = result ?? new RemoteException(error.Type, error.Message);
            result.Data["RemoteStackTrace"] = error.StackTrace;
            return result;
        }
    }
}
