// Part of the tracker stand-in (the camera tracker device): keeps the markers and fingers on the table and sends
// each frame as the TUIO 1.1 bundles a camera tracker would send, over UDP to this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Tracker
{
    public class TuioSender : IDisposable
    {
        private class Marker
        {
            public int Id;
            public float X, Y, Angle, LastX, LastY, LastAngle;
        }

        private readonly UdpClient socket = new UdpClient();
        private readonly IPEndPoint target;
        private readonly SortedDictionary<int, Marker> markers = new SortedDictionary<int, Marker>();
        private readonly SortedDictionary<int, float[]> touches = new SortedDictionary<int, float[]>();
        private int frame;

        public TuioSender(int port)
        {
            target = new IPEndPoint(IPAddress.Loopback, port);
        }

        /// <summary>
        /// Puts a marker down, or moves it; x and y run from 0 to 1 with y down, the angle is in degrees.
        /// </summary>
        public void SetMarker(int session, int id, float x, float y, float angle)
        {
            Marker marker;
            if (!markers.TryGetValue(session, out marker))
            {
                marker = new Marker { LastX = x, LastY = y, LastAngle = angle };
                markers[session] = marker;
            }
            marker.Id = id;
            marker.X = x;
            marker.Y = y;
            marker.Angle = angle;
        }

        public void RemoveMarker(int session)
        {
            markers.Remove(session);
        }

        public void SetTouch(int session, float x, float y)
        {
            touches[session] = new[] { x, y };
        }

        public void ReleaseTouch(int session)
        {
            touches.Remove(session);
        }

        /// <summary>
        /// Sends one frame; speeds are the change since the last frame over the given time.
        /// </summary>
        public void SendFrame(float seconds)
        {
            frame++;
            List<byte[]> objectMessages = new List<byte[]>();
            objectMessages.Add(Message("/tuio/2Dobj", new object[] { "alive" }.Concat(markers.Keys.Cast<object>()).ToArray()));
            foreach (KeyValuePair<int, Marker> pair in markers)
            {
                Marker m = pair.Value;
                float time = Math.Max(seconds, 1e-3f);
                // Motion and rotation acceleration always go out as zero here, though the TUIO 1.1
                // 2Dobj set message has fields for them.
                objectMessages.Add(Message("/tuio/2Dobj", "set", pair.Key, m.Id, m.X, m.Y, (float)(m.Angle * Math.PI / 180),
                    (m.X - m.LastX) / time, (m.Y - m.LastY) / time, (m.Angle - m.LastAngle) / 360f / time, 0f, 0f));
                m.LastX = m.X;
                m.LastY = m.Y;
                m.LastAngle = m.Angle;
            }
            objectMessages.Add(Message("/tuio/2Dobj", "fseq", frame));
            Send(Bundle(objectMessages));

            List<byte[]> cursorMessages = new List<byte[]>();
            cursorMessages.Add(Message("/tuio/2Dcur", new object[] { "alive" }.Concat(touches.Keys.Cast<object>()).ToArray()));
            foreach (KeyValuePair<int, float[]> pair in touches)
            {
                // Cursor speed and acceleration always go out as zero here, though the TUIO 1.1
                // 2Dcur set message has fields for them.
                cursorMessages.Add(Message("/tuio/2Dcur", "set", pair.Key, pair.Value[0], pair.Value[1], 0f, 0f, 0f));
            }
            cursorMessages.Add(Message("/tuio/2Dcur", "fseq", frame));
            Send(Bundle(cursorMessages));
        }

        private void Send(byte[] packet)
        {
            socket.Send(packet, packet.Length, target);
        }

        public void Dispose()
        {
            socket.Close();
        }

        #region OSC encoding

        private static byte[] Bundle(List<byte[]> messages)
        {
            MemoryStream stream = new MemoryStream();
            WriteString(stream, "#bundle");
            stream.Write(new byte[] { 0, 0, 0, 0, 0, 0, 0, 1 }, 0, 8);
            foreach (byte[] message in messages)
            {
                WriteInt(stream, message.Length);
                stream.Write(message, 0, message.Length);
            }
            return stream.ToArray();
        }

        private static byte[] Message(string address, params object[] arguments)
        {
            MemoryStream stream = new MemoryStream();
            WriteString(stream, address);
            WriteString(stream, "," + new string(arguments.Select(a => a is int ? 'i' : a is float ? 'f' : 's').ToArray()));
            foreach (object argument in arguments)
            {
                if (argument is int)
                {
                    WriteInt(stream, (int)argument);
                }
                else if (argument is float)
                {
                    byte[] bytes = BitConverter.GetBytes((float)argument);
                    Array.Reverse(bytes);
                    stream.Write(bytes, 0, 4);
                }
                else
                {
                    WriteString(stream, (string)argument);
                }
            }
            return stream.ToArray();
        }

        private static void WriteInt(Stream stream, int value)
        {
            stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }

        private static void WriteString(Stream stream, string value)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(value);
            stream.Write(bytes, 0, bytes.Length);
            stream.Write(new byte[4 - bytes.Length % 4], 0, 4 - bytes.Length % 4);
        }

        #endregion
    }
}
