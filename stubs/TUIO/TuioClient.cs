// Replacement for the TUIO client library, which no package registry serves, written from this
// project's only caller, TalraNia.Multitouch.WPF.InputTUIO, with the members it calls. TuioClient
// listens for TUIO 1.1 cursor messages (/tuio/2Dcur alive, set and fseq in OSC bundles over UDP,
// port 3333), keeps the list of live cursors and, at each frame's fseq, calls removeTuioCursor,
// addTuioCursor and updateTuioCursor on the listeners, then refresh. Other profiles (objects,
// blobs) are ignored, so addTuioObject, updateTuioObject and removeTuioObject are never called.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TUIO
{
    public interface TuioListener
    {
        void addTuioObject(TuioObject tobj);
        void updateTuioObject(TuioObject tobj);
        void removeTuioObject(TuioObject tobj);
        void addTuioCursor(TuioCursor tcur);
        void updateTuioCursor(TuioCursor tcur);
        void removeTuioCursor(TuioCursor tcur);
        void refresh(TuioTime frameTime);
    }

    /// <summary>
    /// An object of the 2Dobj profile; that profile is not read.
    /// </summary>
    public class TuioObject
    {
    }

    /// <summary>
    /// The frame passed to refresh; the listeners read nothing from it.
    /// </summary>
    public class TuioTime
    {
    }

    /// <summary>
    /// A position normalised to 0..1 on both axes.
    /// </summary>
    public class TuioPoint
    {
        readonly float x, y;

        internal TuioPoint(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float getScreenX(int width) { return x * width; }
        public float getScreenY(int height) { return y * height; }
    }

    public class TuioCursor
    {
        readonly long sessionId;
        internal TuioPoint Position;

        internal TuioCursor(long sessionId, TuioPoint position)
        {
            this.sessionId = sessionId;
            Position = position;
        }

        public long getSessionID() { return sessionId; }
        public TuioPoint getPosition() { return Position; }
    }

    public class TuioClient
    {
        const int Port = 3333;

        readonly List<TuioListener> listeners = new List<TuioListener>();
        readonly Dictionary<long, TuioCursor> cursors = new Dictionary<long, TuioCursor>();
        // The frame being received: the alive list and the positions set since the last fseq.
        List<long> frameAlive = new List<long>();
        readonly Dictionary<long, TuioPoint> frameSet = new Dictionary<long, TuioPoint>();
        int lastFrame;
        UdpClient socket;

        public void addTuioListener(TuioListener listener)
        {
            lock (listeners) listeners.Add(listener);
        }

        public void removeAllTuioListeners()
        {
            lock (listeners) listeners.Clear();
        }

        public void connect()
        {
            socket = new UdpClient(Port);
            UdpClient s = socket;
            Thread thread = new Thread(() => Receive(s)) { IsBackground = true, Name = "TuioClient" };
            thread.Start();
        }

        /// <summary>
        /// Closing the socket ends the receiving thread; it is not waited for, since a listener
        /// may be waiting on the thread that disconnects.
        /// </summary>
        public void disconnect()
        {
            if (socket != null)
                socket.Close();
            socket = null;
        }

        void Receive(UdpClient s)
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] packet;
                try { packet = s.Receive(ref from); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                try { ReadPacket(packet, 0, packet.Length); }
                // A malformed packet is dropped.
                catch (ArgumentException) { }
                catch (IndexOutOfRangeException) { }
            }
        }

        // OSC: a bundle is "#bundle", an 8-byte time tag, then elements each preceded by its
        // size; a message is an address, a type tag string ",..." and the arguments, all
        // big-endian and padded to 4 bytes.
        void ReadPacket(byte[] data, int start, int end)
        {
            int pos = start;
            string address = ReadString(data, ref pos);
            if (address == "#bundle")
            {
                pos += 8;
                while (pos + 4 <= end)
                {
                    int size = ReadInt(data, ref pos);
                    if (size < 0 || pos + size > end)
                        throw new ArgumentException("OSC bundle element out of range");
                    ReadPacket(data, pos, pos + size);
                    pos += size;
                }
                return;
            }
            if (address != "/tuio/2Dcur" || pos >= end)
                return;
            string types = ReadString(data, ref pos);
            List<object> args = new List<object>();
            for (int i = 1; i < types.Length; i++)
            {
                switch (types[i])
                {
                    case 'i': args.Add(ReadInt(data, ref pos)); break;
                    case 'f': args.Add(ReadFloat(data, ref pos)); break;
                    case 's': args.Add(ReadString(data, ref pos)); break;
                    default: return;
                }
            }
            Read2Dcur(args);
        }

        static int ReadInt(byte[] data, ref int pos)
        {
            int v = (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
            pos += 4;
            return v;
        }

        static float ReadFloat(byte[] data, ref int pos)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(ReadInt(data, ref pos)), 0);
        }

        static string ReadString(byte[] data, ref int pos)
        {
            int zero = Array.IndexOf(data, (byte)0, pos);
            if (zero < 0)
                throw new ArgumentException("OSC string not terminated");
            string s = Encoding.ASCII.GetString(data, pos, zero - pos);
            pos = (zero + 4) & ~3;
            return s;
        }

        // /tuio/2Dcur alive s_id...; set s_id x y X Y m; fseq f_id.
        void Read2Dcur(List<object> args)
        {
            if (args.Count == 0 || !(args[0] is string))
                return;
            switch ((string)args[0])
            {
                case "alive":
                    frameAlive = new List<long>();
                    for (int i = 1; i < args.Count; i++)
                        if (args[i] is int) frameAlive.Add((int)args[i]);
                    break;
                case "set":
                    if (args.Count >= 4 && args[1] is int && args[2] is float && args[3] is float)
                        frameSet[(int)args[1]] = new TuioPoint((float)args[2], (float)args[3]);
                    break;
                case "fseq":
                    if (args.Count >= 2 && args[1] is int)
                        EndFrame((int)args[1]);
                    break;
            }
        }

        void EndFrame(int frame)
        {
            // A frame older than the last one is late and dropped (fseq -1 is always taken); a far
            // older one means the tracker restarted its count.
            bool late = frame > 0 && frame <= lastFrame && lastFrame - frame < 100;
            if (!late)
            {
                if (frame > 0)
                    lastFrame = frame;
                TuioListener[] current;
                lock (listeners) current = listeners.ToArray();

                foreach (long id in new List<long>(cursors.Keys))
                {
                    if (frameAlive.Contains(id)) continue;
                    TuioCursor gone = cursors[id];
                    cursors.Remove(id);
                    foreach (TuioListener l in current) l.removeTuioCursor(gone);
                }
                foreach (long id in frameAlive)
                {
                    TuioPoint p;
                    if (!frameSet.TryGetValue(id, out p)) continue;
                    TuioCursor c;
                    if (!cursors.TryGetValue(id, out c))
                    {
                        c = new TuioCursor(id, p);
                        cursors.Add(id, c);
                        foreach (TuioListener l in current) l.addTuioCursor(c);
                    }
                    else
                    {
                        c.Position = p;
                        foreach (TuioListener l in current) l.updateTuioCursor(c);
                    }
                }
                TuioTime time = new TuioTime();
                foreach (TuioListener l in current) l.refresh(time);
            }
            frameSet.Clear();
        }
    }
}
