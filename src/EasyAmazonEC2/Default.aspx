<%@ Page Language="C#" Inherits="EasyAmazonEC2.Default" ValidateRequest="false" %>
<!DOCTYPE html>
<html>
<head><title>Easy Amazon EC2</title></head>
<body>
<form runat="server">
<p><asp:Label ID="Results" runat="server" /></p>
<p>AWS access key: <asp:TextBox ID="AWSAccessKey" runat="server" /></p>
<p>AWS secret access key: <asp:TextBox ID="AWSSecretAccessKey" runat="server" /></p>
<p><asp:Button ID="TestConnection" runat="server" Text="Test connection" OnClick="OnTestConnection" /></p>
<asp:Panel ID="AccessGroups" runat="server">
<p>Security group: <asp:TextBox ID="SecurityGroup" runat="server" />
<asp:Button ID="CreateSecurityGroup" runat="server" Text="Create security group" OnClick="OnCreateSecurityGroup" /></p>
</asp:Panel>
<asp:Panel ID="AccessKeys" runat="server">
<p>Key pair name: <asp:TextBox ID="KeyName" runat="server" />
<asp:Button ID="CreatePrivateKey" runat="server" Text="Create private key" OnClick="OnCreatePrivateKey" /></p>
<p>Private key:<br /><asp:TextBox ID="PrivateKey" runat="server" TextMode="MultiLine" Rows="10" Columns="70" /></p>
</asp:Panel>
<asp:Panel ID="Create" runat="server">
<p><asp:Button ID="LaunchWindows" runat="server" Text="Launch Windows" OnClick="OnLaunchWindows" /></p>
<p>Instance id: <asp:TextBox ID="MachineID" runat="server" /></p>
<p><asp:Button ID="GetAddress" runat="server" Text="Get address" OnClick="OnGetAddress" />
<asp:TextBox ID="MachineAddress" runat="server" /></p>
<p><asp:Button ID="GetMachinePassword" runat="server" Text="Get password" OnClick="OnGetMachinePassword" />
<asp:TextBox ID="Password" runat="server" /></p>
<p><asp:Button ID="GetMachineLogs" runat="server" Text="Get logs" OnClick="OnGetMachineLogs" /><br />
<asp:TextBox ID="MachineLogs" runat="server" TextMode="MultiLine" Rows="10" Columns="70" /></p>
</asp:Panel>
<asp:Panel ID="Connect" runat="server">
<p><asp:Button ID="ConnectRdp" runat="server" Text="Connect (.rdp file)" OnClick="OnConnect" /></p>
</asp:Panel>
</form>
</body>
</html>
