// Stand-in for the network camera SDK's raw stream client NORVAVAN.NetSDK.StreamSDK ("RTSPCLIENT"),
// which NORVAVANNet2RIRCamera calls. The real client receives the camera's raw stream; this one
// takes frames from the simulated network camera (SimulatedCamera.Net) on a background thread at
// the camera's current frame rate and hands each to the grabber callback: W * H little-endian
// 16-bit counts, row after row.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace NORVAVAN.NetSDK
{
    public static class StreamSDK
    {
        public const Int32 RTSPCLIENT_SOK = 0;
        public const Int32 RTSPCLIENT_ERROR = -1;
        public const Int32 RTSPCLIENT_INVALID_HANDLE = -2;

        [StructLayout(LayoutKind.Sequential)]
        public struct streamsdk_st_buffer
        {
            public IntPtr buf_ptr;
            public Int32 buf_size;
        }

        public delegate void streamsdk_cb_grabber(Int32 error, ref streamsdk_st_buffer buffer, IntPtr user_data);

        private class Stream
        {
            public SimulatedCamera Camera;
            public streamsdk_cb_grabber Grabber;
            public IntPtr UserData;
            public Thread Thread;
            public volatile Boolean Running;
            public readonly AutoResetEvent Wake = new AutoResetEvent(false);
        }

        private static readonly Dictionary<IntPtr, Stream> Streams = new Dictionary<IntPtr, Stream>();
        private static Int64 LastHandle;

        private static Stream Find(IntPtr h)
        {
            lock (Streams)
            {
                Stream stream;
                return Streams.TryGetValue(h, out stream) ? stream : null;
            }
        }

        /// <summary>
        /// Opens a stream connection to host:port.
        /// </summary>
        public static Int32 streamsdk_create_stream(String host, UInt16 port, out IntPtr h)
        {
            h = IntPtr.Zero;
            if (!NORVAVANNetSDK.IsThisMachine(host))
                return RTSPCLIENT_ERROR;
            Stream stream = new Stream();
            stream.Camera = SimulatedCamera.Net;
            lock (Streams)
            {
                h = new IntPtr(++LastHandle);
                Streams[h] = stream;
            }
            return RTSPCLIENT_SOK;
        }
        /// <summary>
        /// Starts receiving path; each frame goes to cb.
        /// </summary>
        public static Int32 streamsdk_start_stream(IntPtr h, String path, Int32 maxPacketSize, streamsdk_cb_grabber cb, IntPtr user_data)
        {
            Stream stream = Find(h);
            if (stream == null)
                return RTSPCLIENT_INVALID_HANDLE;
            stream.Grabber = cb;
            stream.UserData = user_data;
            stream.Running = true;
            stream.Thread = new Thread(() => Run(stream));
            stream.Thread.IsBackground = true;
            stream.Thread.Name = "StreamSDK " + path;
            stream.Thread.Start();
            return RTSPCLIENT_SOK;
        }

        private static void Run(Stream stream)
        {
            SimulatedCamera camera = stream.Camera;
            IntPtr buffer = Marshal.AllocHGlobal(camera.PacketSize);
            try
            {
                DateTime next = DateTime.Now;
                while (stream.Running)
                {
                    Byte[] bytes = camera.RenderFrame();
                    Marshal.Copy(bytes, 0, buffer, bytes.Length);
                    streamsdk_st_buffer packet = new streamsdk_st_buffer { buf_ptr = buffer, buf_size = bytes.Length };
                    stream.Grabber(RTSPCLIENT_SOK, ref packet, stream.UserData);

                    next = next.AddMilliseconds(1000.0 / camera.FrameRate);
                    TimeSpan wait = next - DateTime.Now;
                    if (wait < TimeSpan.Zero)
                    {
                        next = DateTime.Now;
                        wait = TimeSpan.Zero;
                    }
                    stream.Wake.WaitOne(wait);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public static Int32 streamsdk_stop_stream(IntPtr h)
        {
            Stream stream = Find(h);
            if (stream == null)
                return RTSPCLIENT_INVALID_HANDLE;
            stream.Running = false;
            stream.Wake.Set();
            Thread thread = stream.Thread;
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
            stream.Thread = null;
            return RTSPCLIENT_SOK;
        }
        public static Int32 streamsdk_destroy_stream(IntPtr h)
        {
            if (Find(h) == null)
                return RTSPCLIENT_INVALID_HANDLE;
            streamsdk_stop_stream(h);
            lock (Streams)
                Streams.Remove(h);
            return RTSPCLIENT_SOK;
        }
    }
}
