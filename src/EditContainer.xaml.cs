/*
 * Shows up to five stored access policies of the current blob container, each with a container
 * signature built on it, and offers edit, copy, delete and cancel actions. The constructor reads
 * App.CurrentContainer and calls GetSignatures, which fills the shared fields container,
 * permissions, policies, policyNames and policy0 to policy4 along with the five display rows; the
 * click handlers later read those fields. Most buttons play a short click animation and act only
 * when its storyboard completes. Delete fades in a confirmation overlay: Yes deletes the
 * container, and Yes and Cancel both open a new MainWindow and close this one.
 */
namespace AzurePolicyExplorer
{
    using Microsoft.WindowsAzure.Storage.Blob;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for EditContainer.xaml
    /// </summary>
    public partial class EditContainer : Window
    {
        /// <summary>
        /// Window that lists up to five stored access policies of App.CurrentContainer. When ad is
        /// null, ContainerName is never set and no policies are read.
        /// </summary>
        public EditContainer(AccountData ad, CloudBlobClient bc)
        {
            // Must run first, because the named text boxes used below are null until the XAML is
            // loaded.
            InitializeComponent();

            tbErrorLabel.Text = "Container Policy View";

            if (ad != null)
            {
                Ad = ad;
                Bc = bc;
                ContainerName = App.CurrentContainer;
                tbContainerName.Text = ContainerName;
            }

            // An empty App.CurrentContainer also skips the read, leaving every row with its XAML
            // text.
            if (!string.IsNullOrEmpty(ContainerName))
            {
                GetSignatures();
            }
        }

        public AccountData Ad { get; set; }
        public CloudBlobClient Bc { get; set; }

        public string ContainerName { get; set; }
        public string ContainerNameToDelete = "";

        CloudBlobContainer container;
        /// <summary>
        /// Each policyN holds row N in policyNames order and stays null when that row has no
        /// policy; the copy handler relies on that null.
        /// </summary>
        ContainerPolicyData policy0;
        ContainerPolicyData policy1;
        ContainerPolicyData policy2;
        ContainerPolicyData policy3;
        ContainerPolicyData policy4;
        /// <summary>
        /// Holds the endless flash on the confirmation border, which is stopped by passing null to
        /// BeginAnimation on the border rather than through this field.
        /// </summary>
        DoubleAnimation daFlash;

        BlobContainerPermissions permissions;
        SharedAccessBlobPolicies policies;
        /// <summary>
        /// Keys of policies in the collection's enumeration order, so index i matches row i and
        /// field policyi.
        /// </summary>
        List<string> policyNames;

