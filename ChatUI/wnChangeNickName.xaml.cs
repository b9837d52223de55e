/*
 * Modal dialog that sets a new nickname. A name is sent to the chat client only if it does not
 * start with '*' and does not exactly match an entry in the main window's user list. Return
 * triggers the same check as the button.
 */
using System.Windows;
using System.Windows.Input;
using Fsharp.Chat.ChatBOContract;
using System.Windows.Controls;

namespace ChatUI
{
    public partial class wnChangeNickName : Window
    {
        private IChatClient chatClient;
        /// <summary>
        /// This is the main window's own ItemCollection, not a copy, so it reflects the user list
        /// at the moment of the click.
        /// </summary>
        private ItemCollection userItems;
        public wnChangeNickName(IChatClient chatClient, ItemCollection userItems)
        {
            this.chatClient = chatClient;
            this.userItems = userItems;
            InitializeComponent();
        }

        private void btnChangeNickName_Click(object sender, RoutedEventArgs e)
        {
            if (txtNickName.Text.StartsWith("*"))
            {
                MessageBox.Show("Hey du Hacker;-)! Der Nickname darf nicht mit einem '*' beginnen!", "Nickname kann nicht gesetzt werden!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Contains uses Equals on the stored strings, so only an exact, case-sensitive match
            // counts as taken.
            if (userItems.Contains(txtNickName.Text))
            {
                MessageBox.Show("Dieser Nickname existiert bereits!", "Nickname kann nicht gesetzt werden!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Reached only after both checks pass; closing the dialog returns control to
            // ShowDialog in the main window.
            chatClient.CallRename(txtNickName.Text);
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtNickName.Focus();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                btnChangeNickName_Click(this,null);
        }
    }
}
