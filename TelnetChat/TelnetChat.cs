/*
 * Adapts a telnet connection to the IChatClient contract by sending chat commands as text lines
 * and routing received text to callbacks. Each received chunk goes to one of two callbacks: a
 * user-list reply is parsed into an F# list of User values, and any other text is passed on
 * unchanged. Connect opens the connection, then starts Receive.
 */
using System;
using System.Linq;
using Fsharp.Chat.ChatBOContract;
using De.Mud.Telnet;
using Microsoft.FSharp.Collections;

namespace Fsharp.Chat {

    public static class ChatBOTelnet {
  internal static bool IsUserLine(string element) {
    if (element == null) {
      return false;
    }
    // Two characters are the minimum because ParseUser drops the first one, so a bare "*" or blank
    // line never becomes an empty user.
    return element.Trim().Length >= 2;
  }

  internal static User ParseUser(string element) {
    // Example: " * * bob " trims to "* * bob", losing its first character gives "* bob", and the
    // loop strips the remaining "*" to leave "bob".
    string name = element.Trim().Substring(1).Trim();
    while (name.StartsWith("*")) {
      name = name.Substring(1).Trim();
    }
    return new User(name);
  }

  [Serializable]
  public class TelnetClient : IChatClient {
    internal TelnetWrapper _telnet;
    internal string _host;
    internal int _port;
    internal DataAvailable _dataAvailableFunc;
    internal UsersAvailable _usersAvailableFunc;
    internal OnDisconnected _disconnectedFunc;

    public TelnetClient(string host, int port, DataAvailable dataAvailableFunc, UsersAvailable usersAvailableFunc, OnDisconnected disconnectedFunc) {
      _host = host;
      _port = port;
      _dataAvailableFunc = dataAvailableFunc;
      _usersAvailableFunc = usersAvailableFunc;
      _disconnectedFunc = disconnectedFunc;
      _telnet = new TelnetWrapper();
      _telnet.DataAvailable += OnDataAvailable;
      // The lambda reads the field when the event fires, so a callback replaced later through
      // DisconnectedFunc is still the one called.
      _telnet.Disconnected += () => _disconnectedFunc();
    }

    internal void OnDataAvailable(string msg) {
      if (IsGetUsersMessage(msg)) {
        // Splitting only on '\n' leaves any '\r' on each line, but the Trim calls in IsUserLine
        // and ParseUser remove it.
        _usersAvailableFunc(ListModule.OfSeq(msg.Split('\n').Where(IsUserLine).Select(ParseUser)));
      } else {
        _dataAvailableFunc(msg);
      }
    }

    internal TelnetWrapper telnet {
      get { return _telnet; }
    }

    internal string host {
      get { return _host; }
    }

    internal int port {
      get { return _port; }
    }

    internal DataAvailable dataAvailableFunc {
      get { return _dataAvailableFunc; }
      set { _dataAvailableFunc = value; }
    }

    internal UsersAvailable usersAvailableFunc {
      get { return _usersAvailableFunc; }
      set { _usersAvailableFunc = value; }
    }

    internal OnDisconnected disconnectedFunc {
      get { return _disconnectedFunc; }
      set { _disconnectedFunc = value; }
    }

    /// <summary>
    /// The exclusions stop multi-line rename, leave and join notices, which also start with "*",
    /// from being parsed as user lists.
    /// </summary>
    public bool IsGetUsersMessage(string msg) { return msg != null && msg.StartsWith("*") && msg.Contains("\n") && !msg.Contains("renamed to") && !msg.Contains("left the chat") && !msg.Contains("join the chat"); }

    DataAvailable IChatClient.DataAvailableFunc {
      get { return _dataAvailableFunc; }
      set { dataAvailableFunc = value; }
    }

    UsersAvailable IChatClient.UsersAvailableFunc {
      get { return _usersAvailableFunc; }
      set { usersAvailableFunc = value; }
    }

    OnDisconnected IChatClient.DisconnectedFunc {
      get { return _disconnectedFunc; }
      set { disconnectedFunc = value; }
    }

    void IChatClient.Connect() {
      _telnet.Connect(_host, _port);
      _telnet.Receive();
    }

    void IChatClient.SendMessage(string messageToSend) {
      _telnet.Send(string.Concat(messageToSend, _telnet.CRLF));
    }

    void IChatClient.CallGetUsers() {
      _telnet.Send(string.Concat("/users", _telnet.CRLF));
    }

    void IChatClient.CallRename(string newNickName) {
      _telnet.Send(string.Concat("/nick ", newNickName, _telnet.CRLF));
    }

    bool IChatClient.IsSystemMessage(string msg) {
      // Broader than IsGetUsersMessage: any text starting with "*" counts, including user-list
      // replies.
      return msg != null && msg.StartsWith("*");
    }

    void IChatClient.Disconnect() {
      _telnet.Disconnect();
    }
  }

      }
}