        /// <summary>
        /// Fetches the container's permissions in one synchronous request and turns the first five
        /// stored policies into rows; each later step reads the fields set by the earlier ones.
        /// </summary>
        private void GetSignatures()
        {
            try
            {
                container = Bc.GetContainerReference(ContainerName);
                permissions = container.GetPermissions();

                policies = permissions.SharedAccessPolicies;

                policyNames = (from item in policies select item.Key).ToList();

                // Copy is disabled when there is nothing to copy, so the copy handler never runs
                // with all five fields null.
                if (policies.Count == 0) btnCopyAll.IsEnabled = false;
                else btnCopyAll.IsEnabled = true;

                // Each block runs only when the count exceeds its index: with three policies, rows
                // 0 to 2 are filled, while policy3 and policy4 stay null and those rows keep their
                // XAML text. Policies after the fifth are not shown.
                if (policies.Count > 0)
                {
                    policy0 = new ContainerPolicyData(policies[policyNames[0]]);
                    // The signature names the stored policy, so it stays tied to that policy and
                    // follows any later change to it on the server.
                    policy0.Signature = container.GetSharedAccessSignature(null, policyNames[0]);
                    // SetRwdl runs before Rwdl is displayed below.
                    policy0.SetRwdl();
                    policy0.ContainerName = ContainerName;
                    policy0.Name = policyNames[0];

                    tbNamePrimary.Text = policyNames[0];
                    tbExpireyPrimary.Text = policy0.ExpireyDate;
                    tbPermissionsPrimary.Text = policy0.Rwdl;
                    tbSignaturePrimary.Text = policy0.Signature;
                }

                if (policies.Count > 1)
                {
                    policy1 = new ContainerPolicyData( policies[policyNames[1]]);
                    // Same steps as row 0, for the second policy name.
                    policy1.Signature = container.GetSharedAccessSignature(null, policyNames[1]);
                    policy1.SetRwdl();
                    policy1.ContainerName = ContainerName;
                    policy1.Name = policyNames[1];

                    tbNameSecondary.Text = policyNames[1];
                    tbExpireySecondary.Text = policy1.ExpireyDate;
                    tbPermissionsSecondary.Text = policy1.Rwdl;
                    tbSignatureSecondary.Text = policy1.Signature;
                }

                if (policies.Count > 2)
                {
                    policy2 = new ContainerPolicyData(policies[policyNames[2]]);
                    policy2.Signature = container.GetSharedAccessSignature(null, policyNames[2]);
                    policy2.SetRwdl();
                    policy2.ContainerName = ContainerName;
                    policy2.Name = policyNames[2];

                    tbNameTertiary.Text = policyNames[2];
                    tbExpireyTertiary.Text = policy2.ExpireyDate;
                    tbPermissionsTertiary.Text = policy2.Rwdl;
                    tbSignatureTertiary.Text = policy2.Signature;
                }

                if (policies.Count > 3)
                {
                    policy3 = new ContainerPolicyData(policies[policyNames[3]]);
                    policy3.Signature = container.GetSharedAccessSignature(null, policyNames[3]);
                    policy3.SetRwdl();
                    policy3.ContainerName = ContainerName;
                    policy3.Name = policyNames[3];

                    tbNameQuaternary.Text = policyNames[3];
                    tbExpireyQuaternary.Text = policy3.ExpireyDate;
                    tbPermissionsQuaternary.Text = policy3.Rwdl;
                    tbSignatureQuaternary.Text = policy3.Signature;
                }


                if (policies.Count > 4)
                {
                    policy4 = new ContainerPolicyData(policies[policyNames[4]]);
                    policy4.Signature = container.GetSharedAccessSignature(null, policyNames[4]);
                    policy4.SetRwdl();
                    policy4.ContainerName = ContainerName;
                    policy4.Name = policyNames[4];

                    tbNameQuinary.Text = policyNames[4];
                    tbExpireyQuinary.Text = policy4.ExpireyDate;
                    tbPermissionsQuinary.Text = policy4.Rwdl;
                    tbSignatureQuinary.Text = policy4.Signature;
                }
            }
            catch (Exception ex)
            {
                // Any storage failure leaves the rows filled so far and the fields set so far, and
                // shows the error. A failure before policyNames is read leaves it null.
                tbErrorLabel.Text = ex.Message;
            }
        }

        private void btnEdit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The AddContainer window opens only after the click animation finishes.
            Storyboard sb = ClickAnimator.ClickAnimation(btnEditAll, 0.95);
            sb.Completed += sbEdit_Completed;
            sb.Begin();
        }

        private void sbEdit_Completed(object sender, EventArgs e)
        {
            // Passes the shared account data and client on, with the flag set to true.
            AddContainer win2 = new AddContainer(Ad, Bc, true);
            win2.Show();
            this.Close();
        }

