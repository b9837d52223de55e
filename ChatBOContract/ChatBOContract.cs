/*
 * Defines the contract between a chat client and the code using it: a serializable User carrying a
 * nickname, delegate types for incoming text, user lists and disconnection, and IChatClient, whose
 * settable callback properties receive those events while its methods connect, send, request
 * users, rename and disconnect.
 */
namespace Fsharp.Chat
{
    using System;
    using Microsoft.FSharp.Collections;
    namespace ChatBOContract
    {
        [Serializable]
        public class User
        {

            /// <summary>
            /// Internal, so code in this assembly can change the nickname even though the public
            /// property is read-only.
            /// </summary>
            internal string _nickName;
            public User(string nickName)
            {
                this._nickName = nickName;
            }

            public string nickName
            {
                get { return this._nickName; }
            }
        }

        public delegate void DataAvailable(string data);

        /// <summary>
        /// Receives users as an immutable F# list.
        /// </summary>
        public delegate void UsersAvailable(FSharpList<User> users);

        public delegate void OnDisconnected();

        public interface IChatClient
        {
            DataAvailable DataAvailableFunc { get; set; }
            UsersAvailable UsersAvailableFunc { get; set; }
            OnDisconnected DisconnectedFunc { get; set; }
            void Connect();
            void SendMessage(string messageToSend);
            void CallGetUsers();
            void CallRename(string newNickName);
            bool IsSystemMessage(string msg);
            void Disconnect();
        }
    }
}
