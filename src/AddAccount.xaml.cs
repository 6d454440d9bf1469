/*
 * Shows a window that creates a new account, or edits or deletes an existing one in
 * App.AccountsData. The constructor picks the mode from whether a name was passed, and loads the
 * stored keys when editing. The add handler checks the text boxes and writes any error message
 * into them. It then replaces the entry, rejects duplicate names, saves all accounts and selects
 * the saved one. Cancel, delete and a successful save all end by opening a fresh main window.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AzurePolicyExplorer
{

    public partial class AddAccount : Window
    {

        /// <summary>
        /// True when the window was opened with a null account name, so saving creates an account
        /// rather than replacing one.
        /// </summary>
        bool IsNew;
        /// <summary>
        /// The account being edited; it stays null for a new account until a save succeeds.
        /// </summary>
        AccountData Ad;

        public AddAccount(string accountName)
        {
            InitializeComponent();
            IsNew = (accountName == null);

            if (IsNew)
            {
                var uriImage = new Uri("Images/btnAdd.png", UriKind.Relative);
                var bitmapImage = new BitmapImage(uriImage);

                buttonImage.Source = bitmapImage;
            }
            else
            {
                var uriImage = new Uri("Images/btnSave.png", UriKind.Relative);
                var bitmapImage = new BitmapImage(uriImage);

                buttonImage.Source = bitmapImage;

                tbAccountName.Text = accountName;
                // First throws if no stored account has this name, so callers must pass an
                // existing name.
                Ad = App.AccountsData.First(x => x.Name == accountName);
                tbPrimaryKey.Text = Ad.PrimaryKey;
                tbSecondaryKey.Text = Ad.SecondaryKey;
            }
        }

        private void btnAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ClickAnimator.ClickAnimation(btnAdd, 0.95).Begin();

            // Validation errors are written into the text boxes themselves; a message left there
            // by an earlier click is not taken as a name or key.
            if (tbPrimaryKey.Text == "need primary key or secondary key") tbPrimaryKey.Text = "";
            // The prefix test also rejects a name box still holding one of the messages written
            // below, since each begins with "account name ".
            if (tbAccountName.Text.Length < 3 || tbAccountName.Text.StartsWith("account name "))
            {
                tbAccountName.Text = "account name minimum 3 characters";
            }

            else if (tbPrimaryKey.Text.Length == 0 && tbSecondaryKey.Text.Length == 0)
            {
                tbPrimaryKey.Text = "need primary key or secondary key";
            }

            else
            {
                AccountData previous = Ad;
                // The edited entry is taken out before the duplicate check, so keeping its own
                // name does not count as a clash.
                if (!IsNew) App.AccountsData.Remove(Ad);

                Ad = new AccountData
                {
                    Name = tbAccountName.Text,
                    PrimaryKey = tbPrimaryKey.Text,
                    SecondaryKey = tbSecondaryKey.Text
                };

                List<string> list = App.AccountsData.OrderBy(item => item.Name).Select(item => item.Name).ToList();
                if (list.Contains(Ad.Name))
                {
                    // On a clash the old entry goes back and Ad points at it again, so a later
                    // save or delete still targets the stored object.
                    if (!IsNew) App.AccountsData.Add(previous);
                    Ad = previous;
                    tbAccountName.Text = "account name already exists";
                }

                else
                {
                    App.AccountsData.Add(Ad);
                    App.CurrentAccount = Ad.Name;
                    StoredData.SaveAllAccounts();
                    CloseThis();
                }
            }
        }

        private void btnCancel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ClickAnimator.ClickAnimation(btnCancel, 0.95).Begin();
            CloseThis();
        }

        private void btnDelete_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ClickAnimator.ClickAnimation(btnDelete, 0.95).Begin();
            App.AccountsData.Remove(Ad);
            StoredData.SaveAllAccounts();
            // CurrentAccount is cleared because the account it may name no longer exists.
            App.CurrentAccount = "";
            CloseThis();
        }

        private void CloseThis()
        {
            // Closing always hands control back to a newly created main window rather than an
            // existing one.
            new MainWindow().Show();
            this.Close();
        }

    }

}