        private void btnCancel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Storyboard sb = ClickAnimator.ClickAnimation(btnCancel, 0.95);
            sb.Completed += sb_Completed;
            sb.Begin();
        }

        private void sb_Completed(object sender, EventArgs e)
        {
            CloseThis();
        }

        private void btnCopyAll_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Unlike the other buttons, copying does not wait for the animation to finish.
            ClickAnimator.ClickAnimation(btnCopyAll, 0.95).Begin();

            // Joins the ToString output of each non-null policy in row order, adding no separator
            // of its own; with two policies the text is policy0 then policy1.
            string allItems = policy0 != null ?  policy0.ToString() : "";
                        allItems += policy1 != null ? policy1.ToString() : "";
                        allItems += policy2 != null ? policy2.ToString() : "";
                        allItems += policy3 != null ? policy3.ToString() : "";
                        allItems += policy4 != null ? policy4.ToString() : "";

            Clipboard.SetText(allItems);
            tbErrorLabel.Text = "Signatures copied to Clipboard!";
        }

        private void btnDelete_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Storyboard sb = ClickAnimator.ClickAnimation(btnDelete, 0.95);
            sb.Completed += sbDelete_Completed;
            sb.Begin();
        }

        private void sbDelete_Completed(object sender, EventArgs e)
        {
            // The warning names App.CurrentContainer, the same name btnYes_MouseDown deletes.
            line0.Text = "You are about to delete the container";
            line1.Text = App.CurrentContainer + " and all of its contents.";
            FadeInAreYouSure();
        }

        private void btnEditSingle_MouseDown(object sender, MouseButtonEventArgs e)
        {
           // The clicked Border's Tag picks the row, so a tag containing "Tertiary" gives 2. None
           // of the five words contains another, so their order of checks does not matter.
           string s = (sender as Border).Tag.ToString();
            int whichPolicy = -1;

            if (s.IndexOf("Primary") > -1) whichPolicy = 0;
            else if (s.IndexOf("Secondary") > -1) whichPolicy = 1;
            else if (s.IndexOf("Tertiary") > -1) whichPolicy = 2;
            else if (s.IndexOf("Quaternary") > -1) whichPolicy = 3;
            else if (s.IndexOf("Quinary") > -1) whichPolicy = 4;


            // A tag matching none of the five words does nothing.
            if (whichPolicy > -1)
            {
                string whichOneToEdit = "";

                try
                {
                    // If the row has no policy, for example index 3 with two policies, or if
                    // policyNames was never read, the exception is swallowed and the name stays
                    // empty.
                    whichOneToEdit = policyNames[whichPolicy];
                }
                catch
                { }

                // The edit window receives the container and policies collection read here, and it
                // still opens when the name is empty.
                EditPolicyContainer editPolicy = new EditPolicyContainer(container, policies, whichOneToEdit);
                editPolicy.Show();
                Close();
            }
        }

        private void btnYes_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // This local hides the field and takes a fresh reference from App.CurrentContainer.
            var container = Bc.GetContainerReference(App.CurrentContainer);
            // DeleteIfExists raises no error when the container is already gone.
            container.DeleteIfExists();
            // Stops the endless flash before the window closes.
            borderAreYouSure.BeginAnimation(Border.OpacityProperty, null);
            CloseThis();
        }

        private void CloseThis()
        {
            // A new MainWindow is created each time this window closes.
            MainWindow win = new MainWindow();
            win.Show(); 
            Close();
        }

        private void btnNo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FadeOutAreYouSure();
        }

        private void FadeOutAreYouSure()
        {
            // Hit testing goes off first, so the fading overlay stops taking clicks at once.
            gridAreYouSure.IsHitTestVisible = false;
            // Passing null removes the endless flash set by FadeInAreYouSure.
            borderAreYouSure.BeginAnimation(Border.OpacityProperty, null);

            DoubleAnimation da = new DoubleAnimation
            {
                From = 1.0,
                To = 0.0,
                Duration = new Duration(TimeSpan.FromSeconds(0.5))
            };

            // Overlay fades from 1 to 0 while the main grid below fades from 0 to 1, both over
            // half a second.
            gridAreYouSure.BeginAnimation(UIElement.OpacityProperty, da);

            da = new DoubleAnimation
            {
                From = 0.0,
                To = 1.0,
                Duration = new Duration(TimeSpan.FromSeconds(0.5))
            };

            borderGrid.BeginAnimation(UIElement.OpacityProperty, da);

        }

        private void FadeInAreYouSure()
        {
            // Lets the overlay's Yes and No buttons receive clicks.
            gridAreYouSure.IsHitTestVisible = true;

            DoubleAnimation da = new DoubleAnimation
            {
                From = 0.0,
                To = 1.0,
                Duration = new Duration(TimeSpan.FromSeconds(0.5))
            };

            gridAreYouSure.BeginAnimation(UIElement.OpacityProperty, da);

            // Fades the border from 1 to 0.2 and back, half a second each way, so one full cycle
            // takes a second and it repeats until cleared.
            daFlash = new DoubleAnimation
            {
                From = 1.0,
                To = 0.2,
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                Duration = new Duration(TimeSpan.FromSeconds(0.5))
            };

            borderAreYouSure.BeginAnimation(UIElement.OpacityProperty, daFlash);

            da = new DoubleAnimation
            {
                From = 1.0,
                To = 0.0,
                Duration = new Duration(TimeSpan.FromSeconds(0.5))
            };

            // Fades the main content out as the overlay fades in, mirroring FadeOutAreYouSure.
            borderGrid.BeginAnimation(UIElement.OpacityProperty, da);
        }
    }
}
