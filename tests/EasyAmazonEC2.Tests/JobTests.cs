using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace EasyAmazonEC2.Tests
{
    // Posts the served page's form as a browser does: the fields as the page last showed them, and one button
    class Browser : WebClient
    {
        const string Url = "http://127.0.0.1:8080/Default.aspx";
        public string Html;
        public Dictionary<string, string> Fields;
        public List<string> Buttons;

        // Opens the page and types in the keys of a new account
        public Browser(string secretKey = "secret")
        {
            Read(DownloadData(Url));
            Fields["AWSAccessKey"] = Guid.NewGuid().ToString();
            Fields["AWSSecretAccessKey"] = secretKey;
        }

        public string Press(string button)
        {
            Assert.Contains(button, Buttons);
            NameValueCollection form = new NameValueCollection();
            foreach (KeyValuePair<string, string> field in Fields)
                form[field.Key] = field.Value;
            form[button] = button;
            Read(UploadValues(Url, form));
            return Html;
        }

        void Read(byte[] page)
        {
            Html = Encoding.UTF8.GetString(page);
            Fields = new Dictionary<string, string>();
            Buttons = new List<string>();
            foreach (Match input in Regex.Matches(Html, "<input .*?/>"))
            {
                if (Attribute(input.Value, "type") == "submit")
                    Buttons.Add(Attribute(input.Value, "name"));
                else
                    Fields[Attribute(input.Value, "name")] = Attribute(input.Value, "value") ?? "";
            }
            // A browser drops the line break after <textarea> and posts line breaks as \r\n
            foreach (Match area in Regex.Matches(Html, "<textarea [^>]*name=\"(\\w+)\"[^>]*>\\r?\\n?(.*?)</textarea>", RegexOptions.Singleline))
                Fields[area.Groups[1].Value] = WebUtility.HtmlDecode(area.Groups[2].Value).Replace("\r\n", "\n").Replace("\n", "\r\n");
        }

        static string Attribute(string tag, string name)
        {
            Match match = Regex.Match(tag, " " + name + "=\"([^\"]*)\"");
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
        }
    }

    public class JobTests
    {
        static Browser Launch()
        {
            Browser page = new Browser();
            foreach (string button in new[] { "TestConnection", "CreateSecurityGroup", "CreatePrivateKey", "LaunchWindows" })
                page.Press(button);
            return page;
        }

        [Fact]
        public void OpeningThePageShowsOnlyTheKeys()
        {
            Browser page = new Browser();
            Assert.Equal(new[] { "TestConnection" }, page.Buttons);
            Assert.Equal(new[] { "AWSAccessKey", "AWSSecretAccessKey" }, page.Fields.Keys.Where(name => !name.StartsWith("__")));
        }

        [Fact]
        public void TestConnection()
        {
            Browser page = new Browser();
            Assert.Contains("Success. Your EC2 keys are correct.", page.Press("TestConnection"));
            Assert.Equal("TestSecurityGroup", page.Fields["SecurityGroup"]);

            Browser noSecret = new Browser("");
            Assert.Contains("<font color='red'>Error: </font>", noSecret.Press("TestConnection"));
            Assert.DoesNotContain("Success", noSecret.Html);
        }

        [Fact]
        public void CreateSecurityGroup()
        {
            Browser page = new Browser();
            page.Press("TestConnection");
            Assert.Contains("Success. Your EC2 security groups are now active.", page.Press("CreateSecurityGroup"));
            Assert.Equal("TestKey", page.Fields["KeyName"]);
        }

        [Fact]
        public void CreatePrivateKey()
        {
            Browser page = new Browser();
            page.Press("TestConnection");
            page.Press("CreateSecurityGroup");
            page.Press("CreatePrivateKey");
            Assert.Matches("^\\s*-----BEGIN RSA PRIVATE KEY-----\r\n[A-Za-z0-9+/=\r\n]+-----END RSA PRIVATE KEY-----$", page.Fields["PrivateKey"]);
        }

        [Fact]
        public void LaunchWindows()
        {
            Assert.Matches("^i-[0-9a-f]{8}$", Launch().Fields["MachineID"]);
        }

        [Fact]
        public void GetAddress()
        {
            Browser page = Launch();
            page.Press("GetAddress");
            Assert.Equal("localhost", page.Fields["MachineAddress"]);

            string id = page.Fields["MachineID"];
            page.Fields["MachineID"] = "i-00000000";
            page.Press("GetAddress");
            Assert.Equal("<Not yet configured>", page.Fields["MachineAddress"]);

            // The page takes back the placeholder it showed
            page.Fields["MachineID"] = id;
            page.Press("GetAddress");
            Assert.Equal("localhost", page.Fields["MachineAddress"]);
        }

        [Fact]
        public void GetPassword()
        {
            Browser page = Launch();
            Assert.Contains("If you see nothing then the Windows box is still getting configured", page.Press("GetMachinePassword"));
            Assert.Equal("", page.Fields["Password"]);

            page.Press("GetAddress");
            Assert.DoesNotContain("Error:", page.Press("GetMachinePassword"));
            Assert.NotEqual("", page.Fields["Password"]);
        }

        [Fact]
        public void GetLogs()
        {
            Browser page = Launch();
            page.Press("GetAddress");
            page.Press("GetMachineLogs");
            Assert.Contains(page.Fields["MachineID"], page.Fields["MachineLogs"]);
        }

        [Fact]
        public void Connect()
        {
            Browser page = Launch();
            page.Press("GetMachinePassword");
            Assert.Contains("No machine to connect to.", page.Press("ConnectRdp"));

            page.Press("GetAddress");
            string rdp = page.Press("ConnectRdp");
            Assert.Equal("attachment; filename=localhost.rdp", page.ResponseHeaders["Content-Disposition"]);
            Assert.Contains("full address:s:localhost", rdp);
            Assert.Contains("username:s:Administrator", rdp);
        }
    }
}
