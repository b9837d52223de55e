/*
 * Connects a WPF window to a chat client from ChatFactory and shows its traffic: incoming text and
 * user lists come back through callbacks, which queue their UI updates onto the dispatcher. The
 * constructor connects first, then asks for the user list on a background thread. Server messages
 * clear the user list and request it again, and UsersAvailable refills it without duplicates. The
 * same Items collection is handed to the nickname dialog, which checks new names against it.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Controls;
using Fsharp.Chat;
using Fsharp.Chat.ChatBOContract;
using Fsharp.Chat.ChatClientFactories;

namespace ChatUI
{
    public partial class wnChatClient : Window
    {
        private IChatClient chatClient;

        public wnChatClient()
        {
            InitializeComponent();

            // DataAvailable and UsersAvailable are handed over as callbacks, so they must stay
            // valid from here until Disconnect is called on close.
            chatClient = ChatFactory.NewChatClient(DataAvailable,UsersAvailable,()=>{});
            chatClient.Connect();

            // Runs on its own thread so that the two-second wait does not block the constructor or
            // the UI.
            var updateUsers = new ThreadStart(() =>
                {
                    Thread.Sleep(2000);
                    chatClient.CallGetUsers();
                });
            new Thread(updateUsers).Start();
            txtMessage.Focus();
        }

        private void DataAvailable(string data)
        {
            // Controls may only be touched on the UI thread, so the whole update is queued to the
            // dispatcher instead of run in the caller's thread.
            this.Dispatcher.BeginInvoke(
                new System.Action(() =>
                {
                    if (String.IsNullOrEmpty(data) || data == "\n\0")
                        return;

                    if (chatClient.IsSystemMessage(data))
                    {
                        // UsersAvailable only adds names that are missing, so the list is cleared
                        // first; this lets users who have left drop out when the new list arrives.
                        lstUsers.Items.Clear();
                        chatClient.CallGetUsers();
                        txtChatLog.Text += "[SERVER]: ";
                        // Drops the first two characters of a server message; a two-character
                        // message becomes empty, and the length check stops Substring from
                        // throwing on shorter input.
                        if (data.Length >= 2)
                            data = data.Substring(2);
                    }
                    else
                    {
                        DateTime now = DateTime.Now;
                        data = now.ToLongTimeString() + " " + data;
                    }

                    // NUL characters are removed before appending, and the view then scrolls to
                    // show the newest line.
                    txtChatLog.Text += data.Replace("\0", "");
                    scvChatLog.ScrollToBottom();
                }
            ), DispatcherPriority.DataBind);
        }

        private void UsersAvailable(Microsoft.FSharp.Collections.FSharpList<User> users)
        {
            this.Dispatcher.BeginInvoke(
                new System.Action(() =>
                {
                    foreach (var user in users)
                    {
                        // Keeps each nickname only once, because the nickname dialog tests for
                        // taken names against this collection.
                        if (!lstUsers.Items.Contains(user.nickName))
                        {
                            lstUsers.Items.Add(user.nickName);
                        }
                    }
                }
            ), DispatcherPriority.DataBind);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            chatClient.Disconnect();
        }

        private void btnSendMessage_Click(object sender, RoutedEventArgs e)
        {
            chatClient.SendMessage(txtMessage.Text);
            txtMessage.Text = "";
        }

        private void btnChangeNickName_Click(object sender, RoutedEventArgs e)
        {
            // Passes the live Items collection, so the check for a taken name uses the list as it
            // is now.
            var changeNickNameWindow = new wnChangeNickName(chatClient, lstUsers.Items);
            changeNickNameWindow.ShowDialog();
            txtMessage.Focus();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Return anywhere in the window sends the message box text. The null arguments are
            // never read by the handler.
            if (e.Key == Key.Return)
                btnSendMessage_Click(this, null);
        }
    }
}
