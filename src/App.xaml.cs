/*
 * Holds app-wide static state and window handlers, plus helpers that animate border clicks, turn
 * stored access policies into readable lines and C# constant snippets, and persist accounts and
 * window placement. Account records are encrypted field by field with a key derived from App.PW,
 * joined with '_' and '*', and written to one file in a shared documents folder.
 * StoredData.GetAccounts rebuilds App.AccountsData from that file and SaveAllAccounts writes it
 * back. Window position and size flow through App.Top/Left/Width/Height: drag and resize handlers
 * update them, and UserPreferences saves them as text and restores them onto a window at start.
 * App.PW must be set before any account is read or written, and SetRwdl or SetRaud must run before
 * a policy's ToString.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Queue;
using Microsoft.WindowsAzure.Storage.Table;
using System.Windows.Media.Animation;
using System.Security.Cryptography;


namespace AzurePolicyExplorer
{
    public partial class App : Application
    {
        /// <summary>
        /// Last known window placement, shared with UserPreferences; Top and Left both 0 means no
        /// placement is known, and SetUI then falls back to a centred default.
        /// </summary>
        public static double Top = 0, Left = 0, Width = 0, Height = 0;
        /// <summary>
        /// Set by Border_SizeChanged to the window found in the sizing border's Tag.
        /// </summary>
        Window window;
        public static List<string> Containers;
        public static string CurrentAccount;
        public static List<AccountData> AccountsData;
        public static string CurrentContainer;
        public static string CurrentTable;
        public static List<string> Tables;
        /// <summary>
        /// Password that StringEncrypt feeds into its key derivation, so a different value makes
        /// the stored account file decrypt to the failure marker.
        /// </summary>
        public static string PW;
        public static string whosUp;

        /// <summary>
        /// The draggable border carries its window in Tag. Any exception is swallowed, including
        /// the one DragMove throws when the left button is no longer down and the one from a sender
        /// that is not a Border.
        /// </summary>
        private void dragWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border border = sender as Border;
                Window window = border.Tag as Window;
                if (window != null)
                {
                    window.DragMove();
                    // Only the position is recorded after a drag; size is tracked by
                    // Border_SizeChanged.
                    Top = window.Top;
                    Left = window.Left;
                }
            }
            catch
            {}
        }

        /// <summary>
        /// Unlike the drag handlers this has no try/catch, so the sender must be a Border; a Tag
        /// that is not a Window just skips the update.
        /// </summary>
        private void Border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Border border = sender as Border;
            window = border.Tag as Window;

            if (window != null)
            {
                Width = window.Width;
                Height = window.Height;
                // Position is copied too, because resizing from the top or left edge moves the
                // window.
                Left = window.Left;
                Top = window.Top;
            }
            
        }

        /// <summary>
        /// Moves a modal window without touching App.Top/Left, so modal placement never reaches the
        /// saved preferences.
        /// </summary>
        private void ModalBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border border = sender as Border;
                Window window = border.Tag as Window;
                if (window != null) window.DragMove();
            }
            catch
            {}
        }
    }

    /// <summary>
    /// One storage account; ToString is the on-disk record format that StoredData.GetAccounts
    /// parses back.
    /// </summary>
    public class AccountData
    {
        public string Name { get; set; }
        public string PrimaryKey { get; set; }
        public string SecondaryKey { get; set; }

        public override string ToString()
        {
            // Each field is Base64 text, which never contains '_' or '*', so '_' separates fields
            // and '*' ends the record, e.g. "n_p_s*".
            return StringEncrypt.Encrypt(Name) + "_" + StringEncrypt.Encrypt(PrimaryKey) + "_" + StringEncrypt.Encrypt(SecondaryKey) +  "*";
        }
    }

    class ClickAnimator
    {
        /// <summary>
        /// Builds a press effect: the border shrinks to scalePercentage of its rendered size over
        /// 67 ms, then grows back over the next 67 ms, about 134 ms in all. With a 100x40 border
        /// and 0.9 it goes to 90x36 and back. The caller must begin the returned storyboard.
        /// </summary>
        public static Storyboard ClickAnimation(Border border, double scalePercentage)
        {
            double desireSpeed = 67;
            // Clamped to 0..1 so the border never grows or turns negative; 0 shrinks it to nothing
            // before restoring.
            if(scalePercentage < 0)
                scalePercentage = 0;
            else if(scalePercentage > 1)
                scalePercentage = 1;

            // ActualWidth/ActualHeight are the laid-out sizes, so the border must be rendered
            // first; an unmeasured border gives 0 and the animation does nothing visible.
            double originalWidth = border.ActualWidth;
            double originalHeight = border.ActualHeight;

            double newWidth = originalWidth * scalePercentage;
            double newHeight = originalHeight * scalePercentage;

            var widthAnimation1 = new DoubleAnimation
            {
                From = originalWidth,
                To = newWidth,
                BeginTime = TimeSpan.FromMilliseconds(0),
                Duration = TimeSpan.FromMilliseconds(desireSpeed)
            };
            Storyboard.SetTarget(widthAnimation1, border);
            Storyboard.SetTargetProperty(widthAnimation1, new PropertyPath(Border.WidthProperty));

            var heightAnimation1 = new DoubleAnimation
            {
                From = originalHeight,
                To = newHeight,
                BeginTime = TimeSpan.FromMilliseconds(0),
                Duration = TimeSpan.FromMilliseconds(desireSpeed)
            };
            Storyboard.SetTarget(heightAnimation1, border);
            Storyboard.SetTargetProperty(heightAnimation1, new PropertyPath(Border.HeightProperty));

            var widthAnimation2 = new DoubleAnimation
            {
                From = newWidth,
                To = originalWidth,
                BeginTime = TimeSpan.FromMilliseconds(desireSpeed),
                Duration = TimeSpan.FromMilliseconds(desireSpeed)
            };
            Storyboard.SetTarget(widthAnimation2, border);
            Storyboard.SetTargetProperty(widthAnimation2, new PropertyPath(Border.WidthProperty));

            var heightAnimation2 = new DoubleAnimation
            {
                From = newHeight,
                To = originalHeight,
                BeginTime = TimeSpan.FromMilliseconds(desireSpeed),
                Duration = TimeSpan.FromMilliseconds(desireSpeed)
            };
            Storyboard.SetTarget(heightAnimation2, border);
            Storyboard.SetTargetProperty(heightAnimation2, new PropertyPath(Border.HeightProperty));

            var storyboard = new Storyboard();
            storyboard.Children.Add(widthAnimation1);
            storyboard.Children.Add(heightAnimation1);
            storyboard.Children.Add(widthAnimation2);
            storyboard.Children.Add(heightAnimation2);

            return storyboard;
        }

        /// <summary>
        /// Same press effect as ClickAnimation but twice as slow: 133 ms to shrink and 133 ms to
        /// restore, about 266 ms in all.
        /// </summary>
        public static Storyboard ClickAnimationL(Border border, double scalePercentage)
        {
            double desireSpeed = 133;
            if (scalePercentage < 0)
                scalePercentage = 0;
            else if (scalePercentage > 1)
                scalePercentage = 1;

            double originalWidth = border.ActualWidth;
            double originalHeight = border.ActualHeight;

            double newWidth = originalWidth * scalePercentage;
            double newHeight = originalHeight * scalePercentage;

            var widthAnimation1 = new DoubleAnimation
            {
                From = originalWidth,
                To = newWidth,
                BeginTime = TimeSpan.FromMilliseconds(0),
                Duration = TimeSpan.FromMilliseconds(desireSpeed)
            };
            Storyboard.SetTarget(widthAnimation1, border);
            Storyboard.SetTargetProperty(widthAnimation1, new PropertyPath(Border.WidthProperty));

            var heightAnimation1 = new DoubleAnimation
            {
                From = originalHeight,
                To = newHeight,
                BeginTime = TimeSpan.FromMilliseconds(0),
                Duration = TimeSpan.FromMilliseconds(desireSpeed)
            };
            Storyboard.SetTarget(heightAnimation1, border);
            Storyboard.SetTargetProperty(heightAnimation1, new PropertyPath(Border.HeightProperty));

            var widthAnimation2 = new DoubleAnimation
            {
                From = newWidth,
                To = originalWidth,
                BeginTime = TimeSpan.FromMilliseconds(desireSpeed),
                Duration = TimeSpan.FromMilliseconds(desireSpeed)
            };
            Storyboard.SetTarget(widthAnimation2, border);
            Storyboard.SetTargetProperty(widthAnimation2, new PropertyPath(Border.WidthProperty));

            var heightAnimation2 = new DoubleAnimation
            {
                From = newHeight,
                To = originalHeight,
                BeginTime = TimeSpan.FromMilliseconds(desireSpeed),
                Duration = TimeSpan.FromMilliseconds(desireSpeed)
            };
            Storyboard.SetTarget(heightAnimation2, border);
            Storyboard.SetTargetProperty(heightAnimation2, new PropertyPath(Border.HeightProperty));

            var storyboard = new Storyboard();
            storyboard.Children.Add(widthAnimation1);
            storyboard.Children.Add(heightAnimation1);
            storyboard.Children.Add(widthAnimation2);
            storyboard.Children.Add(heightAnimation2);

            return storyboard;
        }

    }

    /// <summary>
    /// Wraps a stored blob container access policy for display and for emitting a C# constant;
    /// ContainerName, Name and Signature are filled in by the caller.
    /// </summary>
    public class ContainerPolicyData
    {
        public ContainerPolicyData(SharedAccessBlobPolicy policy)
        {
            // The signature names the stored policy, so the permissions come from the policy.
            permissions = SharedAccessBlobPolicy.PermissionsToString(policy.Permissions);
            //remove the sharedtime logic that we don't need; a policy without expiry shows none
            if (policy.SharedAccessExpiryTime.HasValue)
                ExpireyDate = policy.SharedAccessExpiryTime.ToString().Substring(0, policy.SharedAccessExpiryTime.ToString().Length - 7);
        }

        /// <summary>
        /// Permission letters as produced by PermissionsToString, e.g. "rwl"; read only by SetRwdl.
        /// </summary>
        string permissions;
        public string ContainerName { get; set; }
        public string ExpireyDate { get; set; }
        public string Signature { get; set; }
        public string Name { get; set; }

        //Permission Propertys
        public bool R { get; set; }
        public bool W { get; set; }
        public bool D { get; set; }
        public bool L     { get; set; }
        public string Rwdl { get; set; }
        
        /// <summary>
        /// Must run before ToString, which reads Rwdl. Each letter found appends a word plus ", "
        /// and sets its flag; the final Substring cuts the trailing ", ", so "rl" gives "Read,
        /// List" with R and L true.
        /// </summary>
        public void SetRwdl()
        {
            string input = permissions;
            // The first match assigns rather than appends, so calling this again starts the text
            // afresh when 'r' is present.
            if (input.IndexOf('r') > -1)
            {
                Rwdl = "Read, ";
                R = true;
            }
            if (input.IndexOf('w') > -1)
            {
                Rwdl += "Write, ";
                W = true;
            }
            if (input.IndexOf('d') > -1)
            {
                Rwdl += "Delete, ";
                D = true;
            }
            if (input.IndexOf('l') > -1)
            {
                Rwdl += "List, ";
                L = true;
            }
            Rwdl = Rwdl.Substring(0, Rwdl.Length - 2);
        }
        /// <summary>
        /// Emits a commented C# constant. Container "photos" with Rwdl "Read, List" yields the name
        /// photosReadList, with Signature as its quoted value.
        /// </summary>
        public override string ToString()
        {
            return "// Container : " + ContainerName +
            " \r\n// Policy Name : " + Name +
            " \r\n// Permissions : " + Rwdl +
            " \r\n// Expires : " + ExpireyDate +
            " \r\npublic const string " + ContainerName + Rwdl.Replace(", ", "") + " = \"" + Signature + "\";\r\n\r\n";
        }
    }

    /// <summary>
    /// Reads and writes the encrypted account list at a fixed file in a public documents folder;
    /// the folder is created on demand by both methods.
    /// </summary>
    class StoredData
    {
        static string fileName = "D73ad477A80A1877F4950a4f647989e1.txt";
        static string folderPath = @"C:\Users\Public\Documents\ASAPD\";
        /// <summary>
        /// Always replaces App.AccountsData with a new list, so earlier entries are dropped even
        /// when loading fails.
        /// </summary>
        public static void GetAccounts()
        {
            if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);

            
            App.AccountsData = new List<AccountData>();

            string input = "";
            try
            {
                string filePath = Path.Combine(folderPath, fileName);
                using (StreamReader reader = new StreamReader(filePath))
                {
                    input = reader.ReadToEnd();
                }
                // Every record ends in '*', so the last split element is the empty text after the
                // final '*' and the loop stops one short of it. An empty file gives one element
                // and no accounts.
                string[] accounts = input.Split('*');
                for (int i = 0; i < accounts.Length - 1; i++)
                {
                    string[] account = accounts[i].Split('_');
                    App.AccountsData.Add(new AccountData()
                    {
                        Name = StringEncrypt.Decrypt(account[0]),
                        PrimaryKey = StringEncrypt.Decrypt(account[1]),
                        SecondaryKey = StringEncrypt.Decrypt(account[2])
                    });
                }

            }
            catch (FileNotFoundException)
            {
                // A missing file yields one placeholder account named "FileNotFoundException"
                // instead of an empty list.
                App.AccountsData.Add(new AccountData(){
                    Name = "FileNotFoundException",
                    PrimaryKey = "",
                    SecondaryKey = ""
                });
            }
            catch (Exception)
            {
                // Other failures, such as a record with fewer than three fields or text that is
                // not Base64, yield one account named with the same fixed marker Decrypt returns
                // on failure.
                App.AccountsData.Add(new AccountData(){
                    Name = "09fa59e4-09c3-4beb-b3f2-5a1992eb9045",
                    PrimaryKey = "",
                    SecondaryKey = ""
                });
            }
        }
        /// <summary>
        /// Rewrites the whole file from App.AccountsData, encrypting each field with the current
        /// App.PW. StreamWriter replaces the previous contents, and errors are only shown in a
        /// message box.
        /// </summary>
        public static void SaveAllAccounts()
        {
            List<AccountData> accounts = App.AccountsData;
            if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);

            string filePath = Path.Combine(folderPath, fileName);

            string input = ""; 
            try
            {
                for (int i = 0; i < accounts.Count; i++)
                {
                    input += accounts[i].ToString();
                }

                using (StreamWriter writer = new StreamWriter(filePath))
                {
                    writer.Write(input);
                }
            } catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
          }
    }
    /// <summary>
    /// Symmetric text encryption with a key derived from App.PW; the fixed salt and IV make the
    /// same input under the same password always give the same output.
    /// </summary>
    class StringEncrypt
    {
        private static byte[] salt = System.Text.Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
        private static byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes("IV__PLACEHOLDER_");
        /// <summary>
        /// In bits, so 256 / 8 = 32 key bytes are pulled from the derivation. The IV must be 16
        /// bytes to match Rijndael's default 128-bit block.
        /// </summary>
        private static int keysize = 256;

        /// <summary>
        /// Encrypts with CBC mode and the default PKCS7 padding, so output is a multiple of 16
        /// bytes: 5 bytes of UTF-8 become 16 bytes, which is 24 Base64 characters.
        /// </summary>
        public static string Encrypt(string plainText)
        {
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

            using (PasswordDeriveBytes password = new PasswordDeriveBytes(App.PW, salt))
            {
                byte[] keyBytes = password.GetBytes(keysize / 8);
                using (RijndaelManaged symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.Mode = CipherMode.CBC;
                    using (ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes))
                    {
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                // Writes the padded final block before the buffer is read; without
                                // it the last block would be missing.
                                cryptoStream.FlushFinalBlock();
                                byte[] cipherTextBytes = memoryStream.ToArray();
                                return Convert.ToBase64String(cipherTextBytes);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inverse of Encrypt under the same App.PW. Base64 decoding is done before the try, so
        /// malformed text throws to the caller rather than returning the marker.
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);
            try
            {
                using (PasswordDeriveBytes password = new PasswordDeriveBytes(App.PW, salt))
                {
                    byte[] keyBytes = password.GetBytes(keysize / 8);
                    using (RijndaelManaged symmetricKey = new RijndaelManaged())
                    {
                        symmetricKey.Mode = CipherMode.CBC;
                        using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes))
                        {
                            using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes))
                            {
                                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                                {
                                    // The plaintext is never longer than the ciphertext, so this
                                    // buffer suffices; only the byte count Read reports is
                                    // decoded.
                                    byte[] plainTextBytes = new byte[cipherTextBytes.Length];
                                    int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                                    return System.Text.Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            // Any cryptographic failure, such as padding errors from a different password, returns
            // this fixed marker string instead of throwing.
            return "09fa59e4-09c3-4beb-b3f2-5a1992eb9045";
            }
        }
        /// <summary>
        /// PBKDF2 over the password with the class salt and 42554 iterations. The 20 derived bytes
        /// encode to 28 Base64 characters, of which the first 16 are returned.
        /// </summary>
        public static string GenerateHash(string password)
        {
            using (var rfc2898 = new Rfc2898DeriveBytes(password, salt, 42554))
            {
                return Convert.ToBase64String(rfc2898.GetBytes(20)).Substring( 0, 16);
            }
        }
    }
    /// <summary>
    /// Table counterpart of ContainerPolicyData, over table permission letters r, a, u and d;
    /// TableName, PolicyName and Signature are set by the caller.
    /// </summary>
    public class TablePolicyData
    {
        public TablePolicyData(SharedAccessTablePolicy policy)
        {
            // The signature names the stored policy, so the permissions come from the policy.
            permissions = SharedAccessTablePolicy.PermissionsToString(policy.Permissions);
            //remove the sharedtime logic that we don't need; a policy without expiry shows none
            if (policy.SharedAccessExpiryTime.HasValue)
                ExpireyDate = policy.SharedAccessExpiryTime.ToString().Substring(0, policy.SharedAccessExpiryTime.ToString().Length - 7);
        }

        string permissions;
        public string TableName { get; set; }
        public string ExpireyDate { get; set; }
        public string Signature { get; set; }
        public string PolicyName { get; set; }

        //Permission Propertys
        public bool R { get; set; }
        public bool A { get; set; }
        public bool U { get; set; }
        public bool D { get; set; }
        public string Raud { get; set; }
        /// <summary>
        /// Must run before ToString. It works like SetRwdl, so "rd" gives "Read, Delete"; the 'a'
        /// letter sets A and is shown with the word "Write".
        /// </summary>
        public void SetRaud()
        {
            string input = permissions;
            if (input.IndexOf('r') > -1)
            {
                Raud = "Read, ";
                R = true;
            }
            if (input.IndexOf('a') > -1)
            {
                Raud += "Write, ";
                A = true;
            }
            if (input.IndexOf('u') > -1)
            {
                Raud += "Update, ";
                U = true;
            }
            if (input.IndexOf('d') > -1)
            {
                Raud += "Delete, ";
                D = true;
            }
            Raud = Raud.Substring(0, Raud.Length - 2);
        }
        /// <summary>
        /// For table "orders" with Raud "Read, Update" the constant is named ordersReadUpdate.
        /// </summary>
        public override string ToString()
        {
            return "// Table : " + TableName +
            " \r\n// Policy Name : " + PolicyName +
            " \r\n// Permissions : " + Raud +
            " \r\n// Expires : " + ExpireyDate +
            " \r\npublic const string " + TableName + Raud.Replace(", ", "") + " = \"" + Signature + "\";\r\n\r\n";
        }
    }

    /// <summary>
    /// Saves and restores window placement as "Top_Left_Width_Height" text in a fixed file beside
    /// the account file.
    /// </summary>
    public static class UserPreferences
    {
        private const string fileName = "ca95cbc23fa62745fb2f9257967c94b6.txt";
        private static string folderPath = @"C:\Users\Public\Documents\ASAPD\";
        

        /// <summary>
        /// Writes the current App placement values, formatted with the current culture, and
        /// silently ignores write failures.
        /// </summary>
        public static void SetUIPreferences()
        {
            if(!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);
            string filePath = Path.Combine(folderPath, fileName);
            try
            {
                string input = App.Top.ToString() + "_" + App.Left.ToString() + "_" + App.Width.ToString() + "_" + App.Height.ToString();
                using (StreamWriter writer = new StreamWriter(filePath))
                {
                    writer.Write(input);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// When the folder did not exist yet nothing is read; otherwise the file is parsed. Either
        /// way SetUI then applies the values to the window.
        /// </summary>
        public static void GetUIPreferences(Window currentWindow)
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            } else
            {
                try
                {
                    string filePath = Path.Combine(folderPath, fileName);

                    using (StreamReader reader = new StreamReader(filePath))
                    {
                        string input = reader.ReadToEnd();

                        string[] parts = input.Split('_');
                        // Values are assigned one by one, so a parse failure partway keeps the
                        // earlier ones; a missing or short file leaves the rest at their prior
                        // values, and the catch hides it.
                        App.Top = Convert.ToDouble(parts[0]);
                        App.Left = Convert.ToDouble(parts[1]);
                        App.Width = Convert.ToDouble(parts[2]);
                        App.Height = Convert.ToDouble(parts[3]);
                    }
                }
                catch
                { }
            }
            
            SetUI(currentWindow);
        }

        /// <summary>
        /// Called after the App placement values are loaded. With Top and Left both 0 the window
        /// stays centred by WPF, and only the App values get a 1200x700 default, so they hold a
        /// real placement when next saved.
        /// </summary>
        internal static void SetUI(Window currentWindow)
        {
            currentWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (App.Top == 0 && App.Left == 0)
            {
                // Half of the 1200 width and 700 height; on a 1920x1080 screen this gives Left 360
                // and Top 190.
                App.Left = SystemParameters.PrimaryScreenWidth / 2 - 600;
                App.Top = SystemParameters.PrimaryScreenHeight / 2 - 350;
                App.Width = 1200;
                App.Height = 700;
            }
            else
            {
                // Manual startup location is required, or WPF would ignore the assigned Top and
                // Left.
                currentWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                currentWindow.Top = App.Top;
                currentWindow.Left = App.Left;
                currentWindow.Width = App.Width;
                currentWindow.Height = App.Height;
            }
        }
    }
}
