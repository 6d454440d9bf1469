/*
 * Edits one stored access policy on a blob container, or creates one when the name passed in is
 * empty or not found, and writes the result back to the storage service. The constructor looks the
 * name up in the policies it was given and fills the form only on a match; the five expiry-offset
 * combo boxes are filled afterwards in every case. On save the container's permissions are fetched
 * again, the entry under the original name is removed, and a policy built from the form is added
 * under a name checked against the other policies before the permissions are written back. Cancel
 * and a successful save both reopen the container editor for the current account and close this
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
using Blob = Microsoft.WindowsAzure.Storage.Blob;

namespace AzurePolicyExplorer
{
    /// <summary>
    /// Interaction logic for EditPolicyContainer.xaml
    /// </summary>
    public partial class EditPolicyContainer : Window
    {
        Blob.CloudBlobContainer container;
        Blob.BlobContainerPermissions permissions;
        /// <summary>
        /// Stays null when the name is empty or not in the dictionary, which skips FillForm and
        /// makes the window behave as a new-policy form.
        /// </summary>
        Blob.SharedAccessBlobPolicy policy = null;
        Blob.SharedAccessBlobPolicies currentPolicies;
        /// <summary>
        /// Original name of the edited entry, empty for a new policy; save removes the entry under
        /// this name and CheckName leaves it out, so keeping the same name is not a clash.
        /// </summary>
        string policyName = "";
        /// <summary>
        /// Assigned only in FillForm, so it stays null for a new policy.
        /// </summary>
        ContainerPolicyData containerPolicyData;



        public EditPolicyContainer(Blob.CloudBlobContainer cont, Blob.SharedAccessBlobPolicies policies, string name)
        {
            InitializeComponent();
            tbContainerName.Text = "Edit " + cont.Name + " Container Policy";
            container = cont;
            currentPolicies = policies;
            policyName = name;

            // An empty name means a new policy, so no lookup is made.
            if (policyName.Length > 0)
                currentPolicies.TryGetValue(name, out policy);

            if (policy != null)
                FillForm();
            // Each combo starts at index 0, so saving an existing policy without choosing a
            // non-zero offset makes SetPolicy return no policy and the save removes the entry
            // instead of keeping its expiry.
            FillYearCombo(comboAddYears);
            FillMonthsCombo(comboAddMonths);
            FillDaysCombo(comboAddDays);
            FillHoursCombo(comboAddHours);
            FillMinutesCombo(comboAddMinutes);
        }

        /// <summary>
        /// Get the policy properties
        /// </summary>
        void FillForm()
        {
            // The permissions of the entry the constructor looked up are read into the R/W/L/D
            // flags that tick the check boxes below.
            containerPolicyData = new ContainerPolicyData(policy);
            containerPolicyData.SetRwdl();
            containerPolicyData.ContainerName = container.Name;
            containerPolicyData.Name = policyName;
            tbName.Text = policyName;
            tbExpirey.Text = containerPolicyData.ExpireyDate;

            tbPermissions.Text = containerPolicyData.Rwdl;
            tbNewName.Text = policyName;
            tbPermissions.Text = containerPolicyData.Rwdl;

            if (containerPolicyData.R)
                checkRead.IsChecked = true;
            if (containerPolicyData.W)
                checkWrite.IsChecked = true;
            if (containerPolicyData.L)
                checkList.IsChecked = true;
            if (containerPolicyData.D)
                checkDelete.IsChecked = true;
        }


        /// <summary>
        /// Index 0 holds "0" and index 1 holds "15", so minute offsets are 0 or 15 to 59; SetPolicy
        /// tests SelectedIndex for "no offset" but reads Text for the amount.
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
        /// <summary>
        /// Item text equals its index here and in the hour (0-23), month (0-11) and year (0-20)
        /// combos.
        /// </summary>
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
        /// Rebuilds a blob client for the current account and hands it to the container editor
        /// before closing.
        /// </summary>
        private void CloseThis()
        {
            // First throws if no account has the current name.
            AccountData ad = App.AccountsData.First(x => x.Name == App.CurrentAccount);
            string accountName = ad.Name;
            string key;
            // The secondary key is used only when the primary key is empty.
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
                // On a parse failure the window stays open with the message shown.
                tbErrorMessage.Text = "No valid combination of account information found";
                return;
            }
            Blob.CloudBlobClient bc = storageAccount.CreateCloudBlobClient();
            // Each request made through this client is limited to four seconds.
            bc.DefaultRequestOptions.MaximumExecutionTime = new TimeSpan(0, 0, 4);

            EditContainer ec = new EditContainer(ad, bc);
            ec.Show();
            this.Close();
        }

        private void btnSave_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Permissions are read fresh from the service, so other policies added since this
            // window opened are kept and only the entry under policyName is replaced.
            permissions = container.GetPermissions();
            if (permissions.SharedAccessPolicies.Count > 0)
            {
                try
                {
                    permissions.SharedAccessPolicies.Remove(policyName);
                }
                catch (Exception ex)
                {
                    tbErrorMessage.Text = ex.Message;
                    return;
                }
            }

            try
            {
                var newPolicy = SetPolicy();
                // A null policy means nothing is added, so this save deletes the original entry.
                if (newPolicy.Value!=null)
                    permissions.SharedAccessPolicies.Add(newPolicy);

                container.SetPermissions(permissions);
                CloseThis();
            }
            catch (Exception ex)
            {
                // Any failure while building, adding or writing the policy is shown here and the
                // window stays open.
                tbErrorMessage.Text=ex.Message;
            }
        }

        /// <summary>
        /// Appends "1" once if the name matches another policy in the list passed to the
        /// constructor, skipping the one being edited; for example "read" beside an existing "read"
        /// becomes "read1".
        /// </summary>
        string CheckName(string name)
        {
            List<string> names = currentPolicies.Where(item => item.Key != policyName).Select(item => item.Key).ToList();
            if (names.Contains(name))
                name += "1";
            return name;
        }

        KeyValuePair<string, Blob.SharedAccessBlobPolicy> SetPolicy()
        {
            Blob.SharedAccessBlobPolicy sabp;
            // Returns an empty name with a null policy when all offsets are at index 0 or no
            // permission is ticked; btnSave treats the null as "add nothing".
            if ((comboAddYears.SelectedIndex == 0 && comboAddMonths.SelectedIndex == 0 && comboAddDays.SelectedIndex == 0 && comboAddHours.SelectedIndex == 0 && comboAddMinutes.SelectedIndex == 0)
                || (checkRead.IsChecked == false && checkWrite.IsChecked == false && checkDelete.IsChecked == false && checkList.IsChecked == false))
                return new KeyValuePair<string, Blob.SharedAccessBlobPolicy>("", null);


            sabp = new Blob.SharedAccessBlobPolicy();
            // Offsets are added to the current UTC time; for example years index 1 and minutes
            // index 1 give now plus one year and fifteen minutes.
            sabp.SharedAccessExpiryTime = DateTime.UtcNow.AddYears(Convert.ToInt32(comboAddYears.Text)).AddMonths(Convert.ToInt32(comboAddMonths.Text)).AddDays(Convert.ToInt32(comboAddDays.Text)).AddHours(Convert.ToInt32(comboAddHours.Text)).AddMinutes(Convert.ToInt32(comboAddMinutes.Text));
            // Each ticked box ORs its flag into the permissions of the new policy.
            if (checkRead.IsChecked == true)
                sabp.Permissions |= Blob.SharedAccessBlobPermissions.Read;
            if (checkWrite.IsChecked == true)
                sabp.Permissions |= Blob.SharedAccessBlobPermissions.Write;
            if (checkDelete.IsChecked == true)
                sabp.Permissions |= Blob.SharedAccessBlobPermissions.Delete;
            if (checkList.IsChecked == true)
                sabp.Permissions |= Blob.SharedAccessBlobPermissions.List;

            return new KeyValuePair<string, Blob.SharedAccessBlobPolicy>(CheckName(tbNewName.Text), sabp);
        }

        #endregion
    }
}
