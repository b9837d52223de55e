namespace Fsharp.Chat
{
    using System;
    public static class ChatBOContract
    {
        [System.SerializableAttribute()]
        public class User
        {

            internal string _nickName;
            public User(string nickName)
            {
                this._nickName = nickName;
            }
        }
    }
}
