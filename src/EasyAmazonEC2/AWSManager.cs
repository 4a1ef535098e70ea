using System;
using System.Collections.Generic;
using System.Web;


using Amazon.EC2;
using Amazon.EC2.Model;


using System.Text;


namespace EasyAmazonEC2
{
  /// <summary>
  /// Pairs an instance id with its public DNS name, which may be empty or the placeholder text from
  /// GetInstanceAddress.
  /// </summary>
  public class EC2Instance
  {
    public readonly string id;
    public readonly string address;

    public EC2Instance( string id, string address )
    {
      this.id = id;
      this.address = address;
    }
  }

  /// <summary>
  /// Every function of this will succeed quickly,
  /// even when the request actually does need some time to process,
  /// thus for any function that would require time for the request to finish
  /// the waiting needs to be handle seperately
  /// </summary>
  public class AWSManager
  {
    private string AWSAccessKey;
    private string AWSSecretAccessKey;
    private AmazonEC2 service;

    public AWSManager( string AWSAccessKey, string AWSSecretAccessKey )
    {
      this.AWSAccessKey = AWSAccessKey;
      this.AWSSecretAccessKey = AWSSecretAccessKey;

      service = new AmazonEC2Client(AWSAccessKey, AWSSecretAccessKey);
    }

    /// <summary>
    /// Use this to check whether the program is able to connect to AWS
    /// The AWS keys may working, but the programs cannot connect to AWS or ill function
    /// </summary>
    public void TestConnection()
    {
      // Only images owned by this account are listed and the result is ignored; any credential or
      // network problem surfaces as an exception.
      DescribeImagesRequest describeRequest = 
      new DescribeImagesRequest()
        .WithOwner("self");
      service.DescribeImages(describeRequest);
    }

    /// <summary>
    /// This creates a securityGroup with groupName and allows tcp access to each given port
    /// </summary>
    public void CreateSecurityGroup( string groupName, List<string> permissions )
    {
      CreateSecurityGroupRequest securityGroupRequest =
      new CreateSecurityGroupRequest();
      securityGroupRequest.GroupName = groupName;
      securityGroupRequest.GroupDescription = "This is a test security group only";
      service.CreateSecurityGroup(securityGroupRequest);

      // The group is created before any port is opened, so an exception partway leaves the group
      // existing with only the earlier ports open.
      foreach ( string permission in permissions )
      {
        AuthorizeSecurityGroupIngressRequest authorizeRequest = 
        new AuthorizeSecurityGroupIngressRequest();
        authorizeRequest.GroupName = groupName;
        authorizeRequest.IpProtocol = "tcp";
        // From and To are the same value, so each entry opens exactly one port; a non-numeric
        // entry throws FormatException.
        authorizeRequest.FromPort = Convert.ToInt32(permission);
        authorizeRequest.ToPort = Convert.ToInt32(permission);
        // Allows the port from every IPv4 address.
        authorizeRequest.CidrIp = "0.0.0.0/0";
        service.AuthorizeSecurityGroupIngress(authorizeRequest);
      }
    }

    public string GenerateKeyPair( string keyName )
    {
      CreateKeyPairRequest keyPairReq = new CreateKeyPairRequest();
      keyPairReq.KeyName = keyName;

      CreateKeyPairResponse keyPairResp = service.CreateKeyPair(keyPairReq);
      // The private key is returned only to the caller; this class keeps no copy, and it is needed
      // later by GetInstancePassword.
      return keyPairResp.CreateKeyPairResult.KeyPair.KeyMaterial;
    }

    /// <summary>
    /// 1. Limit to only 1 instance at a time, 
    /// in case anything goes wrong, it's possible to start another one by calling it again
    /// 2. No matter what goes wrong, this function assumes no instance was created
    /// </summary>
    public EC2Instance LaunchInstance(string ami, string type, string keyName, string securityGroup)
    {
      List<string> securityGroups = new List<string>();
      securityGroups.Add(securityGroup);

      // MinCount and MaxCount of 1 mean the request yields exactly one instance or fails.
      RunInstancesRequest runRequest = 
      new RunInstancesRequest()
      {
        ImageId = ami,
        MaxCount = 1,
        MinCount = 1,
        KeyName = keyName,
        SecurityGroup = securityGroups,
        InstanceType = type
      };

      RunInstancesResponse runResponse = service.RunInstances(runRequest);
      // Index 0 is the only instance requested. Its DNS name can still be empty right after
      // launch, so GetInstanceAddress is polled later.
      RunningInstance instance = 
        runResponse.RunInstancesResult.Reservation.RunningInstance[0];

      return new EC2Instance( instance.InstanceId, instance.PublicDnsName );
    }

    public EC2Instance GetInstanceAddress( string instanceId )
    {
      DescribeInstancesRequest describeRequest = 
        new DescribeInstancesRequest();
      describeRequest.InstanceId = new List<string>() { instanceId };

      DescribeInstancesResponse describeResponse = 
        service.DescribeInstances(describeRequest);

      if (describeResponse.IsSetDescribeInstancesResult())
      {
        DescribeInstancesResult result = 
          describeResponse.DescribeInstancesResult;
        List<Reservation> reservations = result.Reservation;
        foreach (Reservation reservation in reservations)
        {
          List<RunningInstance> runningInstances = reservation.RunningInstance;
          foreach (RunningInstance instance in runningInstances)
          {
            if ( instanceId.Equals( instance.InstanceId ) )
            {
              return new EC2Instance(instanceId, instance.PublicDnsName);
            }
          }
        }
      }

      // Reached when the result is unset or the id is not listed; the placeholder is not a real
      // address.
      return new EC2Instance(instanceId, "<Not yet configured>");
    }

    public string GetInstancePassword(string instanceId, string keyPrivate)
    {
      GetPasswordDataRequest passwordRequest =
        new GetPasswordDataRequest();
      passwordRequest.WithInstanceId(instanceId);
      GetPasswordDataResponse passwordResponse = 
        service.GetPasswordData(passwordRequest);

      string passwordData = passwordResponse.GetPasswordDataResult.PasswordData.Data;
      // Empty data means the password is not yet available; null tells the caller to retry later.
      if (passwordData.Length == 0)
        return null;
      return TorroRia.opensslkey.GetImagePassword(keyPrivate, passwordData);
    }

    public string GetInstanceLogs(string instanceId)
    {
      GetConsoleOutputRequest consoleRequest =
        new GetConsoleOutputRequest();
      consoleRequest.InstanceId = instanceId;
      GetConsoleOutputResponse consoleResponse =
        service.GetConsoleOutput(consoleRequest);
      string consoleOutput = consoleResponse.GetConsoleOutputResult.ConsoleOutput.Output;
      // Console output arrives Base64 encoded and is decoded as UTF-8; malformed Base64 throws
      // FormatException.
      byte[] rawOutput = Convert.FromBase64String(consoleOutput);
      Decoder dec = (new UTF8Encoding()).GetDecoder();
      int charCount = dec.GetCharCount(rawOutput, 0, rawOutput.Length);
      char[] decoded = new char[charCount];
      dec.GetChars(rawOutput, 0, rawOutput.Length, decoded, 0);
      return new string(decoded);
    }
  }
}
