/*
 * A dialog where the user enters a hex-encoded key and initialization vector. The constructor
 * pre-fills the IV box with 16 random bytes. Clicking validate checks both boxes, converts them
 * through hexToBytes into the key and IV fields, and enables OK only when both succeed. OK and
 * cancel set DialogResult and close, and the caller then reads the bytes through GetKeyBytes and
 * GetIvBytes.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlServerCe;


namespace App.Controls
{
    /// <summary>
    /// Interaction logic for KeyEntryWindow.xaml
    /// </summary>
    public sealed partial class KeyEntryWindow
    {
        /// <summary>
        /// Null until a validation pass converts the key box; a later failed pass leaves the
        /// previous value in place.
        /// </summary>
        private byte[] key;
        /// <summary>
        /// Follows the same rule as key, but is set whenever the IV box converts, whether or not
        /// the key box does.
        /// </summary>
        private byte[] initialVector;

        public KeyEntryWindow()
        {
            InitializeComponent();

            // OK stays disabled until validateKeyAndIVectorClick finds both values valid.
            okButton.IsEnabled = false;

            //Initial vector
            byte[] bv = new byte[16];
            // A cryptographic random generator fills the 16 bytes, the IV size that the
            // 32-character check in validation expects.
            System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
            rng.GetBytes(bv);
            string ivStr = ToHexString(bv);

            ivTextBox.Text = ivStr;
        }

        public byte[] GetKeyBytes()
        {
            return key;
        }

        public void SetKeyBytes(byte[] value)
        {
            key = value;
        }

        public byte[] GetIvBytes()
        {
            return initialVector;
        }

        public void SetIvBytes(byte[] value)
        {
            initialVector = value;
        }

        #region Util-Member-Funtions [HexToBin | BinToHex]

        /// <summary>
        /// Returns null for null, empty or invalid input, and otherwise parses each pair of
        /// characters as one byte. Example: a 64-character key gives byteLen 32, and byte 3 is read
        /// from Substring(6, 2).
        /// </summary>
        private byte[] hexToBytes(string encodedValue)
        {
            int posW;
            byte[] byteArr;
            int byteCount;

            bool isValid;

            isValid = true;
            byteArr = null;

            if (!string.IsNullOrEmpty(encodedValue))
            {
                encodedValue = encodedValue.Trim();
                // Every occurrence of the string from EncryptedStrings is removed before counting,
                // so only the remaining characters must total 32 or 64.
                encodedValue = encodedValue.Replace(EncryptedStrings.GetString(844942670), string.Empty);
                byteCount = encodedValue.Length;

                //##
                #region Validate data

                if (isValid)
                {
                    if ((byteCount % 2) == 1)
                    {
                        isValid = false;
                    }//if
                }//isValid

                if (isValid)
                {
                    // Only 32 or 64 characters are accepted, which gives a 16-byte or 32-byte
                    // result.
                    if ((byteCount != 32) && (byteCount != 64))
                    {
                        isValid = false;
                    }//if
                }//isValid

                if (isValid)
                {
                    if (!Regex.IsMatch(encodedValue, EncryptedStrings.GetString(844939508)))
                    {
                        isValid = false;
                    }//if
                }//isValid
                #endregion

                if (isValid)
                {

                    //##
                    #region Hex --> Bin
                    int byteLen = (byteCount / 2);
                    byteArr = new byte[byteLen];
                    // If any pair fails to parse, the whole array is discarded and null is
                    // returned instead of a partly filled result.
                    try
                    {
                        for (posW = 0; posW != byteLen; posW++)
                        {
                            byteArr[posW] = (byte)int.Parse(encodedValue.Substring(posW * 2, 2), System.Globalization.NumberStyles.HexNumber);
                        }//for
                    }
                    catch (Exception)
                    {
                        byteArr = null;
                    }//catch
                    #endregion

                }//isValid

            }//if

            return byteArr;

        }//hexToBytes

        public string ToHexString(byte[] binValue)
        {
            // The capacity is only an initial size; the builder grows as the formatted bytes and
            // spaces are appended.
            System.Text.StringBuilder hexValue = new System.Text.StringBuilder(binValue.Length * 2);
            foreach (byte b in binValue)
            {
                hexValue.AppendFormat(EncryptedStrings.GetString(844942537), b);
                hexValue.Append(' ');
            }//foreach

            // Trim drops the space added after the last byte.
            return hexValue.ToString().Trim();
        }//ToHexString

        #endregion //Util-Member-Funtions

        private void saveKeyAndIVectorClick(Object sender, RoutedEventArgs args)
        {
            // A true result tells the ShowDialog caller to read the key and IV through the
            // getters.
            DialogResult = true;
            Close();
        }

        private void cancelLoginClick(object sender, RoutedEventArgs args)
        {
            DialogResult = false;
            Close();

        }

        private void validateKeyAndIVectorClick(object sender, RoutedEventArgs args)
        {
            // Both buttons are disabled during the check, so the user cannot start a second pass
            // or accept values that are only half checked.
            validateButton.IsEnabled = false;
            okButton.IsEnabled = false;
            bool isValid;
            string ivValue, keyValue;
            Cursor previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            isValid = true;

            if (string.IsNullOrEmpty(ivTextBox.Text))
            {
                // Messages are appended, so text from earlier passes stays in the box.
                messageTextBox.Text += EncryptedStrings.GetString(844939484);
                isValid = false;
            }
            else
            {
                ivValue = ivTextBox.Text.Replace(EncryptedStrings.GetString(844942670), string.Empty);
                // The length is checked after removal and trimming: a 16-byte IV needs 32
                // characters.
                if (ivValue.Trim().Length != 32)
                {
                    messageTextBox.Text += EncryptedStrings.GetString(844939579);
                    isValid = false;
                }
                else if (Regex.IsMatch(ivValue, EncryptedStrings.GetString(844939508)))
                {
                    // hexToBytes repeats the length and pattern checks, so a null here means one
                    // of its checks or its parsing failed.
                    byte[] ivBytes = hexToBytes(ivValue.Trim());
                    if (ivBytes != null)
                    {
                        SetIvBytes(ivBytes);
                    }
                    else
                    {
                        messageTextBox.Text += EncryptedStrings.GetString(844939530);
                        isValid = false;
                    }
                }
                else
                {
                    messageTextBox.Text += EncryptedStrings.GetString(844939601);
                    isValid = false;
                }
            }

            if (string.IsNullOrEmpty(keyTextBox.Text))
            {
                messageTextBox.Text += EncryptedStrings.GetString(844939695);
                isValid = false;
            }
            else
            {
                keyValue = keyTextBox.Text.Replace(EncryptedStrings.GetString(844942670), string.Empty);
                // The key needs 64 characters, which is 32 bytes.
                if (keyValue.Trim().Length != 64)
                {
                    messageTextBox.Text += EncryptedStrings.GetString(844939672);
                    isValid = false;
                }
                else if (Regex.IsMatch(keyValue, EncryptedStrings.GetString(844939508)))
                {
                    byte[] keyBytes = hexToBytes(keyValue.Trim());
                    if (keyBytes != null)
                    {
                        SetKeyBytes(keyBytes);
                    }
                    else
                    {
                        messageTextBox.Text += EncryptedStrings.GetString(844939769);
                        isValid = false;
                    }
                }
                else
                {
                    messageTextBox.Text += EncryptedStrings.GetString(844939754);
                    isValid = false;
                }
            }

            // isValid is still true only when both the IV branch and the key branch stored their
            // bytes.
            if (isValid)
            {
                messageTextBox.Text += EncryptedStrings.GetString(844940854);
                okButton.IsEnabled = true;
            }

            // The previous cursor is restored and validate is re-enabled whether or not the values
            // passed.
            Mouse.OverrideCursor = previousCursor;
            validateButton.IsEnabled = true;
        }

        private void windowLoaded(object sender, RoutedEventArgs args)
        {
            validateButton.IsEnabled = true;
        }

        private void textChangedHandler(object sender, TextChangedEventArgs e)
        {
            var textbox = sender as TextBox;
            // LineCount is not positive before layout. Otherwise the box scrolls to its last line
            // and moves the caret to the end, so appended messages stay visible.
            if (textbox != null && textbox.LineCount > 0)
            {
                textbox.ScrollToLine(textbox.LineCount - 1);
                textbox.CaretIndex = textbox.Text.Length;
            }
        }
    }
}
