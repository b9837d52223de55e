/*
 * Stand-in for the De.Mud.Telnet library, which no package registry serves. It holds only what
 * the telnet chat client calls: a plain TCP connection that sends text, reads in the background
 * and hands on each text it receives and the closing of the connection through two events.
 * No telnet option negotiation is done.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace De.Mud.Telnet
{
    public class TelnetWrapper
    {
        private TcpClient client;

        public string CRLF
        {
            get { return "\r\n"; }
        }

        public event Action<string> DataAvailable;

        public event Action Disconnected;

        public void Connect(string host, int port)
        {
            client = new TcpClient(host, port);
        }

        // Reads on a background thread until the connection closes, then raises Disconnected.
        public void Receive()
        {
            var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
            var thread = new Thread(() =>
            {
                var buffer = new char[4096];
                try
                {
                    int read;
                    while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                        DataAvailable?.Invoke(new string(buffer, 0, read));
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
                Disconnected?.Invoke();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Send(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        public void Disconnect()
        {
            client.Close();
        }
    }
}
