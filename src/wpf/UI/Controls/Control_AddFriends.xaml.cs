using System;
using System.Windows;
using System.Windows.Controls;
using ObvoTia.wpf.UI.Core;
using ObvoTia.wpf.UI.WelnoriaServiceReference;

namespace ObvoTia.wpf.UI.Controls
{
    /// <summary>
    /// Asks for a friend's email and adds the friend.
    /// </summary>
    public partial class Control_AddFriends : UserControl
    {
        /// <summary>
        /// The service client.
        /// </summary>
        public MediaServiceClient ServiceClient;
        /// <summary>
        /// The signed-in user.
        /// </summary>
        public UserSession Session;

        public Control_AddFriends()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows or hides the control.
        /// </summary>
        public bool IsShown
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty box sends nothing and keeps the control shown.
            if (!String.IsNullOrEmpty(emailTextBox.Text))
            {
                // The call runs in the background, so the box clears and the control hides before
                // the service answers.
                ServiceClient.AddFriend(Session, emailTextBox.Text);
                emailTextBox.Text = "";
                IsShown = false;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel clears the box so the next opening starts empty.
            emailTextBox.Text = "";
            IsShown = false;
        }
    }
}
