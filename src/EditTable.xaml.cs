/*
 * Shows the stored access policies of the table named by App.CurrentTable in a WPF window, with
 * each policy's name, expiry, permissions and a signature built from it. The constructor calls
 * GetSignatures, which fills up to five row fields and their text boxes. Those fields feed the
 * copy-all button, and the table and policy array go to EditPolicyTable when a single row is
 * edited. Delete first plays a click animation and then shows a confirmation overlay. Yes deletes
 * the table and returns to MainWindow, while No fades the overlay out.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;

namespace AzurePolicyExplorer
{
	/// <summary>
	/// Interaction logic for EditTable.xaml
	/// </summary>
	public partial class EditTable : Window
	{
		AccountData Ad;
		CloudTableClient Tc;

		/// <summary>
		/// One field per display row, in array order. A field stays null when the table has fewer
		/// policies, and copy-all checks for that.
		/// </summary>
		TablePolicyData policy0;
		TablePolicyData policy1;
		TablePolicyData policy2;
		TablePolicyData policy3;
		TablePolicyData policy4;

		/// <summary>
		/// Policy pairs in the order the permissions collection enumerates them. Index n matches
		/// display row n and the itemNumber passed to EditPolicyTable.
		/// </summary>
		KeyValuePair<string, SharedAccessTablePolicy>[] array;
		CloudTable table;

		/// <summary>
		/// The endless flash on the confirmation border. It is rebuilt each time the overlay is
		/// shown, and it stops when null is passed to BeginAnimation.
		/// </summary>
		private DoubleAnimation daFlash;

		/// <summary>
		/// When ad is null, no table is read and the rows stay empty. Only the label is set; a
		/// failed read replaces it with the error.
		/// </summary>
		public EditTable(AccountData ad, CloudTableClient tc)
		{
			InitializeComponent();

			tbErrorLabel.Text = "Table Policy View";

			if (ad != null)
			{
				Ad = ad;
				Tc = tc;

				tbTableName.Text = App.CurrentTable;
				
				GetSignatures();
			}
		}

		/// <summary>
		/// Only the first five policies get rows, and any others are not shown. An exception from
		/// any step goes to the error label, leaving later rows as they were.
		/// </summary>
		private void GetSignatures()
		{
			try
			{
				table = Tc.GetTableReference(App.CurrentTable);

				var policies = table.GetPermissions().SharedAccessPolicies;

				array = new KeyValuePair<string, SharedAccessTablePolicy>[policies.Count];
				// The array is sized from the first GetPermissions result and filled from a second
				// call.
				table.GetPermissions().SharedAccessPolicies.CopyTo(array, 0);

				// Copy-all is only enabled when the table has at least one policy.
				if (array.Length == 0)
					btnCopyAll.IsEnabled = false;
				else
					btnCopyAll.IsEnabled = true;

				if (array.Length != 0)
				{
					policy0 = new TablePolicyData(array[0].Value);
					// The signature names the stored policy, so revoking or changing it affects the
					// signature; the permissions come from the policy itself.
					policy0.Signature = table.GetSharedAccessSignature(null, array[0].Key);
					policy0.SetRaud();

					policy0.TableName = App.CurrentTable;
					policy0.PolicyName = array[0].Key;

					tbNamePrimary.Text = array[0].Key;
					tbExpireyPrimary.Text = policy0.ExpireyDate;
					tbPermissionsPrimary.Text = policy0.Raud;

					tbSignaturePrimary.Text = policy0.Signature;

				}

				// Each later block needs one more policy than the one before. For example, three
				// policies fill rows 0 to 2 and leave policy3 and policy4 null.
				if (array.Length > 1)
				{
					policy1 = new TablePolicyData(array[1].Value);
					policy1.Signature = table.GetSharedAccessSignature(null, array[1].Key);
					policy1.SetRaud();

					policy1.TableName = App.CurrentTable;
					policy1.PolicyName = array[1].Key;

					tbNameSecondary.Text = array[1].Key;
					tbExpireySecondary.Text = policy1.ExpireyDate;
					tbPermissionsSecondary.Text = policy1.Raud;

					tbSignatureSecondary.Text = policy1.Signature;
				}

				if (array.Length > 2)
				{
					policy2 = new TablePolicyData(array[2].Value);
					policy2.Signature = table.GetSharedAccessSignature(null, array[2].Key);
					policy2.SetRaud();

					policy2.TableName = App.CurrentTable;
					policy2.PolicyName = array[2].Key;

					tbNameTertiary.Text = array[2].Key;
					tbExpireyTertiary.Text = policy2.ExpireyDate;
					tbPermissionsTertiary.Text = policy2.Raud;

					tbSignatureTertiary.Text = policy2.Signature;
				}

				if (array.Length > 3)
				{
					policy3 = new TablePolicyData(array[3].Value);
					policy3.Signature = table.GetSharedAccessSignature(null, array[3].Key);
					policy3.SetRaud();

					policy3.TableName = App.CurrentTable;
					policy3.PolicyName = array[3].Key;

					tbNameQuaternary.Text = array[3].Key;
					tbExpireyQuaternary.Text = policy3.ExpireyDate;
					tbPermissionsQuaternary.Text = policy3.Raud;

					tbSignatureQuaternary.Text = policy3.Signature;
				}

				if (array.Length > 4)
				{
					policy4 = new TablePolicyData(array[4].Value);
					policy4.Signature = table.GetSharedAccessSignature(null, array[4].Key);
					policy4.SetRaud();

					policy4.TableName = App.CurrentTable;
					policy4.PolicyName = array[4].Key;

					tbNameQuinary.Text = array[4].Key;
					tbExpireyQuinary.Text = policy4.ExpireyDate;
					tbPermissionsQuinary.Text = policy4.Raud;

					tbSignatureQuinary.Text = policy4.Signature;
				}

			}
			catch (System.Exception ex)
			{
				tbErrorLabel.Text = ex.Message;
			}
		}

		/// <summary>
		/// Returns the text after the last '=', so "a=b=rw" gives "rw". Input without '=' comes
		/// back whole.
		/// </summary>
		private string GetPermissionsFromSignature(string input)
		{
			string[] inputSpl = input.Split('=');

			return inputSpl[inputSpl.Length - 1];
		}

		private void btnEdit_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Passes the same account data and table client on before this window closes.
			AddTable addTable = new AddTable(Ad, Tc, true);
			addTable.Show();
			Close();


		}


		private void btnDelete_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// The confirmation text is set only in Completed, so the overlay appears after the
			// press animation finishes.
			Storyboard sb = ClickAnimator.ClickAnimation(btnDelete, .95);
			sb.Completed += sbDelete_Completed;
			sb.Begin();

		}

		void sbDelete_Completed(object sender, EventArgs e)
		{
			line0.Text = "You are about to delete the table";
			line1.Text = App.CurrentTable + " and all of its contents.";

			FadeInAreYouSure();
		}

		private void btnCancel_MouseDown(object sender, MouseButtonEventArgs e)
		{
			MainWindow mw = new MainWindow();
			mw.Show();
			Close();
		}

		private void btnCopyAll_MouseDown(object sender, MouseButtonEventArgs e)
		{
			ClickAnimator.ClickAnimation(btnCopyAll, .95).Begin();
			
			// The non-null policies' ToString results are joined in row order, and no separator is
			// added here.
			string toClipboard = (policy0 != null) ? policy0.ToString() : "";
			toClipboard += (policy1 != null) ? policy1.ToString() : "";
			toClipboard += (policy2 != null) ? policy2.ToString() : "";
			toClipboard += (policy3 != null) ? policy3.ToString() : "";
			toClipboard += (policy4 != null) ? policy4.ToString() : "";

			Clipboard.SetText(toClipboard);

			tbErrorLabel.Text = "Signatures copied to Clipboard!";
		}

		private void btnEditSingle_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// The sender must be a Border whose Tag names a row. Matching is by substring in the
			// order below and the first hit wins. A tag that matches nothing leaves -1, and the
			// click does nothing.
			string itemTag = (sender as Border).Tag.ToString();

			int itemNumber = -1;

			if (itemTag.IndexOf("Primary") > -1)
				itemNumber = 0;
			else if (itemTag.IndexOf("Secondary") > -1) 
				itemNumber = 1;
			else if (itemTag.IndexOf("Tertiary") > -1)
				itemNumber = 2;
			else if (itemTag.IndexOf("Quaternary") > -1)
				itemNumber = 3;
			else if (itemTag.IndexOf("Quinary") > -1) 
				itemNumber = 4;

			if (itemNumber > -1)
			{
				// If the window was built with null account data, table and array are still null
				// here.
				EditPolicyTable ept = new EditPolicyTable(table, array, itemNumber);
				ept.Show();
				Close();
			}

		}

		private void btnYes_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// DeleteIfExists does not fail when the table is already gone. This call is outside
			// any try block.
			CloudTable tableToDelete = Tc.GetTableReference(App.CurrentTable);
			tableToDelete.DeleteIfExists();

			// Clears the endless flash before the window closes.
			borderAreYouSure.BeginAnimation(Border.OpacityProperty, null);

			MainWindow mw = new MainWindow();
			mw.Show();
			Close();
		}

		private void btnNo_MouseDown(object sender, MouseButtonEventArgs e)
		{
			FadeOutAreYouSure();
		}

		private void FadeOutAreYouSure()
		{
			// Hit testing is turned off first, so the fading overlay no longer takes clicks.
			gridAreYouSure.IsHitTestVisible = false;
			// Passing null removes the flash animation from the confirmation border.
			borderAreYouSure.BeginAnimation(Border.OpacityProperty, null);
			DoubleAnimation fadeInAnimation = new DoubleAnimation();
			fadeInAnimation.From = 1;
			fadeInAnimation.To = 0;
			fadeInAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
			// Over 0.5 s, the overlay grid goes from opacity 1 to 0 while borderGrid returns from
			// 0 to 1.
			gridAreYouSure.BeginAnimation(Grid.OpacityProperty, fadeInAnimation);

			DoubleAnimation fadeOutAnimation = new DoubleAnimation();
			fadeOutAnimation.From = 0;
			fadeOutAnimation.To = 1;
			fadeOutAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
			borderGrid.BeginAnimation(Border.OpacityProperty, fadeOutAnimation);
		}

		private void FadeInAreYouSure()
		{
			// The overlay starts taking clicks at once, before its fade-in ends.
			gridAreYouSure.IsHitTestVisible = true;

			DoubleAnimation fadeInAnimation = new DoubleAnimation();
			fadeInAnimation.From = 0;
			fadeInAnimation.To = 1;
			fadeInAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
			gridAreYouSure.BeginAnimation(Grid.OpacityProperty, fadeInAnimation);

			daFlash = new DoubleAnimation();
			daFlash.From = 1;
			daFlash.To = 0.2;
			// AutoReverse makes each 0.5 s fade from 1 to 0.2 play back, so one flash cycle lasts
			// 1 s and repeats until cleared.
			daFlash.AutoReverse = true;
			daFlash.RepeatBehavior = RepeatBehavior.Forever;
			daFlash.Duration = new Duration(TimeSpan.FromSeconds(0.5));

			borderAreYouSure.BeginAnimation(Border.OpacityProperty, daFlash);

			DoubleAnimation fadeOutAnimation = new DoubleAnimation();
			fadeOutAnimation.From = 1;
			fadeOutAnimation.To = 0;
			fadeOutAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
			// borderGrid fades to 0 while the overlay fades in, the reverse of FadeOutAreYouSure.
			borderGrid.BeginAnimation(Border.OpacityProperty, fadeOutAnimation);
		}
	}
}
