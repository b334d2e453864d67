/*
 * Windows Forms dialog that lists the licenses stored in the farm configuration, adds new ones and
 * removes them. At construction it reads LicenseConfig to describe the servers. When a
 * configuration is available it builds Keylist and fills the list view through UpdateKeys. A
 * pasted key longer than 36 characters is decrypted locally with key, while one of exactly 36
 * characters is sent to the license server and its reply is decrypted the same way. Either route
 * stores the result with LicenseConfig.AddKey and then reloads Keylist and the list, so list rows
 * and Keylist entries keep one order.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using veldeZa.Utilities;

namespace License_Manager
{
    public partial class Form1 : Form
    {
        // fields
        LicenseList Keylist;
        /// <summary>
        /// Set when tbKey gains focus and cleared on its next click, so only the first click after
        /// entering selects the whole key.
        /// </summary>
        bool mouseinkeybox;
        bool mouseintextbox;
        /// <summary>
        /// Secret passed to DecryptString for both pasted keys and server replies.
        /// </summary>
        string key = "LICENSE_DECRYPTION_KEY_PLACEHOLDER";

        #region "Form Controls"

        public Form1()
        {
            InitializeComponent();

            // Check the enviroment
            InitializeControls();
        }

        private void InitializeControls()
        {
            // Any exception from Init or the server listing is taken to mean no SharePoint farm,
            // and only the environment text changes.
            try
            {
                LicenseConfig.Init();
                string lv = "Sharepoint servers found :" + Environment.NewLine;
                foreach (ServerInfo s in LicenseConfig.Servers) { lv = lv + s.Name + " (" + s.Role + ")" + Environment.NewLine; }
                lv = lv + Environment.NewLine + "License Farm : " + Environment.NewLine + (LicenseConfig.IsEnterprise == true ? "True" : "False");
                SetEnvironmentMessage = lv;
            }
            catch { SetEnvironmentMessage = "No Sharepoint environment detected I.E. This is not a Sharepoint farm."; }

            buttonLicense.Enabled = LicenseConfig.Available;

            pgLicenses.ViewForeColor = Color.FromArgb(1, 0, 0);

            // Keylist stays null when no configuration is available; buttonLicense is disabled
            // just above, so the add path is not reachable then.
            if (LicenseConfig.Available)
            {
                Keylist = new LicenseList();
                UpdateKeys();
            }
        }

        /// <summary>
        /// Rebuilds the list from Keylist, first clearing the property grid and disabling both
        /// selection buttons because no row is selected afterwards.
        /// </summary>
        private void UpdateKeys()
        {
            // Reset things
            pgLicenses.SelectedObject = null;
            btnRemove.Enabled = false;
            buttonMailKeyrequest.Enabled = false;
            lvLicenses.Items.Clear();

            // fill
            foreach (ProductEntry li in Keylist.GetProductEntries())
            {
                // Image index 0 is the single icon in imageList1; rows are added in
                // GetProductEntries order, which the selection handler depends on.
                lvLicenses.Items.Add(li.Product, 0);
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        public string SetMessage { set { this.textBoxStatus.Text = value; } }
        public string SetEnvironmentMessage { set { this.tbEnvironment.Text = value; } }

        private void buttonLicense_Click(object sender, EventArgs e)
        {
            // Keys shorter than 36 characters are rejected here, so a 35-character entry never
            // reaches decryption or the server.
            if (tbKey.Text.Length < 36) { textBoxStatus.Text = "Please enter a valid license key"; return; }

            // First see if this is a legacy key. If so then init and return
            if (tbKey.Text.Length != 36)
            {
                // Reached only for keys longer than 36 characters, such as 40, which are decrypted
                // locally; an empty result stops with an error message.
                string value;
                value = veldeZa.Utilities.Encryption.DecryptString(tbKey.Text, key);
                if (String.IsNullOrEmpty(value))
                {
                    SetMessage = "This license is not a valid key";
                    return;
                }
                LicenseObject license = Serialization.GetLicenseObject(value); // License value
                // Add license to the farm configuration
                LicenseConfig.AddKey(license.productkey, license);
                Keylist.UpdateLicenseObjects();
                UpdateKeys();
                SetMessage = "License validated";
                return;
            }

            // Exactly 36 characters: the key is sent to the server for registration instead.
            MessageOutObject m = new MessageOutObject();
            m.action = "register";
            m.key = tbKey.Text;
            if (!String.IsNullOrEmpty(LicenseConfig.KeyServer)) { m.environmentkey = LicenseConfig.KeyServer; }
            SetMessage = "Please wait...";
            // Repaints now so the wait message shows while the request blocks the UI thread.
            this.Refresh();
            MessageInObject mio;
            try { mio = LicenseClient.SendLicenseRequest(m); }
            catch (Exception ex) { SetMessage = ex.Message; return; }

            // Only the reply message "success" is accepted; any other reply falls through to the
            // invalid-key message.
            if (mio.message == "success")
            {
                string value;

                value = veldeZa.Utilities.Encryption.DecryptString(mio.objectstring, key);

                LicenseObject key2 = Serialization.GetLicenseObject(value); // Particular key
                LicenseConfig.AddKey(key2.productkey, key2);
                Keylist.UpdateLicenseObjects();
                UpdateKeys();
                SetMessage = "License validated";
                return;
            }

            SetMessage = "This license is not a valid key";
        }

        /// <summary>
        /// Works with textBoxStatus_MouseLeave like the tbKey pair: the first click after entering
        /// selects all the text.
        /// </summary>
        private void textBoxStatus_MouseEnter(object sender, EventArgs e)
        {
            mouseintextbox = true;
        }

        private void textBoxStatus_MouseLeave(object sender, EventArgs e)
        {
            if (mouseintextbox == true) { textBoxStatus.SelectAll(); }
            mouseintextbox = false;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Build url
            string url = "";
            // With a 36-character key and KeyServer "abc", the query becomes "ml=<escaped
            // key>&environmentkey=abc", appended to ServerAddress plus PurchaseAddress; either
            // part is left out when its condition fails.
            if (tbKey.Text.Length == 36)
            {
                url += "ml=" + Uri.EscapeDataString(tbKey.Text);
            }
            if (!String.IsNullOrEmpty(LicenseConfig.KeyServer))
            {
                if (!String.IsNullOrEmpty(url)) { url += "&"; }
                url += "environmentkey=" + Uri.EscapeDataString(LicenseConfig.KeyServer);
            }
            url = LicenseClient.ServerAddress + LicenseClient.PurchaseAddress + url;
            Clipboard.SetDataObject(url);
            // Mono's shell execute no longer hands URLs to xdg-open: call the desktop's opener on Unix
            if (Environment.OSVersion.Platform == PlatformID.Unix) System.Diagnostics.Process.Start("xdg-open", url);
            else System.Diagnostics.Process.Start(url);
        }

        private void lvLicenses_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // e.ItemIndex indexes GetProductEntries directly because UpdateKeys added rows in that
            // order; the remove and request buttons are enabled only while a row is selected.
            if (e.IsSelected) { pgLicenses.SelectedObject = Keylist.GetProductEntries()[e.ItemIndex]; btnRemove.Enabled = true; buttonMailKeyrequest.Enabled = true; }
            else { pgLicenses.SelectedObject = null; btnRemove.Enabled = false; buttonMailKeyrequest.Enabled = false; }
        }
        #endregion

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            // Button2 is the default, so pressing Enter cancels the removal.
            DialogResult messageboxResult = MessageBox.Show("Are you sure?", "Remove license", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (messageboxResult == System.Windows.Forms.DialogResult.OK)
            {
                // MultiSelect is off, so index 0 is the one selected row.
                Keylist.RemoveLicenseObject(lvLicenses.SelectedIndices[0]);
                Keylist.UpdateLicenseObjects();
                UpdateKeys();
            }
        }

        private void tbKey_MouseEnter(object sender, EventArgs e)
        {
            mouseinkeybox = true;
        }

        private void tbKey_MouseLeave(object sender, EventArgs e)
        {
            if (mouseinkeybox == true) { tbKey.SelectAll(); }
            mouseinkeybox = false;
        }

        private void buttonMailKeyrequest_Click(object sender, EventArgs e)
        {
            // The button is enabled only while a row is selected, so SelectedIndices has one
            // entry.
            int indexof = lvLicenses.SelectedIndices[0];

            // Uses the row position with GetLicenseObjects, which takes that collection to follow
            // the list's row order.
            LicenseObject l = Keylist.GetLicenseObjects()[indexof];

            MessageOutObject m = new MessageOutObject();
            // Sends the stored key in the same register request used for a 36-character key.
            m.action = "register";
            m.key = l.key;
            if (!String.IsNullOrEmpty(LicenseConfig.KeyServer)) { m.environmentkey = LicenseConfig.KeyServer; }
            MessageInObject mio;
            try { mio = LicenseClient.SendLicenseRequest(m); }
            catch (Exception ex) { SetMessage = ex.Message; return; }
            if (mio.message == "success")
            {
                string value;

                value = veldeZa.Utilities.Encryption.DecryptString(mio.objectstring, key);

                LicenseObject key2 = Serialization.GetLicenseObject(value); // Particular key
                LicenseConfig.AddKey(key2.productkey, key2);
                Keylist.UpdateLicenseObjects();
                UpdateKeys();
                // UpdateKeys cleared the selection; reselecting the same row raises
                // ItemSelectionChanged again, restoring the grid and buttons.
                lvLicenses.Items[indexof].Selected = true;
            }
        }
    }
}
