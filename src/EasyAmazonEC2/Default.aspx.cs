/*
 * A web page walks a user through setting up Amazon EC2: checking access keys, creating a security
 * group with a fixed port list, generating a key pair, launching a Windows instance, reading its
 * password, address and console logs, and downloading a Remote Desktop file. Page_Load rebuilds
 * the manager from the posted key boxes on every request and shows each panel only once the
 * previous step's text box has text. Several handlers write a default into the next step's box,
 * and that panel appears on the following postback. A second namespace declares P/Invoke
 * signatures for crypt32 certificate functions.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Amazon;
using Amazon.EC2;
using Amazon.EC2.Model;

namespace EasyAmazonEC2
{
    public class Default : Page
    {
        protected Label Results;
        protected TextBox AWSAccessKey;
        protected TextBox AWSSecretAccessKey;
        protected Panel AccessGroups;
        protected TextBox SecurityGroup;
        protected Panel AccessKeys;
        protected TextBox KeyName;
        protected Panel Create;
        protected TextBox PrivateKey;
        protected TextBox MachineID;
        protected TextBox MachineAddress;
        protected Panel Connect;
        protected TextBox Password;
        protected TextBox MachineLogs;

        AWSManager manager;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The field does not survive between requests, so it is rebuilt here from whatever
            // keys were posted. Click handlers run after Page_Load, so they use the keys from the
            // same request.
            manager = new AWSManager(AWSAccessKey.Text, AWSSecretAccessKey.Text);

            // Each panel depends on the previous step's box. For example, with both key boxes
            // filled but SecurityGroup empty, AccessGroups is shown and AccessKeys stays hidden.
            AccessGroups.Visible = (AWSAccessKey.Text.Length > 0) && (AWSSecretAccessKey.Text.Length > 0);
            AccessKeys.Visible = (SecurityGroup.Text.Length > 0);
            Create.Visible = (KeyName.Text.Length > 0);
            Connect.Visible = (MachineID.Text.Length > 0);
        }

        protected void ShowError(Exception ex)
        {
            // The message is HTML-encoded because the Label writes its text as raw markup. Only
            // the red prefix is meant to render as HTML.
            Results.Text = "<font color='red'>Error: </font>" + HttpUtility.HtmlEncode(ex.Message);
        }

        protected void OnTestConnection(object sender, EventArgs e)
        {
            // Every handler follows the same pattern: on an exception it shows the error and
            // returns, so no success text or default value is written.
            try
            {
                // Test basic connection and provide deafult values for UI
                manager.TestConnection();
            }
            catch (Exception ex) { ShowError(ex); return; }

            Results.Text = "Success. Your EC2 keys are correct.";
            // Visibility was already computed in Page_Load before this handler ran, so the
            // AccessKeys panel only appears on the next postback.
            SecurityGroup.Text = "TestSecurityGroup";
        }

        protected void OnCreateSecurityGroup(object sender, EventArgs e)
        {
            try
            {
                // Create a list of ports we want to open
                List<string> ports = new List<string>();
                // The ports are passed as strings: 22 for SSH, 3389 for Remote Desktop, 80 and
                // 8080 for HTTP, and 443 for HTTPS.
                ports.Add("22");
                ports.Add("3389");
                ports.Add("80");
                ports.Add("8080");
                ports.Add("443");

                // Create a security group that gives access to these ports
                manager.CreateSecurityGroup(SecurityGroup.Text, ports);
            }
            catch (Exception ex) { ShowError(ex); return; }

            Results.Text = "Success. Your EC2 security groups are now active.";
            KeyName.Text = "TestKey";
        }

        protected void OnCreatePrivateKey(object sender, EventArgs e)
        {
            try
            {
                // Create a new private key pair
                PrivateKey.Text = manager.GenerateKeyPair(KeyName.Text);
            }
            catch (Exception ex) { ShowError(ex); return; }

            Results.Text = "Success. Your EC2 security groups are now active.";
        }

        protected void OnLaunchWindows(object sender, EventArgs e)
        {
            try
            {
                // The image id and instance size are fixed here rather than taken from the form.
                string AMI = "ami-f11ff098";
                string type = "m1.small";

                // Launch the instance with a given size
                EC2Instance machine = manager.LaunchInstance(AMI, type, KeyName.Text, SecurityGroup.Text);

                // Filling MachineID makes the Connect panel visible on the next request.
                MachineID.Text = machine.id;
                MachineAddress.Text = machine.address;
            }
            catch (Exception ex) { ShowError(ex); return; }

            Results.Text = "Success. Your EC2 security groups are now active.";
        }

        protected void OnGetMachinePassword(object sender, EventArgs e)
        {
             try
             {
                 // Try to get the machines generated password
                 Password.Text = manager.GetInstancePassword(MachineID.Text, PrivateKey.Text);
             }
            catch (Exception ex) { ShowError(ex); return; }

            Results.Text = "Attempted to retrieve password. If you see nothing then the Windows box is still getting configured...";
        }

        protected void OnGetAddress(object sender, EventArgs e)
        {
            try
             {
                 // Find the address of the machine
                 MachineAddress.Text = manager.GetInstanceAddress(MachineID.Text).address;
             }
            catch (Exception ex) { ShowError(ex); return; }

            Results.Text = "Retrieved machine address. You can now try to connnect.";
        }

        protected void OnGetMachineLogs(object sender, EventArgs e)
        {
            try
            {
                // Try to get logs from the machine
                MachineLogs.Text = manager.GetInstanceLogs(MachineID.Text);
            }
            catch (Exception ex) { ShowError(ex); return; }

            Results.Text = "Attempted to retrieve logs. If you see nothing then the Windows box is still getting configured...";
        }

        protected void OnConnect(object sender, EventArgs e)
        {
            // Make sure we have a machine to connect to
            string Machine = MachineAddress.Text;
            // Whitespace-only input counts as empty, so no file is produced without an address.
            if ((Machine == null) || (Machine.Trim() == ""))
            {
                Results.Text = "No machine to connect to.";
                return;
            }

            // Create the look for the remote desktop RDP file
		    string value = "autoreconnection enabled:i:1\r\n" +
                           "authentication level:i:0\r\n" +
		            	   "prompt for credentials:i:0\r\n" +
			               "auto connect:i:0\r\n" +
			               "username:s:Administrator\r\n" +
                           "full address:s:" + Machine;

            // The download's file name is the machine address followed by ".rdp".
            string file = Machine + ".rdp";

            // Send it out as a file
            Response.Clear();
            Response.AddHeader("Content-Disposition", "attachment; filename=" + file);
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.ContentType = "application/x-rdp;charset=ISO-8859-1";
		    // The length is the string's character count.
		    Response.AddHeader("Content-Length", value.Length.ToString());
            Response.Write(value);
            // Response.End stops page processing so that no page markup is appended after the file
            // text. In classic ASP.NET it does this by throwing ThreadAbortException, which is why
            // it sits outside any try block.
            Response.End();
        }
    }
}

namespace TorroRia
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// SetLastError is true on each import, so after a failed call Marshal.GetLastWin32Error
    /// returns the Windows error code.
    /// </summary>
    public class Win32
    {
        [DllImport("crypt32.dll", EntryPoint = "CertCreateSelfSignCertificate", SetLastError = true)]
        public static extern IntPtr CertCreateSelfSignCertificate(IntPtr hProv, ref CERT_NAME_BLOB pSubjectIssuerBlob, uint dwFlagsm, ref CRYPT_KEY_PROV_INFO pKeyProvInfo, IntPtr pSignatureAlgorithm, IntPtr pStartTime, IntPtr pEndTime, IntPtr other);

        /// <summary>
        /// pcbEncoded is passed by reference so the function can report the encoded size. Callers
        /// commonly call it once with a null buffer to learn the size, then again with a buffer of
        /// that size.
        /// </summary>
        [DllImport("crypt32.dll", EntryPoint = "CertStrToName", SetLastError = true)]
        public static extern bool CertStrToName(
          uint dwCertEncodingType,
          string pszX500,
          uint dwStrType,
          IntPtr pvReserved,
          [In, Out] byte[] pbEncoded,
          ref uint pcbEncoded,
          IntPtr other);

        /// <summary>
        /// The function releases a certificate context pointer, such as one returned by
        /// CertCreateSelfSignCertificate.
        /// </summary>
        [DllImport("crypt32.dll", EntryPoint = "CertFreeCertificateContext", SetLastError = true)]
        public static extern bool CertFreeCertificateContext(IntPtr hCertStore);
    }
}
