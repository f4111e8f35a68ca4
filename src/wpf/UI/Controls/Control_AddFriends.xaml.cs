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
        public MediaServiceClient dC;
        /// <summary>
        /// The signed-in user.
        /// </summary>
        public UserSession di;

        public Control_AddFriends()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows or hides the control.
        /// </summary>
        public bool dA
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(emailTextBox.Text))
            {
                dC.AddFriend(di, emailTextBox.Text);
                emailTextBox.Text = "";
                dA = false;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            emailTextBox.Text = "";
            dA = false;
        }
    }
}
