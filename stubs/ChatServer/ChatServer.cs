/*
 * Stand-in for the telnet chat server that the chat client talks to. It listens on loopback at
 * the port from CHAT_PORT (default 23) and serves any number of clients, one thread each. Every
 * line it sends ends in CRLF, and its own lines start with "* ":
 *   a new connection is named Guest1, Guest2, ... and all are told "* <nick> join the chat";
 *   "/users" is answered to the asker alone with one line "* <nick>" per client, in one write;
 *   "/nick <new>" renames the sender and all are told "* <old> renamed to <new>";
 *   any other line goes to all, the sender too, as "<nick>: <text>";
 *   a closed connection is dropped and the others are told "* <nick> left the chat".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ChatServer
{
    public static class Program
    {
        // Each connected client's writer and nickname, in the order they joined.
        private static readonly Dictionary<StreamWriter, string> clients = new Dictionary<StreamWriter, string>();
        private static int guests;

        public static void Main()
        {
            int port = int.Parse(Environment.GetEnvironmentVariable("CHAT_PORT") ?? "23");
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Chat server listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)).Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
            var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
            string nick;
            lock (clients)
            {
                nick = "Guest" + ++guests;
                clients.Add(writer, nick);
                SendAll("* " + nick + " join the chat");
            }
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lock (clients)
                    {
                        nick = clients[writer];
                        if (line == "/users")
                        {
                            Send(writer, string.Concat(clients.Values.Select(name => "* " + name + "\r\n")));
                        }
                        else if (line.StartsWith("/nick "))
                        {
                            clients[writer] = line.Substring("/nick ".Length);
                            SendAll("* " + nick + " renamed to " + clients[writer]);
                        }
                        else
                        {
                            SendAll(nick + ": " + line);
                        }
                    }
                }
            }
            catch (IOException) { }
            lock (clients)
            {
                nick = clients[writer];
                clients.Remove(writer);
                SendAll("* " + nick + " left the chat");
            }
            client.Close();
        }

        private static void SendAll(string line)
        {
            foreach (StreamWriter writer in clients.Keys)
                Send(writer, line + "\r\n");
        }

        // A client that has gone but is not yet dropped must not stop the others' lines.
        private static void Send(StreamWriter writer, string text)
        {
            try
            {
                writer.Write(text);
                writer.Flush();
            }
            catch (IOException) { }
        }
    }
}
