/*
 * Password-change window whose logic lives in the vm object; the code-behind only configures vm
 * and relays input to it. On load it chooses between the bound-phone and no-bound-phone layouts
 * based on the cached user's phone. Each password box copies its text into vm as it changes, and
 * vm's Complated event closes the window.
 */
#pragma warning disable CS1591
#pragma warning disable IDE0005
#pragma warning disable IDE1006

using System;
using System.Windows;
using System.Windows.Controls;


namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// ChangePwdWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ChangePwdWnd : Window
    {
        public ChangePwdWnd()
        {
            InitializeComponent();

            this.Loaded += ChangePwdWnd_Loaded;

            // The handler is attached in the constructor so that the window closes whenever vm
            // raises completion. The close is routed through the Dispatcher.
            this.vm.Complated += Vm_Complated;
        }

        private void Vm_Complated(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.Close();
            });
        }

        private void ChangePwdWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // A null or empty phone shows the layout with an empty, editable phone field.
            // Otherwise the cached phone is shown read-only.
            if (string.IsNullOrEmpty(Services.MemCache.CurrentUser.Phone))
            {
                this.vm.NoBandingPhoneVisibility = Visibility.Visible;
                this.vm.BandingPhoneVisibility = Visibility.Collapsed;
                this.vm.Phone = "";
                this.vm.IsReadOnlyPhone = false;
            }
            else
            {
                this.vm.NoBandingPhoneVisibility = Visibility.Collapsed;
                this.vm.BandingPhoneVisibility = Visibility.Visible;
                this.vm.IsReadOnlyPhone = true;
                this.vm.Phone = Services.MemCache.CurrentUser.Phone;
            }
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property and cannot be bound, so each box
        /// pushes its value into vm on every change. This box feeds NewPassword.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.vm.NewPassword = (sender as PasswordBox).Password;
        }

        /// <summary>
        /// This box feeds the second new-password entry, NewPassword2.
        /// </summary>
        private void PasswordBox_PasswordChanged_1(object sender, RoutedEventArgs e)
        {
            this.vm.NewPassword2 = (sender as PasswordBox).Password;
        }

        /// <summary>
        /// This box feeds the current password into OldPassword.
        /// </summary>
        private void PasswordBox_PasswordChangedOld(object sender, RoutedEventArgs e)
        {
            this.vm.OldPassword = (sender as PasswordBox).Password;
        }
    }
}
