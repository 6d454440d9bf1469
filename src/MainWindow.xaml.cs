/*
 * This is a WPF window for choosing a stored Azure storage account and browsing its blob
 * containers or tables before opening a window to add or edit one. Picking an account in the combo
 * box stores its name in App.CurrentAccount. App.whosUp then decides which pane is shown:
 * containers or tables. Each load builds a connection string from the stored account name and key,
 * creates a client with a 4-second request limit, and lists the names sorted alphabetically into
 * rows built in code. Clicking a row or a "new" button plays a click animation, and its Completed
 * handler opens the next window and closes this one.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace AzurePolicyExplorer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The account record last looked up from App.CurrentAccount. The container-edit path
        /// reuses it later without looking it up again.
        /// </summary>
        AccountData ad;
        #region Declarations container
        IEnumerable<CloudBlobContainer> containers;
        /// <summary>
        /// The sorted container names that FillContainers renders. It is reset to an empty list
        /// whenever there is no account or the listing fails.
        /// </summary>
        List<string> containerNames;
        #endregion
        #region Declarations table
        IEnumerable<CloudTable> tables;
        /// <summary>
        /// The sorted table names that FillTables renders. GetTables also publishes this list
        /// through App.Tables.
        /// </summary>
        List<string> tableNames;
        #endregion
        #region Declarations storage
        /// <summary>
        /// Set by PerformContainerClick and passed unchanged to EditContainer when a container row
        /// is clicked. That click path only works after a successful container listing.
        /// </summary>
        private CloudBlobClient blobClient;
        private CloudTableClient tableClient;
        #endregion Declarations storage

        public MainWindow()
        {
            InitializeComponent();
            // This runs after InitializeComponent, so the named XAML elements already exist when
            // the window is handed over.
            UserPreferences.GetUIPreferences(this);
        }

        #region Account management 

        private void btnAddAccount_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Storyboard sb = ClickAnimator.ClickAnimation(btnAddAccount, 0.95);
            sb.Begin();
            // Passing null instead of an account name tells AddAccount to create a new account.
            // The edit button passes the selected name instead.
            AddAccount addAccount = new AddAccount(null);
            addAccount.Show();
            this.Close();
        }

        private void btnEditAccount_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Storyboard sb = ClickAnimator.ClickAnimation(btnEditAccount, 0.95);
            sb.Begin();
            // Index 0 is the "--select account--" placeholder, so only a real account can be
            // edited.
            if (comboAccountName.SelectedIndex > 0)
            {
                AddAccount addAccount = new AddAccount(comboAccountName.Text);
                addAccount.Show();
                this.Close();
            }
        }

        private void ComboAccount_Loaded(object sender, RoutedEventArgs e)
        {
            FillComboBox();
            // If no account was chosen before, the placeholder is selected. That selection change
            // runs HideStuff through comboAccountName_SelectionChanged.
            if (App.CurrentAccount == null || App.CurrentAccount == "")
                comboAccountName.SelectedIndex = 0;
        }

        private void FillComboBox()
        {
            // The placeholder is always item 0. Every "SelectedIndex > 0" check in this window
            // relies on that position.
            comboAccountName.Items.Clear();
            comboAccountName.Items.Add("--select account--");
            StoredData.GetAccounts();
            // Names are copied into a separate sorted list. Replacing App.AccountsData inside the
            // loop therefore does not disturb the loop.
            List<string> accountList = App.AccountsData.OrderBy(item => item.Name).Select(item => item.Name).ToList();
            foreach (string accountName in accountList)
            {
                // An entry with this exact name empties the account data. It is not added to the
                // combo box, but the loop keeps going.
                if (accountName == "FileNotFoundException")
                {
                    App.AccountsData = new List<AccountData>();
                }
                else
                if (accountName == "09fa59e4-09c3-4beb-b3f2-5a1992eb9045")
                {
                    // For the fixed GUID string, the account data is emptied, the add and edit
                    // buttons are disabled, and both pane borders stop taking clicks. The loop
                    // stops, so no names after it are listed.
                    App.AccountsData = new List<AccountData>();
                    btnAddAccount.IsEnabled = false;
                    btnEditAccount.IsEnabled = false;
                    borderTable.IsHitTestVisible = false;
                    borderContainer.IsHitTestVisible = false;
                    break;
                }
                else
                {
                    comboAccountName.Items.Add(accountName);
                }
            }
            // This reselects the account used before the rebuild. If App.CurrentAccount names no
            // item, nothing is selected.
            SetComboToCurrentAccount();
        }

        private void SetComboToCurrentAccount()
        {
            comboAccountName.SelectedItem = App.CurrentAccount;
        }

        private void comboAccountName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            tbTitle.Text = "Manage Stored Access Policies for Tables and Containers";
            #region Check for ShowTables/ShowContainers
            // Selecting a real account shows both pane borders and reloads whichever pane
            // App.whosUp last recorded. If App.whosUp holds neither value, neither grid is shown.
            if (comboAccountName.SelectedIndex > 0)
            {
                App.CurrentAccount = comboAccountName.SelectedItem.ToString();
                borderTable.Visibility = Visibility.Visible;
                borderContainer.Visibility = Visibility.Visible;
                if (App.whosUp == "container")
                {
                    gridContainer.Visibility = Visibility.Visible;
                    PerformContainerClick();
                }
                else if (App.whosUp == "table")
                {
                    gridTable.Visibility = Visibility.Visible;
                    PerformTableClick();
                }
            }
            else
            {
                // Choosing the placeholder clears the current account, so the next load sees no
                // selection.
                App.CurrentAccount = "";
                HideStuff();
            }
            #endregion Check for ShowTables/ShowContainers

        }

        /// <summary>
        /// Hidden keeps the elements' layout space, whereas the pane switches below use Collapsed.
        /// </summary>
        private void HideStuff()
        {
            borderTable.Visibility = Visibility.Hidden;
            borderContainer.Visibility = Visibility.Hidden;
            gridContainer.Visibility = Visibility.Hidden;
            gridTable.Visibility = Visibility.Hidden;
        }

        #endregion

        #region Container management

        private void btnNewContainer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Storyboard sb = ClickAnimator.ClickAnimation(btnNewContainer, 0.95);
            // The window only changes after the click animation finishes, so the user sees the
            // press effect first.
            sb.Completed += new EventHandler(sbNew_Completed);
            sb.Begin();
        }

        private void sbNew_Completed(object sender, EventArgs e)
        {
            // This lookup requires App.CurrentAccount to match an entry in App.AccountsData,
            // because First throws when nothing matches.
            if (comboAccountName.SelectedIndex > 0)
            {
                #region Get account info
                ad = App.AccountsData.First(x => x.Name == App.CurrentAccount);
                string acc = ad.Name;
                // The primary key is preferred, and the secondary key is used only when the
                // primary key is empty. For example, PrimaryKey "" with SecondaryKey "k2" uses
                // "k2".
                string key = ad.PrimaryKey.Length > 0 ? ad.PrimaryKey : ad.SecondaryKey;
                #endregion
                // For example, account "demo" with key "abc" gives
                // "DefaultEndpointsProtocol=https;AccountName=demo;AccountKey=abc".
                string storageConnectionString = string.Format("DefaultEndpointsProtocol=https;AccountName={0};AccountKey={1}", acc, key);
                #region Create client
                CloudStorageAccount account = null;
                try
                {
                    account = CloudStorageAccount.Parse(storageConnectionString);
                }
                catch (Exception)
                {
                    tbTitle.Text = "No valid combination of account information found";
                    HideStuff();
                    return;
                }

                CloudBlobClient blobClientx = account.CreateCloudBlobClient();
                // Each storage request made through this client is limited to 4 seconds in total.
                blobClientx.DefaultRequestOptions.MaximumExecutionTime = new TimeSpan(0, 0, 4);
                #endregion Create client

                // The third argument is false here, and the table path passes false to AddTable in
                // the same way.
                AddContainer ace = new AddContainer(ad, blobClientx, false);
                ace.Show();
                this.Close();
            }

        }

        private void borderContainer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The wait cursor stays until FillContainers resets it. The catch and no-account
            // branches also call FillContainers, so those paths reset it too.
            this.Cursor = Cursors.Wait;
            Storyboard sb = ClickAnimator.ClickAnimation(borderContainer, 0.9);
            sb.Completed += new EventHandler(sbContainer_Completed);
            sb.Begin();
        }

        private void sbContainer_Completed(object sender, EventArgs e)
        {
            PerformContainerClick();
        }

        private void PerformContainerClick()
        {
            tbTitle.Text = "Manage Stored Access Policies for Tables and Containers";
            // This records the container pane, so the next account selection reopens it.
            App.whosUp = "container";
            gridTable.Visibility = Visibility.Collapsed;
            gridContainer.Visibility = Visibility.Visible;

            #region Load containers

            // Without a real account, the list is cleared rather than loaded.
            if (comboAccountName.SelectedIndex > 0)
            {
                try
                {
                    #region Get account info
                    ad = App.AccountsData.First(x => x.Name == App.CurrentAccount);
                    string acc = ad.Name;
                    string key = ad.PrimaryKey.Length > 0 ? ad.PrimaryKey : ad.SecondaryKey;
                    #endregion
                    string storageConnectionString = string.Format("DefaultEndpointsProtocol=https;AccountName={0};AccountKey={1}", acc, key);
                    #region Create client
                    CloudStorageAccount account = null;
                    // Parse throws when the name or key cannot form a valid connection string.
                    // That exception falls into the catch below.
                    account = CloudStorageAccount.Parse(storageConnectionString);

                    blobClient = account.CreateCloudBlobClient();
                    blobClient.DefaultRequestOptions.MaximumExecutionTime = new TimeSpan(0, 0, 4);
                    #endregion Create client

                    containers = blobClient.ListContainers(null, ContainerListingDetails.None);
                    // ToList makes the listing run inside the try, so network, timeout or
                    // authentication failures are caught there.
                    containerNames = containers.OrderBy(container => container.Name).Select(container => container.Name).ToList();
                    FillContainers();
                }
                catch (Exception)
                {
                    // On any failure, the panes are hidden and the container selection is cleared.
                    // An empty list is rendered, which also restores the arrow cursor.
                    tbTitle.Text = "No valid combination of account information found";
                    HideStuff();
                    App.CurrentContainer = "";
                    containerNames = new List<string>();
                    FillContainers();
                }
            }
            else
            {
                App.CurrentContainer = "";
                containerNames = new List<string>();
                FillContainers();
            }
            #endregion Load containers
        }

        private void FillContainers()
        {
            stackPanelContainer.Children.Clear();
            // An empty list leaves the panel empty, but the cursor is still reset below.
            if (containerNames.Count > 0)
            {
                for (int i = 0; i < containerNames.Count; i++)
                {
                    #region row panel
                    Border border = new Border();
                    border.BorderThickness = new Thickness(1);
                    border.BorderBrush = new SolidColorBrush(Color.FromRgb(238, 238, 247)); //eeeef7
                    // A fully transparent brush is used instead of no background, because in WPF a
                    // null background does not take mouse hits.
                    border.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                    border.Margin = new Thickness(0, 0, 10, 4);
                    // The Tag carries the container name back to b_MouseDown, so the row needs no
                    // other lookup.
                    border.Tag = containerNames[i];
                    border.MouseDown += new MouseButtonEventHandler(b_MouseDown);
                    stackPanelContainer.Children.Add(border);
                    Grid gridx = new Grid();
                    border.Child = gridx;
                    ColumnDefinition column = new ColumnDefinition();
                    column.Width = new GridLength(1, GridUnitType.Star);
                    gridx.ColumnDefinitions.Add(column);
                    column = new ColumnDefinition();
                    // With 1* and 3* widths, the icon column gets a quarter of the row and the
                    // name column gets three quarters.
                    column.Width = new GridLength(3, GridUnitType.Star);
                    gridx.ColumnDefinitions.Add(column);

                    Image img = new Image();
                    Uri uri = new Uri("Images/container.png", UriKind.Relative);
                    BitmapImage bitmap = new BitmapImage(uri);
                    img.Source = bitmap;
                    img.Height = 40;
                    img.HorizontalAlignment = HorizontalAlignment.Left;
                    // The image and text ignore hit testing, so clicks reach the Border. That
                    // keeps the Border as the sender, with the Tag that b_MouseDown reads.
                    img.IsHitTestVisible = false;
                    gridx.Children.Add(img);
                    Grid.SetColumn(img, 0);

                    TextBlock tb = new TextBlock();
                    Style style = this.FindResource("LabelCodeBehind") as Style;
                    tb.Style = style;
                    tb.Text = containerNames[i];
                    tb.HorizontalAlignment = HorizontalAlignment.Left;
                    tb.VerticalAlignment = VerticalAlignment.Center;
                    tb.IsHitTestVisible = false;
                    gridx.Children.Add(tb);
                    Grid.SetColumn(tb, 1);
                    #endregion row panel
                }
            }
            this.Cursor = Cursors.Arrow;
        }

        private void b_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border borderx = sender as Border;
            // The container name is stored before the animation runs, so it is already set when
            // EditContainer opens.
            App.CurrentContainer = borderx.Tag.ToString();
            Storyboard sb = ClickAnimator.ClickAnimation(borderx, 0.97);
            sb.Completed += new EventHandler(sb_Completed);
            sb.Begin();
        }

        private void sb_Completed(object sender, EventArgs e)
        {
            // This uses the ad and blobClient fields from the last PerformContainerClick instead
            // of building a new client.
            EditContainer editContainer = new EditContainer(ad, blobClient);
            editContainer.Show();
            this.Close();
        }

        #endregion

        #region Table management

        private void borderTable_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // FillTables resets this cursor on every branch of PerformTableClick.
            this.Cursor = Cursors.Wait;
            Storyboard sb = ClickAnimator.ClickAnimation(borderTable, 0.9);
            sb.Completed += new EventHandler(sbTable_Completed);
            sb.Begin();
        }

        private void sbTable_Completed(object sender, EventArgs e)
        {
            PerformTableClick();
        }

        private void PerformTableClick()
        {
            App.whosUp = "table";
            gridContainer.Visibility = Visibility.Collapsed;
            gridTable.Visibility = Visibility.Visible;

            #region Load tables

            if (comboAccountName.SelectedIndex > 0)
            {
                #region Get account info
                // Unlike the container path, this lookup sits outside the try, so a missing
                // account is not turned into the error title.
                ad = App.AccountsData.First(x => x.Name == App.CurrentAccount);
                string acc = ad.Name;
                string key = ad.PrimaryKey.Length > 0 ? ad.PrimaryKey : ad.SecondaryKey;
                #endregion
                try
                {
                    string storageConnectionString = string.Format("DefaultEndpointsProtocol=https;AccountName={0};AccountKey={1}", acc, key);
                    CloudStorageAccount account = CloudStorageAccount.Parse(storageConnectionString);

                    tableClient = account.CreateCloudTableClient();
                    tableClient.DefaultRequestOptions.MaximumExecutionTime = new TimeSpan(0, 0, 4);

                    // As with containers, ToList inside the try forces the listing, so its
                    // failures reach the catch.
                    tables = tableClient.ListTables();
                    tableNames = tables.OrderBy(table => table.Name).Select(table => table.Name).ToList();
                    FillTables();
                }
                catch (Exception)
                {
                    tbTitle.Text = "No valid combination of account information found";
                    HideStuff();
                    App.CurrentTable = "";
                    tableNames = new List<string>();
                    FillTables();
                }
            }
            else
            {
                tbTitle.Text = "Manage Stored Access Policies for Tables and Containers";
                App.CurrentTable = "";
                tableNames = new List<string>();
                FillTables();
            }
            #endregion Load tables
        }

        private void FillTables()
        {
            stackPanelTable.Children.Clear();
            if (tableNames.Count > 0)
            {
                for (int i = 0; i < tableNames.Count; i++)
                {
                    #region row panel
                    Border border = new Border();
                    border.BorderThickness = new Thickness(1);
                    border.BorderBrush = new SolidColorBrush(Color.FromRgb(238, 238, 247)); //eeeef7
                    border.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                    border.Margin = new Thickness(0, 0, 10, 4);
                    border.Tag = tableNames[i];
                    border.MouseDown += new MouseButtonEventHandler(bt_MouseDown);
                    stackPanelTable.Children.Add(border);
                    Grid gridx = new Grid();
                    border.Child = gridx;
                    ColumnDefinition column = new ColumnDefinition();
                    // With 1.7* and 3* widths, the icon column gets about 36% of the row (1.7 /
                    // 4.7).
                    column.Width = new GridLength(1.7, GridUnitType.Star);
                    gridx.ColumnDefinitions.Add(column);
                    column = new ColumnDefinition();
                    column.Width = new GridLength(3, GridUnitType.Star);
                    gridx.ColumnDefinitions.Add(column);

                    Image img = new Image();
                    Uri uri = new Uri("Images/table.png", UriKind.Relative);
                    BitmapImage bitmap = new BitmapImage(uri);
                    img.Source = bitmap;
                    img.Height = 34;
                    img.HorizontalAlignment = HorizontalAlignment.Left;
                    img.Margin = new Thickness(20, 3, 0, 3);
                    img.IsHitTestVisible = false;
                    gridx.Children.Add(img);
                    Grid.SetColumn(img, 0);

                    TextBlock tb = new TextBlock();
                    Style style = this.FindResource("LabelCodeBehind") as Style;
                    tb.Style = style;
                    tb.Text = tableNames[i];
                    tb.HorizontalAlignment = HorizontalAlignment.Left;
                    tb.VerticalAlignment = VerticalAlignment.Center;
                    tb.IsHitTestVisible = false;
                    gridx.Children.Add(tb);
                    Grid.SetColumn(tb, 1);
                    #endregion row panel
                }
            }
            this.Cursor = Cursors.Arrow;
        }

        private void bt_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border borderx = sender as Border;
            // The table name is stored for the edit window before the animation runs.
            App.CurrentTable = borderx.Tag.ToString();
            Storyboard sb = ClickAnimator.ClickAnimation(borderx, 0.97);
            sb.Completed += new EventHandler(sbSelectedTable_Completed);
            sb.Begin();
        }

        private void sbSelectedTable_Completed(object sender, EventArgs e)
        {
            #region Get account info
            // A fresh client is built here, rather than reusing the one from PerformTableClick. If
            // the account data cannot form a connection string, the panes are hidden and the
            // window stays open.
            ad = App.AccountsData.First(x => x.Name == App.CurrentAccount);
            string acc = ad.Name;
            string key = ad.PrimaryKey.Length > 0 ? ad.PrimaryKey : ad.SecondaryKey;
            #endregion
            #region Create client
            string storageConnectionString = string.Format("DefaultEndpointsProtocol=https;AccountName={0};AccountKey={1}", acc, key);
            CloudStorageAccount account = null;
            try
            {
                account = CloudStorageAccount.Parse(storageConnectionString);
            }
            catch (Exception)
            {
                tbTitle.Text = "No valid combination of account information found";
                HideStuff();
                return;
            }

            tableClient = account.CreateCloudTableClient();
            tableClient.DefaultRequestOptions.MaximumExecutionTime = new TimeSpan(0, 0, 4);
            #endregion Create client

            // EditTable receives the same 4-second request limit as the other clients.
            EditTable editTable = new EditTable(ad, tableClient);
            editTable.Show();
            this.Close();
        }

        private void btnNewTable_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Storyboard sb = ClickAnimator.ClickAnimation(btnNewTable, 0.95);
            sb.Completed += new EventHandler(sbTableNew_Completed);
            sb.Begin();
        }

        private void sbTableNew_Completed(object sender, EventArgs e)
        {
            // Nothing happens unless a real account is selected.
            if (comboAccountName.SelectedIndex > 0)
            {
                #region Get account info
                ad = App.AccountsData.First(x => x.Name == App.CurrentAccount);
                string acc = ad.Name;
                string key = ad.PrimaryKey.Length > 0 ? ad.PrimaryKey : ad.SecondaryKey;
                #endregion

                #region Create client
                string storageConnectionString = string.Format("DefaultEndpointsProtocol=https;AccountName={0};AccountKey={1}", acc, key);
                CloudStorageAccount account = null;
                try
                {
                    account = CloudStorageAccount.Parse(storageConnectionString);
                }
                catch (Exception)
                {
                    tbTitle.Text = "No valid combination of account information found";
                    HideStuff();
                    return;
                }

                tableClient = account.CreateCloudTableClient();
                tableClient.DefaultRequestOptions.MaximumExecutionTime = new TimeSpan(0, 0, 4);
                #endregion Create client
                // Fills App.Tables before AddTable opens. A failed listing shows the error title.
                try
                {
                    GetTables();
                }
                catch (Exception)
                {
                    tbTitle.Text = "No valid combination of account information found";
                    HideStuff();
                    return;
                }
                AddTable at = new AddTable(ad, tableClient, false);
                at.Show();
                this.Close();
            }
        }

        private void GetTables()
        {
            // Any listing exception propagates to the caller, which shows the error title and
            // stops before AddTable opens.
            tables = tableClient.ListTables();
            tableNames = tables.OrderBy(t => t.Name).Select(t => t.Name).ToList();
            App.Tables = tableNames;
        }

        #endregion Table management

        private void BorderExit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Preferences are saved at the press and again after the fade-out, before the window
            // closes.
            UserPreferences.SetUIPreferences();
            Storyboard sb = ClickAnimator.ClickAnimationL(borderExit, 0.95);
            sb.Completed += new EventHandler(sbExit_Completed);
            sb.Begin();
        }

        private void sbExit_Completed(object sender, EventArgs e)
        {
            // The window fades from fully opaque to transparent over half a second. The window
            // closes only when the fade completes.
            DoubleAnimation closeme = new DoubleAnimation()
            {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromSeconds(0.5))
            };
            closeme.Completed += new EventHandler(anim_Completed);
            this.BeginAnimation(OpacityProperty, closeme);

        }
        private void anim_Completed(object sender, EventArgs e)
        {
            // This is the final save before the window closes, after the opacity animation has
            // ended.
            UserPreferences.SetUIPreferences();
            this.Close();
        }
    }
}
