/*
 * Creates a telnet chat client for the host and port taken from the environment, and passes the
 * caller's three callbacks straight to it.
 */
using System;
using Fsharp.Chat.ChatBOContract;

namespace Fsharp.Chat.ChatClientFactories {

  public static class ChatFactory {
    // The server is found through the settings CHAT_HOST and CHAT_PORT.
    public static IChatClient NewChatClient(DataAvailable dataAvailableFunc, UsersAvailable usersAvailableFunc, OnDisconnected disconnectedFunc) {
      string host = Environment.GetEnvironmentVariable("CHAT_HOST") ?? "localhost";
      string port = Environment.GetEnvironmentVariable("CHAT_PORT") ?? "23";
      // A non-numeric CHAT_PORT makes int.Parse throw.
      return new ChatBOTelnet.TelnetClient(host, int.Parse(port), dataAvailableFunc, usersAvailableFunc, disconnectedFunc);
    }
  }
}
