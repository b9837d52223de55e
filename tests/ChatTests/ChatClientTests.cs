/*
 * Integration tests that run the chat client against a separate stub server process and check what
 * reaches its three callbacks. The constructor starts the server on a free port and waits for it
 * before any client connects, and Dispose kills it. Each Peer connects through the factory and
 * waits for its join line. Tests drain the callbacks' blocking collections with timeouts.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Fsharp.Chat.ChatBOContract;
using Fsharp.Chat.ChatClientFactories;
using Microsoft.FSharp.Collections;
using Xunit;

namespace ChatTests
{
    // Each test starts its own stub chat server on a free loopback port, which the clients find
    // through CHAT_PORT, so its clients are named Guest1, Guest2, ... in the order they connect.
    public class ChatClientTests : IDisposable
    {
        private readonly Process server;

        public ChatClientTests()
        {
            // Port 0 lets the OS choose a free port. The probe stops again so the server can bind
            // that port, which reaches the server and the factory through CHAT_PORT.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Environment.SetEnvironmentVariable("CHAT_PORT", ((IPEndPoint)probe.LocalEndpoint).Port.ToString());
            probe.Stop();
            var start = new ProcessStartInfo("dotnet", typeof(ChatServer.Program).Assembly.Location);
            start.RedirectStandardOutput = true;
            server = Process.Start(start);
            // Blocks until the server prints its listening line, so no client connects before the
            // port is bound.
            server.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }

        // A client made by the factory as the window makes it, which records its callbacks.
        private class Peer
        {
            public readonly BlockingCollection<string> Data = new BlockingCollection<string>();
            public readonly BlockingCollection<FSharpList<User>> Users = new BlockingCollection<FSharpList<User>>();
            public readonly ManualResetEventSlim Closed = new ManualResetEventSlim();
            public readonly IChatClient Client;

            public Peer()
            {
                // The method groups become the data, users and disconnected callbacks.
                Client = ChatFactory.NewChatClient(Data.Add, Users.Add, Closed.Set);
                Client.Connect();
                // Waiting here takes the join line out of later Await calls and holds back the
                // next Peer until this one has joined, which keeps the Guest numbering in order.
                Await(" join the chat");
            }

            // The next text on the data callback that holds the given part; others are passed over.
            public string Await(string part)
            {
                string data;
                // The 5000 ms limit applies to each item, so texts that are passed over add to the
                // total wait.
                while (Data.TryTake(out data, 5000))
                    if (data.Contains(part))
                        return data;
                throw new TimeoutException(part);
            }

            public string[] NextUsers()
            {
                FSharpList<User> users;
                Assert.True(Users.TryTake(out users, 5000));
                return users.Select(user => user.nickName).ToArray();
            }
        }

        [Fact]
        public void CallGetUsersHandsAllNicknamesToTheUsersCallbackOnly()
        {
            var first = new Peer();
            new Peer();
            first.Await("Guest2 join the chat");
            first.Client.CallGetUsers();
            Assert.Equal(new[] { "Guest1", "Guest2" }, first.NextUsers());
            // The /users answer must not also reach the data callback. Both join lines were
            // already taken by Await, so anything left in Data would have come from that answer.
            Assert.Empty(first.Data);
        }

        [Fact]
        public void SendMessageReachesTheOthersAsAPlainMessage()
        {
            var sender = new Peer();
            var receiver = new Peer();
            sender.Client.SendMessage("Hallo zusammen");
            string data = receiver.Await("Guest1: Hallo zusammen");
            Assert.False(receiver.Client.IsSystemMessage(data));
        }

        [Fact]
        public void CallRenameIsAnnouncedAsASystemMessageAndListed()
        {
            var peer = new Peer();
            peer.Client.CallRename("Alice");
            Assert.True(peer.Client.IsSystemMessage(peer.Await("Guest1 renamed to Alice")));
            // The rename line must not be read as a user list.
            Assert.Empty(peer.Users);
            peer.Client.CallGetUsers();
            Assert.Equal(new[] { "Alice" }, peer.NextUsers());
        }

        [Fact]
        public void DisconnectTellsTheOthersAndCallsTheDisconnectedCallback()
        {
            var leaving = new Peer();
            var staying = new Peer();
            leaving.Client.Disconnect();
            staying.Await("Guest1 left the chat");
            Assert.True(leaving.Closed.Wait(5000));
        }

        [Fact]
        public void UsersListDropsLeadingStarsOfANickname()
        {
            var peer = new Peer();
            peer.Client.CallRename("**Star");
            peer.Await("renamed to **Star");
            peer.Client.CallGetUsers();
            // The server lists this name as "* **Star", so the client must strip every leading
            // star, not only the server's prefix.
            Assert.Equal(new[] { "Star" }, peer.NextUsers());
        }
    }
}
