/*
 * Edits one stored access policy on a table, picked by its position in the array of current
 * policies, or creates one when the position is at or past the end. The constructor fills the form
 * only for an existing entry, then fills the five expiry-offset combo boxes. On save the table's
 * permissions are fetched again, the old entry is removed with any error ignored, the form's
 * policy is added under a name checked against the other policies, and the permissions are written
 * back. Cancel and save both reopen the table editor for the current account and close this
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Storage = Microsoft.WindowsAzure.Storage;
using Table = Microsoft.WindowsAzure.Storage.Table;

namespace AzurePolicyExplorer
{
    /// <summary>
    /// Interaction logic for EditPolicyTable.xaml
    /// </summary>
    public partial class EditPolicyTable : Window
    {
        int index = -1;
        KeyValuePair<string, Table.SharedAccessTablePolicy>[] currentPolicies;
        /// <summary>
        /// For a new policy this keeps its default value, so both its key and its value are null.
        /// </summary>
        KeyValuePair<string, Table.SharedAccessTablePolicy> policy;
        Table.CloudTable table;
        bool isNewPolicy = false;
        public EditPolicyTable(Table.CloudTable t, KeyValuePair<string, Table.SharedAccessTablePolicy>[] policies, int i)
        {
            InitializeComponent();
            table = t;
            currentPolicies = policies;
            index = i;
            // An index equal to or beyond the array length selects the new-policy path.
            if (index < policies.Count())
            {
                policy = policies[index];
                FillForm();
            }
            else
                isNewPolicy = true;
            // Offsets start at index 0, so an existing policy saved without a new offset is
            // removed rather than kept.
            FillYearCombo(comboAddYears);
            FillMonthsCombo(comboAddMonths);
            FillDaysCombo(comboAddDays);
            FillHoursCombo(comboAddHours);
            FillMinutesCombo(comboAddMinutes);
        }

        /// <summary>
        /// Fill the form with the policy properties
        /// </summary>
        void FillForm()
        {
            tbName.Text = policy.Key;
            tbNewName.Text = policy.Key;
            TablePolicyData data = new TablePolicyData(policy.Value);
            tbExpirey.Text = data.ExpireyDate;
            // Permissions are read from the stored policy. The Add flag ticks the check box named
            // checkWrite, whose label is "Add".
            data.SetRaud();
            tbPermissions.Text = data.Raud;
            if (data.R)
                checkRead.IsChecked = true;
            if (data.A)
                checkWrite.IsChecked = true;
            if (data.U)
                checkUpdate.IsChecked = true;
            if (data.D)
                checkDelete.IsChecked = true;
        }

        /// <summary>
        /// Index 0 holds "0" and index 1 holds "15"; SetPolicy checks SelectedIndex for "no offset"
        /// and converts Text for the amount.
        /// </summary>
        void FillMinutesCombo(ComboBox sender)
        {
            sender.Items.Add("0");
            for (int i = 15; i < 60; i++)
                sender.Items.Add(i.ToString());
            sender.SelectedIndex = 0;
        }
        void FillHoursCombo(ComboBox sender)
        {
            for (int i = 0; i < 24; i++)
                sender.Items.Add(i.ToString());
            sender.SelectedIndex = 0;
        }
        void FillDaysCombo(ComboBox sender)
        {
            for (int i = 0; i < 32; i++)
                sender.Items.Add(i.ToString());
            sender.SelectedIndex = 0;
        }
        void FillMonthsCombo(ComboBox sender)
        {
            for (int i = 0; i < 12; i++)
                sender.Items.Add(i.ToString());
            sender.SelectedIndex = 0;
        }
        void FillYearCombo(ComboBox sender)
        {
            for (int i = 0; i < 21; i++)
                sender.Items.Add(i.ToString());
            sender.SelectedIndex = 0;
        }

        #region Buttons
        private void btnCancel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseThis();
        }
        /// <summary>
        /// Rebuilds a table client for the current account, preferring the primary key, and opens
        /// the table editor with it.
        /// </summary>
        private void CloseThis()
        {
            AccountData ad = App.AccountsData.First(x => x.Name == App.CurrentAccount);
            string accountName = ad.Name;
            string key;
            if (ad.PrimaryKey.Length > 0)
                key = ad.PrimaryKey;
            else
                key = ad.SecondaryKey;
            string connectionString = string.Format("DefaultEndpointsProtocol=https;AccountName={0};AccountKey={1}", accountName, key);
            Storage.CloudStorageAccount storageAccount = null;
            try
            {
                storageAccount = Storage.CloudStorageAccount.Parse(connectionString);
            }
            catch (Exception)
            {
                // The window stays open when the connection string cannot be parsed.
                tbErrorMessage.Text = "No valid combination of account information found";
                return;
            }
            Table.CloudTableClient ctc = storageAccount.CreateCloudTableClient();
            ctc.DefaultRequestOptions.MaximumExecutionTime = new TimeSpan(0, 0, 4);

            EditTable et = new EditTable(ad, ctc);
            et.Show();
            this.Close();
        }
        private void btnSave_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Fetched fresh, so policies added elsewhere since this window opened survive the
            // save.
            Table.TablePermissions permissions = table.GetPermissions();
            if (permissions.SharedAccessPolicies.Count > 0)
            {
                try
                {
                    // Any exception here is swallowed, so removal is best effort; for a new policy
                    // the key passed is null.
                    permissions.SharedAccessPolicies.Remove(policy.Key);
                }
                catch (Exception)
                {
                }
            }

            var nPolicy = SetPolicy();
            // The name is made unique only here, at the point of adding, not inside SetPolicy.
            if (nPolicy.Value != null)
                permissions.SharedAccessPolicies.Add(CheckName(nPolicy.Key), nPolicy.Value);

            table.SetPermissions(permissions);
            CloseThis();
        }

        /// <summary>
        /// Appends "1" once when the name matches another entry of the array, ignoring the entry
        /// being edited; "rw" beside an existing "rw" becomes "rw1".
        /// </summary>
        string CheckName(string name)
        {
            List<string> names = currentPolicies.Where(item => item.Key != policy.Key).Select(item => item.Key).ToList();
            if (names.Contains(name))
                name += "1";
            return name;
        }

        KeyValuePair<string, Table.SharedAccessTablePolicy> SetPolicy()
        {
            Table.SharedAccessTablePolicy satp;
            // All offsets at index 0, or no box ticked, yield a null policy, which btnSave skips
            // so the old entry is simply removed.
            if ((comboAddYears.SelectedIndex == 0 && comboAddMonths.SelectedIndex == 0 && comboAddDays.SelectedIndex == 0 && comboAddHours.SelectedIndex == 0 && comboAddMinutes.SelectedIndex == 0)
                || (checkRead.IsChecked == false && checkWrite.IsChecked == false && checkDelete.IsChecked == false && checkUpdate.IsChecked == false))
                return new KeyValuePair<string, Table.SharedAccessTablePolicy>("", null);


            satp = new Table.SharedAccessTablePolicy();
            // Example: days index 7 and hours index 2 give an expiry seven days and two hours
            // after the current UTC time.
            satp.SharedAccessExpiryTime = DateTime.UtcNow.AddYears(Convert.ToInt32(comboAddYears.Text)).AddMonths(Convert.ToInt32(comboAddMonths.Text)).AddDays(Convert.ToInt32(comboAddDays.Text)).AddHours(Convert.ToInt32(comboAddHours.Text)).AddMinutes(Convert.ToInt32(comboAddMinutes.Text));
            // The Read box maps to Query and the box named checkWrite to Add.
            if (checkRead.IsChecked == true)
                satp.Permissions |= Table.SharedAccessTablePermissions.Query;
            if (checkWrite.IsChecked == true)
                satp.Permissions |= Table.SharedAccessTablePermissions.Add;
            if (checkUpdate.IsChecked == true)
                satp.Permissions |= Table.SharedAccessTablePermissions.Update;
            if (checkDelete.IsChecked == true)
                satp.Permissions |= Table.SharedAccessTablePermissions.Delete;

            // The raw text box name is returned; btnSave applies CheckName before adding.
            return new KeyValuePair<string, Table.SharedAccessTablePolicy>(tbNewName.Text, satp);
        }

        #endregion
    }
}
