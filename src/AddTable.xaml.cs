/*
 * Shows a window that either creates a new table or reopens an existing one, and replaces its
 * stored access policies with up to five built from the form's combo boxes and check boxes. Save
 * validates the name (add mode only), gets a table reference, creates the table if adding, and
 * reads its current permissions into the table and permissions fields. If policies already exist,
 * a flashing confirmation overlay fades in, and Yes reuses those two fields, so Yes only works
 * after Save has run. SetPermissions clears the fetched policy set, adds each filled-in policy,
 * writes it back, then switches to EditTable. Cancel goes back to EditTable or MainWindow
 * depending on the mode.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace AzurePolicyExplorer
{
    public partial class AddTable : Window
    {
        /// <summary>
        /// Account data and table client are not used to build policies here; they are only passed
        /// on to the EditTable window opened after saving or cancelling.
        /// </summary>
        AccountData Ad;
        CloudTableClient Tc;
        String TableName;
        /// <summary>
        /// Chosen once in the constructor; it decides whether the name is validated and the table
        /// created on Save, and which window Cancel returns to.
        /// </summary>
        bool IsInEditMode;
        /// <summary>
        /// Set by btnSave_MouseDown and read again by btnYes_MouseDown, so the confirmation path
        /// writes to the same table reference that Save resolved.
        /// </summary>
        CloudTable table;

        /// <summary>
        /// Permissions fetched from the server on Save; SetPermissions clears and refills this same
        /// object before writing it back.
        /// </summary>
        TablePermissions permissions;
        /// <summary>
        /// Kept as a field, but only FadeInAreYouSure assigns it; FadeOutAreYouSure stops the flash
        /// by clearing the border's opacity animation rather than through this field.
        /// </summary>
        DoubleAnimation daFlash;


        /// <summary>
        /// In edit mode the table name comes from App.CurrentTable and the name box is disabled, so
        /// the user can only change the policies. All five policy rows get the same combo ranges,
        /// each starting at index 0.
        /// </summary>
        public AddTable(AccountData ad, CloudTableClient tc, bool isInEditMode)
        {
            InitializeComponent();
            this.Cursor = Cursors.Arrow;
            this.Ad = ad;
            this.Tc = tc;
            this.IsInEditMode = isInEditMode;

            if (isInEditMode)
            {
                tbTableName.Text = App.CurrentTable;
                tbTableName.IsEnabled = false;
                tbErrorMessage.Text = "Edit Tabel Policies";
            }
            else
                tbErrorMessage.Text = "Add Tabel with Policies";

            // Each of the five rows (Primary to Quinary) has its own year, month, day, hour and
            // minute combo; index 0 in every one holds "0", which the Get*Policy methods use to
            // detect an unused row.
            FillYearCombo(comboAddYearsPrimary);
            FillMonthsCombo(comboAddMonthsPrimary);
            FillDaysCombo(comboAddDaysPrimary);
            FillHoursCombo(comboAddHoursPrimary);
            FillMinutesCombo(comboAddMinutesPrimary);

            FillYearCombo(comboAddYearsSecondary);
            FillMonthsCombo(comboAddMonthsSecondary);
            FillDaysCombo(comboAddDaysSecondary);
            FillHoursCombo(comboAddHoursSecondary);
            FillMinutesCombo(comboAddMinutesSecondary);

            FillYearCombo(comboAddYearsTertiary);
            FillMonthsCombo(comboAddMonthsTertiary);
            FillDaysCombo(comboAddDaysTertiary);
            FillHoursCombo(comboAddHoursTertiary);
            FillMinutesCombo(comboAddMinutesTertiary);

            FillYearCombo(comboAddYearsQuaternary);
            FillMonthsCombo(comboAddMonthsQuaternary);
            FillDaysCombo(comboAddDaysQuaternary);
            FillHoursCombo(comboAddHoursQuaternary);
            FillMinutesCombo(comboAddMinutesQuaternary);

            FillYearCombo(comboAddYearsQuinary);
            FillMonthsCombo(comboAddMonthsQuinary);
            FillDaysCombo(comboAddDaysQuinary);
            FillHoursCombo(comboAddHoursQuinary);
            FillMinutesCombo(comboAddMinutesQuinary);
        }


        /// <summary>
        /// Offers "0" and then 15 to 59, so index 1 is 15 minutes, not 1; the selected text, not
        /// the index, becomes the minute offset.
        /// </summary>
        void FillMinutesCombo(ComboBox sender)
        {
            sender.Items.Add("0");
            for (int i = 15; i < 60; i++)
                sender.Items.Add(i.ToString());
            sender.SelectedIndex = 0;
        }

        /// <summary>
        /// Hour offsets 0 to 23, with index equal to value.
        /// </summary>
        void FillHoursCombo(ComboBox sender)
        {
            for (int i = 0; i < 24; i++)
                sender.Items.Add(i.ToString());
            sender.SelectedIndex = 0;
        }

        /// <summary>
        /// Day offsets 0 to 31, with index equal to value.
        /// </summary>
        void FillDaysCombo(ComboBox sender)
        {
            for (int i = 0; i < 32; i++)
                sender.Items.Add(i.ToString());
            sender.SelectedIndex = 0;
        }

        /// <summary>
        /// Month offsets 0 to 11, with index equal to value.
        /// </summary>
        void FillMonthsCombo(ComboBox sender)
        {
            for (int i = 0; i < 12; i++)
                sender.Items.Add(i.ToString());
            sender.SelectedIndex = 0;
        }

        /// <summary>
        /// Year offsets 0 to 20, with index equal to value.
        /// </summary>
        void FillYearCombo(ComboBox sender)
        {
            for (int i = 0; i < 21; i++)
                sender.Items.Add(i.ToString());
            sender.SelectedIndex = 0;
        }

        /// <summary>
        /// Any exception from the storage calls is caught and its message shown in tbErrorMessage,
        /// leaving the window open.
        /// </summary>
        private void btnSave_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!IsInEditMode)
                {
                    // Name check ignores case: with "Orders" in App.Tables, typing "orders" is
                    // rejected.
                    List<String> lowerCaseTables = App.Tables.Select(s => s.ToLower()).ToList();
                    if (lowerCaseTables.Contains(tbTableName.Text.ToLower()))
                    {
                        // The message is written into the name box itself, replacing the typed
                        // name, and Save stops before touching storage.
                        tbTableName.Text = "table name already exists, please choose another";
                        return;
                    }
                    // IsValidTableName returns the literal "ok" on success and an error sentence
                    // otherwise, which is why the result is compared to that string.
                    String isValidTableName = IsValidTableName(tbTableName.Text);
                    if (isValidTableName != "ok")
                    {
                        tbTableName.Text = isValidTableName;
                        return;
                    }
                }

                // In edit mode the disabled name box still holds App.CurrentTable, so the
                // reference points at the table being edited.
                this.table = this.Tc.GetTableReference(tbTableName.Text);
                // Only add mode creates the table; edit mode assumes it exists, and GetPermissions
                // below would throw into the catch if it did not.
                if (!IsInEditMode)
                    this.table.CreateIfNotExists();

                // Stored in the field so that a later Yes click can write to the same object
                // without fetching again.
                this.permissions = table.GetPermissions();

                int policyCount = this.permissions.SharedAccessPolicies.Count;
                // Any existing policy triggers the confirmation, because SetPermissions discards
                // all of them; with none, nothing is lost and the save goes through at once.
                if (policyCount > 0)
                {
                    this.line0.Text = "You are about to overwrite the permissions";
                    this.line1.Text = "for the table " + App.CurrentTable;
                    FadeInAreYouSure();
                }
                else
                {
                    // No existing policies: write straight away with no overlay.
                    SetPermissions(this.table, this.permissions);
                }
            }
            catch (Exception ex)
            {
                this.tbErrorMessage.Text = ex.Message;
            }
        }

        /// <summary>
        /// Relies on table and permissions set by the earlier Save click that opened this overlay.
        /// </summary>
        private void btnYes_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetPermissions(this.table, this.permissions);
        }

        /// <summary>
        /// Declining only hides the overlay; nothing is written and the form keeps its values.
        /// </summary>
        private void btnNo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FadeOutAreYouSure();
        }

        /// <summary>
        /// Reverses FadeInAreYouSure: stops the flashing, fades the overlay from 1 to 0 and the
        /// form from 0 to 1, each over half a second.
        /// </summary>
        void FadeOutAreYouSure()
        {
            // Turned off first so the invisible overlay no longer catches clicks meant for the
            // form underneath.
            this.gridAreYouSure.IsHitTestVisible = false;

            this.borderAreYouSure.BeginAnimation(OpacityProperty, null); // stop the flashing

            // Overlay fades out.
            DoubleAnimation da = new DoubleAnimation();
            da.From = 1;
            da.To = 0;
            da.Duration = TimeSpan.FromSeconds(0.5);
            this.gridAreYouSure.BeginAnimation(OpacityProperty, da);

            // The form grid fades back in at the same time, so the two cross-fade.
            da = new DoubleAnimation();
            da.From = 0;
            da.To = 1;
            da.Duration = TimeSpan.FromSeconds(0.5);
            this.gridNewTable.BeginAnimation(OpacityProperty, da);
        }

        /// <summary>
        /// Shows the confirmation overlay over the form: the overlay fades in, its border pulses,
        /// and the form fades out, all starting together.
        /// </summary>
        void FadeInAreYouSure()
        {
            // Lets the overlay receive clicks so the Yes and No buttons respond.
            this.gridAreYouSure.IsHitTestVisible = true;

            DoubleAnimation da = new DoubleAnimation();
            da.From = 0;
            da.To = 1;
            da.Duration = TimeSpan.FromSeconds(0.5);
            this.gridAreYouSure.BeginAnimation(OpacityProperty, da);

            // Pulses the border from opacity 1 to 0.2 and back, half a second each way, so one
            // full flash takes one second; it repeats until FadeOutAreYouSure clears it.
            daFlash = new DoubleAnimation();
            daFlash.From = 1;
            daFlash.To = 0.2;
            daFlash.AutoReverse = true;
            daFlash.RepeatBehavior = RepeatBehavior.Forever;
            daFlash.Duration = TimeSpan.FromSeconds(0.5);
            this.borderAreYouSure.BeginAnimation(OpacityProperty, daFlash);

            // Form fades out behind the overlay so only the confirmation stands out.
            da = new DoubleAnimation();
            da.From = 1;
            da.To = 0;
            da.Duration = TimeSpan.FromSeconds(0.5);
            this.gridNewTable.BeginAnimation(OpacityProperty, da);
        }

        /// <summary>
        /// The server's policy set is replaced rather than merged: every policy not rebuilt from
        /// the form is removed when the permissions are written back.
        /// </summary>
        void SetPermissions(CloudTable table, TablePermissions permissions)
        {
            // Clears the fetched policies first; if the write below fails, the server keeps its
            // old policies but this local object stays cleared.
            permissions.SharedAccessPolicies.Clear();

            // A row returns a null value when it is unused, and only rows with a value are added.
            // Keys are the table name plus a distinct suffix, so the five Adds cannot collide.
            KeyValuePair<string, SharedAccessTablePolicy> primary = GetPrimaryPolicy();
            if (primary.Value != null)
                permissions.SharedAccessPolicies.Add(primary.Key, primary.Value);

            KeyValuePair<string, SharedAccessTablePolicy> secondary = GetSecondaryPolicy();
            if (secondary.Value != null)
                permissions.SharedAccessPolicies.Add(secondary.Key, secondary.Value);

            KeyValuePair<string, SharedAccessTablePolicy> tertiary = GetTertiaryPolicy();
            if (tertiary.Value != null)
                permissions.SharedAccessPolicies.Add(tertiary.Key, tertiary.Value);

            KeyValuePair<string, SharedAccessTablePolicy> quaternary = GetQuaternaryPolicy();
            if (quaternary.Value != null)
                permissions.SharedAccessPolicies.Add(quaternary.Key, quaternary.Value);

            KeyValuePair<string, SharedAccessTablePolicy> quinary = GetQuinaryPolicy();
            if (quinary.Value != null)
                permissions.SharedAccessPolicies.Add(quinary.Key, quinary.Value);

            try
            {
                // Writes the rebuilt set; with every row unused this stores an empty set, removing
                // all policies from the table.
                table.SetPermissions(permissions);
                
                // In add mode the new table becomes the current one so EditTable opens on it; in
                // edit mode it already is.
                if (!IsInEditMode)
                    App.CurrentTable = tbTableName.Text;
                
                // Only on a successful write does the window hand over to EditTable and close
                // itself.
                EditTable editTableWindow = new EditTable(Ad, Tc);
                editTableWindow.Show();
                this.Close();
            }
            catch (Exception ex)
            {
                // On failure the window stays open with the error shown, so the user can retry.
                this.tbErrorMessage.Text = ex.Message;
            }
        }

        /// <summary>
        /// Builds the Primary row's policy, or an empty key with a null value when the row is
        /// unused, which SetPermissions skips.
        /// </summary>
        KeyValuePair<String, SharedAccessTablePolicy> GetPrimaryPolicy()
        {
            // && binds tighter than ||, so the row is skipped when all five combos are at index 0
            // or when all four boxes are unchecked. IsChecked is a nullable bool, so only an
            // explicit false counts as unchecked.
            if (this.comboAddYearsPrimary.SelectedIndex == 0 &&
                this.comboAddMonthsPrimary.SelectedIndex == 0 &&
                this.comboAddDaysPrimary.SelectedIndex == 0 &&
                this.comboAddHoursPrimary.SelectedIndex == 0 &&
                this.comboAddMinutesPrimary.SelectedIndex == 0 ||
                this.checkPrimaryRead.IsChecked == false &&
                this.checkPrimaryWrite.IsChecked == false &&
                this.checkPrimaryDelete.IsChecked == false &&
                this.checkPrimaryUpdate.IsChecked == false)
                return new KeyValuePair<string, SharedAccessTablePolicy>("", null);

            //time
            SharedAccessTablePolicy policy = new SharedAccessTablePolicy()
            {
                SharedAccessExpiryTime = DateTime.UtcNow
                    .AddYears(Convert.ToInt32(this.comboAddYearsPrimary.Text))
                    .AddMonths(Convert.ToInt32(this.comboAddMonthsPrimary.Text))
                    .AddDays(Convert.ToInt32(this.comboAddDaysPrimary.Text))
                    .AddHours(Convert.ToInt32(this.comboAddHoursPrimary.Text))
                    .AddMinutes(Convert.ToInt32(this.comboAddMinutesPrimary.Text))
            };
            //permissions
            if (this.checkPrimaryRead.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Query;
            // Checkboxes map to flags combined with |=: Read gives Query, Write gives Add, Update
            // and Delete map to themselves. For example, Read plus Delete gives Query | Delete.
            if (this.checkPrimaryWrite.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Add;
            if (this.checkPrimaryUpdate.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Update;
            if (this.checkPrimaryDelete.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Delete;

            // Key is the table name with "Primary" appended, e.g. "orders" gives "ordersPrimary".
            return new KeyValuePair<string, SharedAccessTablePolicy>(this.tbTableName.Text + "Primary", policy);
        }

        /// <summary>
        /// Same rules as GetPrimaryPolicy, reading the Secondary row's controls.
        /// </summary>
        KeyValuePair<String, SharedAccessTablePolicy> GetSecondaryPolicy()
        {
            // Skipped when all five offsets are zero or when no box is checked.
            if (this.comboAddYearsSecondary.SelectedIndex == 0 &&
                this.comboAddMonthsSecondary.SelectedIndex == 0 &&
                this.comboAddDaysSecondary.SelectedIndex == 0 &&
                this.comboAddHoursSecondary.SelectedIndex == 0 &&
                this.comboAddMinutesSecondary.SelectedIndex == 0 ||
                this.checkSecondaryRead.IsChecked == false &&
                this.checkSecondaryWrite.IsChecked == false &&
                this.checkSecondaryDelete.IsChecked == false &&
                this.checkSecondaryUpdate.IsChecked == false)
                return new KeyValuePair<string, SharedAccessTablePolicy>("", null);

            //time
            SharedAccessTablePolicy policy = new SharedAccessTablePolicy()
            {
                SharedAccessExpiryTime = DateTime.UtcNow
                    .AddYears(Convert.ToInt32(this.comboAddYearsSecondary.Text))
                    .AddMonths(Convert.ToInt32(this.comboAddMonthsSecondary.Text))
                    .AddDays(Convert.ToInt32(this.comboAddDaysSecondary.Text))
                    .AddHours(Convert.ToInt32(this.comboAddHoursSecondary.Text))
                    .AddMinutes(Convert.ToInt32(this.comboAddMinutesSecondary.Text))
            };
            //permissions
            if (this.checkSecondaryRead.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Query;
            if (this.checkSecondaryWrite.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Add;
            if (this.checkSecondaryUpdate.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Update;
            if (this.checkSecondaryDelete.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Delete;

            // Key suffix "Secondary" keeps it distinct from the other rows.
            return new KeyValuePair<string, SharedAccessTablePolicy>(tbTableName.Text + "Secondary", policy);
        }

        /// <summary>
        /// Same rules as GetPrimaryPolicy, reading the Tertiary row's controls.
        /// </summary>
        KeyValuePair<String, SharedAccessTablePolicy> GetTertiaryPolicy()
        {
            if (this.comboAddYearsTertiary.SelectedIndex == 0 &&
                this.comboAddMonthsTertiary.SelectedIndex == 0 &&
                this.comboAddDaysTertiary.SelectedIndex == 0 &&
                this.comboAddHoursTertiary.SelectedIndex == 0 &&
                this.comboAddMinutesTertiary.SelectedIndex == 0 ||
                this.checkTertiaryRead.IsChecked == false &&
                this.checkTertiaryWrite.IsChecked == false &&
                this.checkTertiaryDelete.IsChecked == false &&
                this.checkTertiaryUpdate.IsChecked == false)
                return new KeyValuePair<string, SharedAccessTablePolicy>("", null);

            //time
            SharedAccessTablePolicy policy = new SharedAccessTablePolicy()
            {
                SharedAccessExpiryTime = DateTime.UtcNow
                    .AddYears(Convert.ToInt32(this.comboAddYearsTertiary.Text))
                    .AddMonths(Convert.ToInt32(this.comboAddMonthsTertiary.Text))
                    .AddDays(Convert.ToInt32(this.comboAddDaysTertiary.Text))
                    .AddHours(Convert.ToInt32(this.comboAddHoursTertiary.Text))
                    .AddMinutes(Convert.ToInt32(this.comboAddMinutesTertiary.Text))
            };
            //permissions
            if (this.checkTertiaryRead.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Query;
            if (this.checkTertiaryWrite.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Add;
            if (this.checkTertiaryUpdate.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Update;
            if (this.checkTertiaryDelete.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Delete;

            // Key suffix "Tertiary".
            return new KeyValuePair<string, SharedAccessTablePolicy>(tbTableName.Text + "Tertiary", policy);
        }

        /// <summary>
        /// Same rules as GetPrimaryPolicy, reading the Quaternary row's controls.
        /// </summary>
        KeyValuePair<String, SharedAccessTablePolicy> GetQuaternaryPolicy()
        {
            if (this.comboAddYearsQuaternary.SelectedIndex == 0 &&
                this.comboAddMonthsQuaternary.SelectedIndex == 0 &&
                this.comboAddDaysQuaternary.SelectedIndex == 0 &&
                this.comboAddHoursQuaternary.SelectedIndex == 0 &&
                this.comboAddMinutesQuaternary.SelectedIndex == 0 ||
                this.checkQuaternaryRead.IsChecked == false &&
                this.checkQuaternaryWrite.IsChecked == false &&
                this.checkQuaternaryDelete.IsChecked == false &&
                this.checkQuaternaryUpdate.IsChecked == false)
                return new KeyValuePair<string, SharedAccessTablePolicy>("", null);

            //time
            SharedAccessTablePolicy policy = new SharedAccessTablePolicy()
            {
                SharedAccessExpiryTime = DateTime.UtcNow
                    .AddYears(Convert.ToInt32(this.comboAddYearsQuaternary.Text))
                    .AddMonths(Convert.ToInt32(this.comboAddMonthsQuaternary.Text))
                    .AddDays(Convert.ToInt32(this.comboAddDaysQuaternary.Text))
                    .AddHours(Convert.ToInt32(this.comboAddHoursQuaternary.Text))
                    .AddMinutes(Convert.ToInt32(this.comboAddMinutesQuaternary.Text))
            };
            //permissions
            if (this.checkQuaternaryRead.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Query;
            if (this.checkQuaternaryWrite.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Add;
            if (this.checkQuaternaryUpdate.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Update;
            if (this.checkQuaternaryDelete.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Delete;

            // Key suffix "Quaternary".
            return new KeyValuePair<string, SharedAccessTablePolicy>(tbTableName.Text + "Quaternary", policy);
        }

        /// <summary>
        /// Same rules as GetPrimaryPolicy, reading the Quinary row's controls. The expiry is the
        /// current UTC time plus years, months, days, hours and minutes added in that order: at
        /// 10:00 UTC, 2 hours and 30 minutes give 12:30 UTC.
        /// </summary>
        KeyValuePair<String, SharedAccessTablePolicy> GetQuinaryPolicy()
        {
            if (this.comboAddYearsQuinary.SelectedIndex == 0 &&
                this.comboAddMonthsQuinary.SelectedIndex == 0 &&
                this.comboAddDaysQuinary.SelectedIndex == 0 &&
                this.comboAddHoursQuinary.SelectedIndex == 0 &&
                this.comboAddMinutesQuinary.SelectedIndex == 0 ||
                this.checkQuinaryRead.IsChecked == false &&
                this.checkQuinaryWrite.IsChecked == false &&
                this.checkQuinaryDelete.IsChecked == false &&
                this.checkQuinaryUpdate.IsChecked == false)
                return new KeyValuePair<string, SharedAccessTablePolicy>("", null);

            //time
            SharedAccessTablePolicy policy = new SharedAccessTablePolicy()
            {
                SharedAccessExpiryTime = DateTime.UtcNow
                    .AddYears(Convert.ToInt32(this.comboAddYearsQuinary.Text))
                    .AddMonths(Convert.ToInt32(this.comboAddMonthsQuinary.Text))
                    .AddDays(Convert.ToInt32(this.comboAddDaysQuinary.Text))
                    .AddHours(Convert.ToInt32(this.comboAddHoursQuinary.Text))
                    .AddMinutes(Convert.ToInt32(this.comboAddMinutesQuinary.Text))
            };
            //permissions
            if (this.checkQuinaryRead.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Query;
            if (this.checkQuinaryWrite.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Add;
            if (this.checkQuinaryUpdate.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Update;
            if (this.checkQuinaryDelete.IsChecked == true)
                policy.Permissions |= SharedAccessTablePermissions.Delete;

            // Key suffix "Quinary".
            return new KeyValuePair<string, SharedAccessTablePolicy>(tbTableName.Text + "Quinary", policy);
        }

        /// <summary>
        /// Returns "ok" or the first rule broken, checked in order: length, then first character,
        /// then every character. "ab" fails on length, "1abc" on the first character, and
        /// "my-table" on the hyphen.
        /// </summary>
        String IsValidTableName(string input)
        {
            // 3 to 63 characters inclusive; an empty string fails here before input[0] is read.
            if (input.Length < 3 || input.Length > 63)
                return "table name must be 3 - 63 characters";
            else if (char.IsDigit(input[0]))
                return "table name must begin with a letter";
            else
                for (int i = 0; i < input.Length; i++)
                {
                    // char.IsLetterOrDigit also accepts non-ASCII letters and digits, so those
                    // pass this check.
                    if (!char.IsLetterOrDigit(input[i]))
                        return "table name can contain only letters and numbers";
                }
            // Reached only when every character is a letter or digit and the first is not a digit,
            // so the name starts with a letter.
            return "ok";
        }

        /// <summary>
        /// Leaves without writing anything, going back to the window this one was opened from in
        /// each mode.
        /// </summary>
        private void btnCancel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Edit mode goes back to EditTable with the same account data and table client.
            if (IsInEditMode)
            {
                EditTable editTableWindow = new EditTable(Ad, Tc);
                editTableWindow.Show();
                this.Close();
            }
            else
            {
                // Add mode goes back to a new main window.
                MainWindow mW = new MainWindow();
                mW.Show();
                this.Close();
            }
        }
    }
}
