// Small working replacement for the TUIO 1.1 client library: receives OSC bundles over UDP with /tuio/2Dobj and
// /tuio/2Dcur messages (set, alive, fseq) and turns them into object and cursor add/update/remove callbacks.
// Several clients on one port share its socket. Callbacks run on the receiving thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TUIO
{
    /// <summary>
    /// A tracked marker: position 0..1 with y down, angle in radians, speeds per second.
    /// </summary>
    public class TuioObject
    {
        private readonly long sessionId;
        private readonly int symbolId;
        private float x, y, angle, xSpeed, ySpeed, rotationSpeed;

        public TuioObject(long sessionId, int symbolId, float x, float y, float angle)
        {
            this.sessionId = sessionId;
            this.symbolId = symbolId;
            Update(x, y, angle, 0, 0, 0);
        }

        /// <summary>
        /// Unlike the library's update, this takes no TuioTime and keeps no path or acceleration;
        /// it only overwrites position, angle and speeds.
        /// </summary>
        public void Update(float x, float y, float angle, float xSpeed, float ySpeed, float rotationSpeed)
        {
            this.x = x;
            this.y = y;
            this.angle = angle;
            this.xSpeed = xSpeed;
            this.ySpeed = ySpeed;
            this.rotationSpeed = rotationSpeed;
        }

        public long getSessionID() { return sessionId; }
        public int getSymbolID() { return symbolId; }
        public float getX() { return x; }
        public float getY() { return y; }
        public float getAngle() { return angle; }
        public float getAngleDegrees() { return (float)(angle * 180 / Math.PI); }
        public float getXSpeed() { return xSpeed; }
        public float getYSpeed() { return ySpeed; }
        public float getRotationSpeed() { return rotationSpeed; }
    }

    /// <summary>
    /// A tracked finger: position 0..1 with y down.
    /// </summary>
    public class TuioCursor
    {
        private readonly long sessionId;
        private float x, y;

        public TuioCursor(long sessionId, float x, float y)
        {
            this.sessionId = sessionId;
            Update(x, y);
        }

        public void Update(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public long getSessionID() { return sessionId; }
        public float getX() { return x; }
        public float getY() { return y; }
    }

    /// <summary>
    /// The TUIO 1.1 listener also has blob callbacks and refresh, which is called at the end of
    /// each frame; this interface lacks them, so listeners get no end-of-frame call.
    /// </summary>
    public interface TuioListener
    {
        void addTuioObject(TuioObject tuioObject);
        void updateTuioObject(TuioObject tuioObject);
        void removeTuioObject(TuioObject tuioObject);
        void addTuioCursor(TuioCursor tuioCursor);
        void updateTuioCursor(TuioCursor tuioCursor);
        void removeTuioCursor(TuioCursor tuioCursor);
    }

    public class TuioClient
    {
        private static readonly Dictionary<int, Receiver> receivers = new Dictionary<int, Receiver>();

        private readonly int port;
        private readonly List<TuioListener> listeners = new List<TuioListener>();
        private Receiver receiver;

        public TuioClient(int port)
        {
            this.port = port;
        }

        public void addTuioListener(TuioListener listener)
        {
            lock (listeners)
            {
                listeners.Add(listener);
            }
        }

        public void connect()
        {
            lock (receivers)
            {
                if (!receivers.TryGetValue(port, out receiver))
                {
                    receiver = new Receiver(port);
                    receivers[port] = receiver;
                }
                receiver.Clients.Add(this);
            }
        }

        public void disconnect()
        {
            lock (receivers)
            {
                if (receiver == null)
                {
                    return;
                }
                receiver.Clients.Remove(this);
                if (receiver.Clients.Count == 0)
                {
                    receiver.Close();
                    receivers.Remove(port);
                }
                receiver = null;
            }
        }

        private void Notify(Action<TuioListener> call)
        {
            TuioListener[] current;
            lock (listeners)
            {
                current = listeners.ToArray();
            }
            foreach (TuioListener listener in current)
            {
                call(listener);
            }
        }

        /// <summary>
        /// One socket a port; keeps the alive objects and cursors and reports the changes of each frame to its clients.
        /// </summary>
        private class Receiver
        {
            public readonly List<TuioClient> Clients = new List<TuioClient>();
            private readonly UdpClient socket;
            private readonly Dictionary<long, TuioObject> objects = new Dictionary<long, TuioObject>();
            private readonly Dictionary<long, TuioCursor> cursors = new Dictionary<long, TuioCursor>();
            private readonly Dictionary<string, List<object[]>> pendingSets = new Dictionary<string, List<object[]>>();
            private readonly Dictionary<string, List<long>> pendingAlive = new Dictionary<string, List<long>>();
            private volatile bool closed;

            public Receiver(int port)
            {
                // This stub listens only on the loopback address, unlike the TUIO C# client, which
                // opens the port on every address, so a tracker on another machine is not heard
                // here.
                socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
                new Thread(Listen) { IsBackground = true }.Start();
            }

            public void Close()
            {
                closed = true;
                socket.Close();
            }

            private void Listen()
            {
                IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                while (!closed)
                {
                    byte[] packet;
                    try
                    {
                        packet = socket.Receive(ref remote);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // A socket closed while receiving may hand back an empty packet.
                    if (closed)
                    {
                        return;
                    }
                    try
                    {
                        ReadPacket(packet, 0, packet.Length);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("TUIO: dropped a malformed packet: " + e.Message);
                    }
                }
            }

            private void ReadPacket(byte[] data, int start, int length)
            {
                int position = start;
                string address = ReadString(data, ref position);
                if (address == "#bundle")
                {
                    position += 8;
                    while (position < start + length)
                    {
                        int size = ReadInt(data, ref position);
                        ReadPacket(data, position, size);
                        position += size;
                    }
                    return;
                }
                string types = ReadString(data, ref position);
                List<object> arguments = new List<object>();
                foreach (char type in types.Skip(1))
                {
                    if (type == 'i')
                    {
                        arguments.Add(ReadInt(data, ref position));
                    }
                    else if (type == 'f')
                    {
                        byte[] bytes = data.Skip(position).Take(4).Reverse().ToArray();
                        arguments.Add(BitConverter.ToSingle(bytes, 0));
                        position += 4;
                    }
                    else if (type == 's')
                    {
                        arguments.Add(ReadString(data, ref position));
                    }
                }
                if (address == "/tuio/2Dobj" || address == "/tuio/2Dcur")
                {
                    Handle(address, arguments.ToArray());
                }
            }

            private static int ReadInt(byte[] data, ref int position)
            {
                int value = (data[position] << 24) | (data[position + 1] << 16) | (data[position + 2] << 8) | data[position + 3];
                position += 4;
                return value;
            }

            private static string ReadString(byte[] data, ref int position)
            {
                int end = Array.IndexOf(data, (byte)0, position);
                string value = Encoding.ASCII.GetString(data, position, end - position);
                position = (end + 4) & ~3;
                return value;
            }

            private void Handle(string profile, object[] arguments)
            {
                string command = (string)arguments[0];
                if (!pendingSets.ContainsKey(profile))
                {
                    pendingSets[profile] = new List<object[]>();
                }
                if (command == "set")
                {
                    pendingSets[profile].Add(arguments);
                }
                else if (command == "alive")
                {
                    pendingAlive[profile] = arguments.Skip(1).Select(a => (long)(int)a).ToList();
                }
                else if (command == "fseq")
                {
                    // Every fseq commits its frame whatever its sequence number; the TUIO client
                    // skips frames older than the last one it took, while here a late bundle is
                    // applied as it arrives.
                    List<long> alive;
                    pendingAlive.TryGetValue(profile, out alive);
                    if (profile == "/tuio/2Dobj")
                    {
                        CommitObjects(pendingSets[profile], alive ?? objects.Keys.ToList());
                    }
                    else
                    {
                        CommitCursors(pendingSets[profile], alive ?? cursors.Keys.ToList());
                    }
                    pendingSets[profile].Clear();
                    pendingAlive.Remove(profile);
                }
            }

            private void CommitObjects(List<object[]> sets, List<long> alive)
            {
                foreach (long session in objects.Keys.Where(s => !alive.Contains(s)).ToList())
                {
                    TuioObject removed = objects[session];
                    objects.Remove(session);
                    Broadcast(l => l.removeTuioObject(removed));
                }
                foreach (object[] set in sets.Where(s => alive.Contains((int)s[1])))
                {
                    long session = (int)set[1];
                    float[] values = set.Skip(3).Select(v => (float)v).Concat(new float[6]).ToArray();
                    TuioObject existing;
                    if (objects.TryGetValue(session, out existing))
                    {
                        existing.Update(values[0], values[1], values[2], values[3], values[4], values[5]);
                        Broadcast(l => l.updateTuioObject(existing));
                    }
                    else
                    {
                        TuioObject added = new TuioObject(session, (int)set[2], values[0], values[1], values[2]);
                        objects[session] = added;
                        Broadcast(l => l.addTuioObject(added));
                    }
                }
            }

            private void CommitCursors(List<object[]> sets, List<long> alive)
            {
                foreach (long session in cursors.Keys.Where(s => !alive.Contains(s)).ToList())
                {
                    TuioCursor removed = cursors[session];
                    cursors.Remove(session);
                    Broadcast(l => l.removeTuioCursor(removed));
                }
                foreach (object[] set in sets.Where(s => alive.Contains((int)s[1])))
                {
                    long session = (int)set[1];
                    TuioCursor existing;
                    if (cursors.TryGetValue(session, out existing))
                    {
                        // Only the cursor position is kept: this TuioCursor has no speeds and no
                        // cursor id, unlike the library's, which reads the speeds from set and
                        // hands out cursor ids.
                        existing.Update((float)set[2], (float)set[3]);
                        Broadcast(l => l.updateTuioCursor(existing));
                    }
                    else
                    {
                        TuioCursor added = new TuioCursor(session, (float)set[2], (float)set[3]);
                        cursors[session] = added;
                        Broadcast(l => l.addTuioCursor(added));
                    }
                }
            }

            private void Broadcast(Action<TuioListener> call)
            {
                TuioClient[] clients;
                lock (receivers)
                {
                    clients = Clients.ToArray();
                }
                foreach (TuioClient client in clients)
                {
                    client.Notify(call);
                }
            }
        }
    }
}
