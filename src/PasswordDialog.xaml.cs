using System.Windows;
using System.Windows.Input;

namespace AzurePolicyExplorer
{

    public partial class PasswordDialog : Window
    {

        public PasswordDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The hash of the password is the key of the stored accounts file; a wrong password is
        /// found out by MainWindow.FillComboBox when the file does not decrypt.
        /// </summary>
        private void btnOk_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ClickAnimator.ClickAnimation(btnOk, 0.95).Begin();
            App.PW = StringEncrypt.GenerateHash(pbPassword.Password);
            new MainWindow().Show();
            this.Close();
        }

    }

}
