/*
 * Presents a WPF window that creates a new blob container, or edits an existing one, and writes up
 * to five stored access policies built from five rows of expiry combos and permission checkboxes.
 * The constructor fills every combo, and the Save handler validates the name, builds a storage
 * client from the account data, checks for duplicates and creates or fetches the container. If the
 * container already has stored policies, a confirmation overlay fades in, and the Yes handler
 * finishes the work later using the container and permissions fields that Save stored.
 * SetPermissions writes the policies, then opens the EditContainer window and closes this one;
 * Cancel returns to EditContainer or MainWindow depending on mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace AzurePolicyExplorer
{
    public partial class AddContainer : Window
    {
        /// <summary>
        /// Account data passed in by the caller; Save reads its Name, PrimaryKey and SecondaryKey
        /// to build the connection string.
        /// </summary>
        private AccountData Ad { get; set; }

        /// <summary>
        /// Set from the constructor argument, then replaced in Save by a client created from the
        /// parsed account; passed on to EditContainer when leaving this window.
        /// </summary>
        private CloudBlobClient Bc { get; set; }
        /// <summary>
        /// In add mode this is the typed name after validation; in edit mode it is
        /// App.CurrentContainer.
        /// </summary>
        private string ContainerName { get; set; }
        /// <summary>
        /// Sorted names of the account's existing containers, used only for the duplicate-name
        /// check in add mode.
        /// </summary>
        private List<string> containerNames { get; set; }
        private IEnumerable<CloudBlobContainer> containers { get; set; }

        /// <summary>
        /// Defaults to false and is set true only by the constructor. It decides whether the name
        /// is validated and checked for uniqueness, and which window Cancel returns to.
        /// </summary>
        private bool IsInEditMode { get; set; }

        /// <summary>
        /// Holds the endlessly repeating flash on the confirmation border; FadeOutAreYouSure stops
        /// it by clearing the border's opacity animation.
        /// </summary>
        private DoubleAnimation daFlash;
        /// <summary>
        /// Set by Save and read later by the Yes handler, so Yes only works after Save has run for
        /// the current attempt.
        /// </summary>
        CloudBlobContainer container { get; set; }
        /// <summary>
        /// A fresh, empty permissions object per Save; SetPermissions fills it with the form's
        /// policies before writing it.
        /// </summary>
        BlobContainerPermissions permissions { get; set; }

        public AddContainer(AccountData ad, CloudBlobClient bc, bool isInEditMode)
        {
            InitializeComponent();

            // Ad and Bc are stored together, and only when ad is non-null.
            if (ad != null)
            {
                Ad = ad;
                Bc = bc;
            }
            if (isInEditMode)
            {
                // Edit mode has been requested
                tbContainerName.Text = App.CurrentContainer;
                // In edit mode the name is fixed to the current container and the text box is
                // disabled so it cannot be changed.
                tbContainerName.IsEnabled = false;
                IsInEditMode = isInEditMode;
                // The error text block also serves as the window's heading until a message
                // replaces it.
                tbErrorMessage.Text = "Edit Container Policies";
            }
            else
                tbErrorMessage.Text = "Add Container with Policies";

            // Each of the five policy rows gets the same five combos, all starting at index 0; a
            // row with every combo at index 0 yields no policy in its Get*Policy method.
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
        #region FillCombos

        /// <summary>
        /// Items are "0" followed by "15" through "59", so index 1 means 15 minutes and values 1 to
        /// 14 cannot be picked. The text is later parsed with Convert.ToInt32, so items must stay
        /// numeric.
        /// </summary>
        private void FillMinutesCombo(ComboBox sender)
        {
            sender.Items.Add("0");
            for (int i = 15; i < 60; i++)
                sender.Items.Add(i.ToString());
            sender.SelectedIndex = 0;
        }

        /// <summary>
        /// Hours 0 through 23, so index equals value.
        /// </summary>
        private void FillHoursCombo(ComboBox sender)
        {
            for (int i = 0; i < 24; i++)
                sender.Items.Add(i.ToString());
            sender.SelectedIndex = 0;
        }

        /// <summary>
        /// Days 0 through 31 (32 items), index equals value.
        /// </summary>
        private void FillDaysCombo(ComboBox sender)
        {
            for (int i = 0; i < 32; i++)
                sender.Items.Add(i.ToString());
            sender.SelectedIndex = 0;
        }

        /// <summary>
        /// Months 0 through 11, index equals value.
        /// </summary>
        private void FillMonthsCombo(ComboBox sender)
        {
            for (int i = 0; i < 12; i++)
                sender.Items.Add(i.ToString());
            sender.SelectedIndex = 0;
        }

        /// <summary>
        /// Years 0 through 20, index equals value.
        /// </summary>
        private void FillYearCombo(ComboBox sender)
        {
            for (int i = 0; i < 21; i++)
                sender.Items.Add(i.ToString());
            sender.SelectedIndex = 0;
        }
        #endregion
        /// <summary>
        /// Runs the whole save path: check name, connect, check uniqueness, get or create the
        /// container, then either write policies now or ask for confirmation first. Every failure
        /// is reported in tbErrorMessage and the window stays open.
        /// </summary>
        private void btnSave_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // An empty name stops the save with a message before any storage call is made.
                if (tbContainerName.Text.Length > 0)
                {
                    if (!IsInEditMode)
                    {
                        ContainerName = tbContainerName.Text;
                        // IsValidContainerName returns the literal "ok" on success or a message
                        // naming the first rule broken, which is shown as is.
                        string resultContainerName = IsValidContainerName(ContainerName);
                        if (resultContainerName != "ok")
                        {
                            tbErrorMessage.Text = resultContainerName;
                            return;
                        }
                    }
                    else
                        ContainerName = App.CurrentContainer;

                    // The primary key is used whenever it is non-empty; the secondary key is used
                    // only when the primary key is an empty string.
                    string key = Ad.PrimaryKey.Length > 0 ? Ad.PrimaryKey : Ad.SecondaryKey;
                    // Builds an HTTPS connection string from the account name and the chosen key.
                    String CS =
                        String.Format("DefaultEndpointsProtocol=https;AccountName={0};AccountKey={1}",
                        Ad.Name, key);
                    CloudStorageAccount account = null;

                    // A parse failure is reported as an unresolvable name/key pair instead of
                    // reaching the outer handler.
                    try
                    {
                        account =
                            CloudStorageAccount.Parse(CS);
                    }
                    catch (Exception)
                    {
                        tbErrorMessage.Text = "Could not resolve account name with key provided";
                        return;
                    }
                    // The client is rebuilt from the parsed account, replacing whatever client the
                    // constructor stored.
                    Bc = account.CreateCloudBlobClient();

                    // Retrieve a list of the containers.
                    containers = Bc.ListContainers();
                    // Make sure the new container name is unique
                    if (!IsInEditMode)
                    {
                        // The duplicate check uses List.Contains, so it is an exact,
                        // case-sensitive match. Edit mode skips it because the container is
                        // expected to exist.
                        containerNames = (from cont in containers
                                          orderby cont.Name
                                          select cont.Name).ToList();

                        if (containerNames.Contains(ContainerName))
                        {
                            tbErrorMessage.Text = "container name already exists";
                            return;
                        }
                    }
                    // Create or retrieve a container
                    container = Bc.GetContainerReference(ContainerName);
                    // Create the container if it doesn't already exist.
                    container.CreateIfNotExists();

                    // Because this object starts empty, the policies written later replace all
                    // stored policies on the container rather than adding to them.
                    permissions = new BlobContainerPermissions();
                    //if existing policies, popup dialog to see if they really want to do this
                    int count = container.GetPermissions().SharedAccessPolicies.Count;
                    // When the container already holds stored policies, the write waits for the
                    // user's answer in the overlay; container and permissions are kept in fields
                    // so the Yes handler can finish it.
                    if (count > 0)
                    {
                        line0.Text = "You are about to overwrite the";
                        line1.Text = "permissions for " + App.CurrentContainer;
                        FadeInAreYouSure();
                    }
                    else
                        SetPermissions(permissions, container);
                }
                else
                    tbErrorMessage.Text = "Must provide a container name";
            }
            catch (Exception eGeneral)
            {
                // Storage errors from listing, creating or reading permissions end up here, and
                // only their message is shown.
                tbErrorMessage.Text = eGeneral.Message;
            }
        }

        /// <summary>
        /// Writes the empty permissions first, which clears the container's stored policies. It
        /// then adds one policy per filled row in the order Primary to Quinary and writes again.
        /// Keys are the container name plus the row suffix, so for "photos" they are
        /// "photosPrimary", "photosSecondary" and so on, which keeps the five keys distinct.
        /// </summary>
        private void SetPermissions(BlobContainerPermissions bcp, CloudBlobContainer cont)
        {
            cont.SetPermissions(bcp);

            //set stored access policies
            KeyValuePair<string, SharedAccessBlobPolicy> policy = GetPrimaryPolicy();
            // A null Value is the marker each Get*Policy method returns for a row left empty, so
            // that row is skipped.
            if (policy.Value != null)
            {
                bcp.SharedAccessPolicies.Add(policy.Key, policy.Value);
            }

            policy = GetSecondaryPolicy();
            if (policy.Value != null)
            {
                bcp.SharedAccessPolicies.Add(policy.Key, policy.Value);
            }

            policy = GetTertiaryPolicy();
            if (policy.Value != null)
            {
                bcp.SharedAccessPolicies.Add(policy.Key, policy.Value);
            }

            policy = GetQuaternaryPolicy();
            if (policy.Value != null)
            {
                bcp.SharedAccessPolicies.Add(policy.Key, policy.Value);
            }

            policy = GetQuinaryPolicy();
            if (policy.Value != null)
            {
                bcp.SharedAccessPolicies.Add(policy.Key, policy.Value);
            }

            // This second write stores the collected policies on the container.
            cont.SetPermissions(bcp);

            //set CurrentContainer value to tbContainerName.Text
            if (!IsInEditMode)
                App.CurrentContainer = tbContainerName.Text;

            // After writing, the user is moved to EditContainer with the same account data and
            // client, and this window closes.
            EditContainer ec = new EditContainer(Ad, Bc);
            ec.Show();
            this.Close();
        }

        /// <summary>
        /// Returns ("", null) when all five combos are at index 0 or all four checkboxes are
        /// unchecked. Otherwise it returns a policy keyed by container name plus "Primary". A
        /// checkbox whose IsChecked is null counts neither as unchecked in the skip test nor as
        /// checked when flags are added.
        /// </summary>
        private KeyValuePair<string, SharedAccessBlobPolicy> GetPrimaryPolicy()
        {
            SharedAccessBlobPolicy policy;
            if ((comboAddYearsPrimary.SelectedIndex == 0 &&
                comboAddMonthsPrimary.SelectedIndex == 0 &&
                comboAddDaysPrimary.SelectedIndex == 0 &&
                comboAddHoursPrimary.SelectedIndex == 0 &&
                comboAddMinutesPrimary.SelectedIndex == 0) ||
                (checkPrimaryRead.IsChecked == false &&
                checkPrimaryWrite.IsChecked == false &&
                checkPrimaryDelete.IsChecked == false &&
                checkPrimaryList.IsChecked == false))
            {
                return new KeyValuePair<string, SharedAccessBlobPolicy>("", null);
            }
            else
            {
                policy = new SharedAccessBlobPolicy();
                // The expiry is UtcNow plus years, then months, days, hours and minutes, in that
                // order. For example, 1 year, 2 months, 0 days, 3 hours and 15 minutes gives now +
                // 1y + 2mo + 3h + 15m. Because AddMonths clamps the day of month, the order
                // matters: 31 January plus 1 month lands on the last day of February before days
                // are added.
                policy.SharedAccessExpiryTime =
                    DateTime.UtcNow.AddYears(Convert.ToInt32(comboAddYearsPrimary.Text))
                    .AddMonths(Convert.ToInt32(comboAddMonthsPrimary.Text))
                    .AddDays(Convert.ToInt32(comboAddDaysPrimary.Text))
                    .AddHours(Convert.ToInt32(comboAddHoursPrimary.Text))
                    .AddMinutes(Convert.ToInt32(comboAddMinutesPrimary.Text));
                // Permissions start as None and each checked box ORs in its flag, so any mix of
                // Read, Write, Delete and List is possible.
                if (checkPrimaryRead.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.Read;
                if (checkPrimaryWrite.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.Write;
                if (checkPrimaryDelete.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.Delete;
                if (checkPrimaryList.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.List;
                // The key is read from the text box, which in edit mode holds
                // App.CurrentContainer.
                return new KeyValuePair<string, SharedAccessBlobPolicy>(tbContainerName.Text + "Primary", policy);
            }
        }

        /// <summary>
        /// Same rules as GetPrimaryPolicy, applied to the Secondary row's controls; the key suffix
        /// is "Secondary".
        /// </summary>
        private KeyValuePair<string, SharedAccessBlobPolicy> GetSecondaryPolicy()
        {
            SharedAccessBlobPolicy policy;
            if ((comboAddYearsSecondary.SelectedIndex == 0 &&
                comboAddMonthsSecondary.SelectedIndex == 0 &&
                comboAddDaysSecondary.SelectedIndex == 0 &&
                comboAddHoursSecondary.SelectedIndex == 0 &&
                comboAddMinutesSecondary.SelectedIndex == 0) ||
                (checkSecondaryRead.IsChecked == false &&
                checkSecondaryWrite.IsChecked == false &&
                checkSecondaryDelete.IsChecked == false &&
                checkSecondaryList.IsChecked == false))
            {
                return new KeyValuePair<string, SharedAccessBlobPolicy>("", null);
            }
            else
            {
                policy = new SharedAccessBlobPolicy();
                policy.SharedAccessExpiryTime =
                    DateTime.UtcNow.AddYears(Convert.ToInt32(comboAddYearsSecondary.Text))
                    .AddMonths(Convert.ToInt32(comboAddMonthsSecondary.Text))
                    .AddDays(Convert.ToInt32(comboAddDaysSecondary.Text))
                    .AddHours(Convert.ToInt32(comboAddHoursSecondary.Text))
                    .AddMinutes(Convert.ToInt32(comboAddMinutesSecondary.Text));
                if (checkSecondaryRead.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.Read;
                if (checkSecondaryWrite.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.Write;
                if (checkSecondaryDelete.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.Delete;
                if (checkSecondaryList.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.List;
                return new KeyValuePair<string, SharedAccessBlobPolicy>(tbContainerName.Text + "Secondary", policy);
            }
        }

        /// <summary>
        /// Same rules as GetPrimaryPolicy, applied to the Tertiary row's controls; the key suffix
        /// is "Tertiary".
        /// </summary>
        private KeyValuePair<string, SharedAccessBlobPolicy> GetTertiaryPolicy()
        {
            SharedAccessBlobPolicy policy;
            if ((comboAddYearsTertiary.SelectedIndex == 0 &&
                comboAddMonthsTertiary.SelectedIndex == 0 &&
                comboAddDaysTertiary.SelectedIndex == 0 &&
                comboAddHoursTertiary.SelectedIndex == 0 &&
                comboAddMinutesTertiary.SelectedIndex == 0) ||
                (checkTertiaryRead.IsChecked == false &&
                checkTertiaryWrite.IsChecked == false &&
                checkTertiaryDelete.IsChecked == false &&
                checkTertiaryList.IsChecked == false))
            {
                return new KeyValuePair<string, SharedAccessBlobPolicy>("", null);
            }
            else
            {
                policy = new SharedAccessBlobPolicy();
                policy.SharedAccessExpiryTime =
                    DateTime.UtcNow.AddYears(Convert.ToInt32(comboAddYearsTertiary.Text))
                    .AddMonths(Convert.ToInt32(comboAddMonthsTertiary.Text))
                    .AddDays(Convert.ToInt32(comboAddDaysTertiary.Text))
                    .AddHours(Convert.ToInt32(comboAddHoursTertiary.Text))
                    .AddMinutes(Convert.ToInt32(comboAddMinutesTertiary.Text));
                if (checkTertiaryRead.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.Read;
                if (checkTertiaryWrite.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.Write;
                if (checkTertiaryDelete.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.Delete;
                if (checkTertiaryList.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.List;
                return new KeyValuePair<string, SharedAccessBlobPolicy>(tbContainerName.Text + "Tertiary", policy);
            }
        }

        /// <summary>
        /// Same rules as GetPrimaryPolicy, applied to the Quaternary row's controls; the key suffix
        /// is "Quaternary".
        /// </summary>
        private KeyValuePair<string, SharedAccessBlobPolicy> GetQuaternaryPolicy()
        {
            SharedAccessBlobPolicy policy;
            if ((comboAddYearsQuaternary.SelectedIndex == 0 &&
                comboAddMonthsQuaternary.SelectedIndex == 0 &&
                comboAddDaysQuaternary.SelectedIndex == 0 &&
                comboAddHoursQuaternary.SelectedIndex == 0 &&
                comboAddMinutesQuaternary.SelectedIndex == 0) ||
                (checkQuaternaryRead.IsChecked == false &&
                checkQuaternaryWrite.IsChecked == false &&
                checkQuaternaryDelete.IsChecked == false &&
                checkQuaternaryList.IsChecked == false))
            {
                return new KeyValuePair<string, SharedAccessBlobPolicy>("", null);
            }
            else
            {
                policy = new SharedAccessBlobPolicy();
                policy.SharedAccessExpiryTime =
                    DateTime.UtcNow.AddYears(Convert.ToInt32(comboAddYearsQuaternary.Text))
                    .AddMonths(Convert.ToInt32(comboAddMonthsQuaternary.Text))
                    .AddDays(Convert.ToInt32(comboAddDaysQuaternary.Text))
                    .AddHours(Convert.ToInt32(comboAddHoursQuaternary.Text))
                    .AddMinutes(Convert.ToInt32(comboAddMinutesQuaternary.Text));
                if (checkQuaternaryRead.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.Read;
                if (checkQuaternaryWrite.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.Write;
                if (checkQuaternaryDelete.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.Delete;
                if (checkQuaternaryList.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.List;
                return new KeyValuePair<string, SharedAccessBlobPolicy>(tbContainerName.Text + "Quaternary", policy);
            }
        }

        /// <summary>
        /// Same rules as GetPrimaryPolicy, applied to the Quinary row's controls; the key suffix is
        /// "Quinary".
        /// </summary>
        private KeyValuePair<string, SharedAccessBlobPolicy> GetQuinaryPolicy()
        {
            SharedAccessBlobPolicy policy;
            if ((comboAddYearsQuinary.SelectedIndex == 0 &&
                comboAddMonthsQuinary.SelectedIndex == 0 &&
                comboAddDaysQuinary.SelectedIndex == 0 &&
                comboAddHoursQuinary.SelectedIndex == 0 &&
                comboAddMinutesQuinary.SelectedIndex == 0) ||
                (checkQuinaryRead.IsChecked == false &&
                checkQuinaryWrite.IsChecked == false &&
                checkQuinaryDelete.IsChecked == false &&
                checkQuinaryList.IsChecked == false))
            {
                return new KeyValuePair<string, SharedAccessBlobPolicy>("", null);
            }
            else
            {
                policy = new SharedAccessBlobPolicy();
                policy.SharedAccessExpiryTime =
                    DateTime.UtcNow.AddYears(Convert.ToInt32(comboAddYearsQuinary.Text))
                    .AddMonths(Convert.ToInt32(comboAddMonthsQuinary.Text))
                    .AddDays(Convert.ToInt32(comboAddDaysQuinary.Text))
                    .AddHours(Convert.ToInt32(comboAddHoursQuinary.Text))
                    .AddMinutes(Convert.ToInt32(comboAddMinutesQuinary.Text));
                if (checkQuinaryRead.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.Read;
                if (checkQuinaryWrite.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.Write;
                if (checkQuinaryDelete.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.Delete;
                if (checkQuinaryList.IsChecked == true)
                    policy.Permissions |= SharedAccessBlobPermissions.List;
                return new KeyValuePair<string, SharedAccessBlobPolicy>(tbContainerName.Text + "Quinary", policy);
            }
        }

        //Container names must start with a letter or number, and can contain only letters, numbers, and the dash (-) character.

        //Every dash (-) character must be immediately preceded and followed by a letter or number; consecutive dashes are not permitted in container names.

        //All letters in a container name must be lowercase.

        //Container names must be from 3 through 63 characters long.
        private string IsValidContainerName(string input)
        {
            // Checks the rules in a fixed order and returns the first failure's message, or "ok".
            // For example, "My-box" passes the length and first-character checks, then stops at
            // the uppercase "M".
            if (input.Length < 3 || input.Length > 63)
                return "container name must be 3 - 63 characters";
            // The first character is checked here, so the dash loop below never needs to look at
            // index 0.
            if (!Char.IsLetterOrDigit(input[0]))
                return "container name must begin with a letter or number";
            // A single pass rejects uppercase letters and any character other than a letter, digit
            // or dash; uppercase is tested first, so "A" gets the lowercase message.
            for (int i = 0; i < input.Length; i++)
            {
                if (Char.IsUpper(input[i]))
                    return "container name letters must be lower case";
                if (!Char.IsLetterOrDigit(input[i]) && input[i] != '-')
                    return "container name can contain only letters, numbers, and the dash character";
            }
            // The trailing dash is checked separately because the neighbour loop below stops
            // before the last character.
            if (input[input.Length - 1] == '-')
                return "container name cannot end with the dash character";
            // Inspects only inner characters, so both neighbours always exist. For "ab--c", the
            // dash at index 2 has another dash after it, so the name is rejected; this is how
            // consecutive dashes are caught.
            for (int i = 1; i < input.Length - 1; i++)
            {
                if (input[i] == '-')
                    if (!Char.IsLetterOrDigit(input[i - 1]) || !Char.IsLetterOrDigit(input[i + 1]))
                        return "dash must be preceeded and followed by a letter or number";
            }
            return "ok";
        }

        /// <summary>
        /// The press animation plays first, and navigation away happens only when it completes.
        /// </summary>
        private void btnCancel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Storyboard sb = ClickAnimator.ClickAnimation(btnCancel, 0.95);
            sb.Completed += new EventHandler(sb_Completed);
            sb.Begin();
        }

        /// <summary>
        /// Edit mode returns to EditContainer with the same account data and client; add mode opens
        /// a new MainWindow. Either way this window closes without writing anything.
        /// </summary>
        private void sb_Completed(object sender, EventArgs e)
        {
            if (IsInEditMode)
            {
                EditContainer ec = new EditContainer(Ad, Bc);
                ec.Show();
                this.Close();
            }
            else
            {
                MainWindow mw = new MainWindow();
                mw.Show();
                this.Close();
            }
        }

        /// <summary>
        /// Completes the save that Save postponed, using the container and empty permissions object
        /// it stored.
        /// </summary>
        private void btnYes_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetPermissions(permissions, container);
        }

        /// <summary>
        /// Declining only hides the overlay; nothing is written and the form can be changed and
        /// saved again.
        /// </summary>
        private void btnNo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FadeOutAreYouSure();
        }

        /// <summary>
        /// Hit testing is turned off first so the fading overlay stops catching clicks. Passing
        /// null to the border's BeginAnimation removes the endless flash, so its opacity falls back
        /// to its base value. The overlay then fades from 1 to 0 while the form fades from 0 to 1,
        /// both over 500 ms.
        /// </summary>
        private void FadeOutAreYouSure()
        {
            gridAreYouSure.IsHitTestVisible = false;
            borderAreYouSure.BeginAnimation(UIElement.OpacityProperty, null);
            DoubleAnimation da = new DoubleAnimation()
            {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(500))
            };
            gridAreYouSure.BeginAnimation(UIElement.OpacityProperty, da);

            da = new DoubleAnimation()
            {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromMilliseconds(500))
            };
            gridNewContainer.BeginAnimation(UIElement.OpacityProperty, da);
        }

        /// <summary>
        /// Mirrors FadeOutAreYouSure: the overlay becomes clickable and fades in while the form
        /// fades out over 500 ms. The border pulses between 1 and 0.2 with auto-reverse until the
        /// fade-out clears it.
        /// </summary>
        private void FadeInAreYouSure()
        {
            gridAreYouSure.IsHitTestVisible = true;

            DoubleAnimation da = new DoubleAnimation()
            {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromMilliseconds(500))
            };
            gridAreYouSure.BeginAnimation(UIElement.OpacityProperty, da);

            daFlash = new DoubleAnimation()
                {
                    From = 1,
                    To = 0.2,
                    AutoReverse = true,
                    RepeatBehavior = RepeatBehavior.Forever,
                    Duration = new Duration(TimeSpan.FromMilliseconds(500))
                };
            borderAreYouSure.BeginAnimation(UIElement.OpacityProperty, daFlash);

            da = new DoubleAnimation()
            {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(500))
            };
            gridNewContainer.BeginAnimation(UIElement.OpacityProperty, da);
        }


    }
}
