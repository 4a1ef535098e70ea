// Stand-in for the AWS SDK for .NET 1.x (Amazon.EC2) and the EC2 service behind it, which can't be
// reached from here. It keeps each account's security groups, key pairs and instances in memory for
// the life of the process; its instances are this machine, and none of them really boots.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Amazon.EC2.Model;

namespace Amazon.EC2
{
  public interface AmazonEC2
  {
    DescribeImagesResponse DescribeImages( DescribeImagesRequest request );
    CreateSecurityGroupResponse CreateSecurityGroup( CreateSecurityGroupRequest request );
    AuthorizeSecurityGroupIngressResponse AuthorizeSecurityGroupIngress( AuthorizeSecurityGroupIngressRequest request );
    CreateKeyPairResponse CreateKeyPair( CreateKeyPairRequest request );
    RunInstancesResponse RunInstances( RunInstancesRequest request );
    DescribeInstancesResponse DescribeInstances( DescribeInstancesRequest request );
    GetPasswordDataResponse GetPasswordData( GetPasswordDataRequest request );
    GetConsoleOutputResponse GetConsoleOutput( GetConsoleOutputRequest request );
  }

  public class AmazonEC2Client : AmazonEC2
  {
    class Instance
    {
      public string Password, Log;
      public RSAParameters PublicKey;
      public bool Running;
    }

    class Account
    {
      public Dictionary<string, List<string>> Groups = new Dictionary<string, List<string>>();
      public Dictionary<string, RSAParameters> Keys = new Dictionary<string, RSAParameters>();
      public Dictionary<string, Instance> Instances = new Dictionary<string, Instance>();
    }

    // Accounts by access key
    static readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();

    readonly string accessKey;
    readonly string secretKey;

    public AmazonEC2Client( string accessKey, string secretKey )
    {
      this.accessKey = accessKey;
      this.secretKey = secretKey;
    }

    static Exception Error( string code, string text )
    {
      return new InvalidOperationException(code + ": " + text);
    }

    // Checks the keys, then runs the call on their account, one call at a time
    T Call<T>( Func<Account, T> call )
    {
      if (string.IsNullOrEmpty(accessKey) || string.IsNullOrEmpty(secretKey))
        throw Error("AuthFailure", "AWS was not able to validate the provided access credentials");
      lock (accounts)
      {
        Account account;
        if (!accounts.TryGetValue(accessKey, out account))
          accounts[accessKey] = account = new Account();
        return call(account);
      }
    }

    static Instance Find( Account account, string instanceId )
    {
      Instance instance;
      if (!account.Instances.TryGetValue(instanceId, out instance))
        throw Error("InvalidInstanceID.NotFound", "no instance " + instanceId);
      return instance;
    }

    public DescribeImagesResponse DescribeImages( DescribeImagesRequest request )
    {
      // No account owns an image, so the list is empty whatever the owners asked for
      return Call(account => new DescribeImagesResponse());
    }

    public CreateSecurityGroupResponse CreateSecurityGroup( CreateSecurityGroupRequest request )
    {
      return Call(account =>
      {
        if (account.Groups.ContainsKey(request.GroupName))
          throw Error("InvalidGroup.Duplicate", "the group " + request.GroupName + " exists already");
        account.Groups[request.GroupName] = new List<string>();
        return new CreateSecurityGroupResponse();
      });
    }

    public AuthorizeSecurityGroupIngressResponse AuthorizeSecurityGroupIngress( AuthorizeSecurityGroupIngressRequest request )
    {
      return Call(account =>
      {
        List<string> rules;
        if (!account.Groups.TryGetValue(request.GroupName, out rules))
          throw Error("InvalidGroup.NotFound", "no group " + request.GroupName);
        string rule = request.IpProtocol + " " + request.FromPort + "-" + request.ToPort + " " + request.CidrIp;
        if (rules.Contains(rule))
          throw Error("InvalidPermission.Duplicate", "the rule " + rule + " exists already");
        rules.Add(rule);
        return new AuthorizeSecurityGroupIngressResponse();
      });
    }

    public CreateKeyPairResponse CreateKeyPair( CreateKeyPairRequest request )
    {
      return Call(account =>
      {
        if (account.Keys.ContainsKey(request.KeyName))
          throw Error("InvalidKeyPair.Duplicate", "the key pair " + request.KeyName + " exists already");
        using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
        {
          account.Keys[request.KeyName] = rsa.ExportParameters(false);
          KeyPair keyPair = new KeyPair() { KeyMaterial = ToPem(rsa.ExportParameters(true)) };
          return new CreateKeyPairResponse() { CreateKeyPairResult = new CreateKeyPairResult() { KeyPair = keyPair } };
        }
      });
    }

    // The private key as PEM of its PKCS#1 RSAPrivateKey DER
    static string ToPem( RSAParameters key )
    {
      byte[][] fields = { new byte[] { 0 }, key.Modulus, key.Exponent, key.D, key.P, key.Q, key.DP, key.DQ, key.InverseQ };
      string base64 = Convert.ToBase64String(Der(0x30, fields.SelectMany(field => Der(0x02, Integer(field))).ToArray()));
      StringBuilder pem = new StringBuilder("-----BEGIN RSA PRIVATE KEY-----\n");
      for (int i = 0; i < base64.Length; i += 64)
        pem.Append(base64.Substring(i, Math.Min(64, base64.Length - i))).Append('\n');
      return pem.Append("-----END RSA PRIVATE KEY-----").ToString();
    }

    // An unsigned big-endian number as the content of the shortest DER INTEGER
    static byte[] Integer( byte[] value )
    {
      int skip = 0;
      while (skip < value.Length - 1 && value[skip] == 0)
        skip++;
      return (value[skip] >= 0x80 ? new byte[] { 0 } : new byte[0]).Concat(value.Skip(skip)).ToArray();
    }

    static byte[] Der( byte tag, byte[] content )
    {
      int length = content.Length;
      byte[] header = length < 0x80 ? new byte[] { tag, (byte)length }
        : length < 0x100 ? new byte[] { tag, 0x81, (byte)length }
        : new byte[] { tag, 0x82, (byte)(length >> 8), (byte)length };
      return header.Concat(content).ToArray();
    }

    public RunInstancesResponse RunInstances( RunInstancesRequest request )
    {
      return Call(account =>
      {
        RSAParameters publicKey;
        if (!account.Keys.TryGetValue(request.KeyName, out publicKey))
          throw Error("InvalidKeyPair.NotFound", "no key pair " + request.KeyName);
        string missing = request.SecurityGroup.FirstOrDefault(group => !account.Groups.ContainsKey(group));
        if (missing != null)
          throw Error("InvalidGroup.NotFound", "no group " + missing);

        byte[] secret = new byte[12];
        using (RandomNumberGenerator random = RandomNumberGenerator.Create())
          random.GetBytes(secret);
        string id = "i-" + BitConverter.ToString(secret, 0, 4).Replace("-", "").ToLowerInvariant();
        account.Instances[id] = new Instance()
        {
          Password = Convert.ToBase64String(secret, 4, 8),
          PublicKey = publicKey,
          Log = "Instance " + id + " booted from image " + request.ImageId + " as " + request.InstanceType + "\r\n" +
            "Key pair: " + request.KeyName + ", security groups: " + string.Join(", ", request.SecurityGroup) + "\r\n" +
            "Windows is ready to use\r\n"
        };

        // The instance is pending, so it has no address yet
        return new RunInstancesResponse() { RunInstancesResult = new RunInstancesResult() { Reservation = Reserve(id, "") } };
      });
    }

    static Reservation Reserve( string instanceId, string publicDnsName )
    {
      RunningInstance running = new RunningInstance() { InstanceId = instanceId, PublicDnsName = publicDnsName };
      return new Reservation() { RunningInstance = new List<RunningInstance>() { running } };
    }

    public DescribeInstancesResponse DescribeInstances( DescribeInstancesRequest request )
    {
      return Call(account =>
      {
        List<Reservation> reservations = new List<Reservation>();
        foreach (string id in request.InstanceId.Where(account.Instances.ContainsKey))
        {
          // Once it is looked at, the instance has booted; its address is this machine
          account.Instances[id].Running = true;
          reservations.Add(Reserve(id, "localhost"));
        }
        return new DescribeInstancesResponse() { DescribeInstancesResult = new DescribeInstancesResult() { Reservation = reservations } };
      });
    }

    public GetPasswordDataResponse GetPasswordData( GetPasswordDataRequest request )
    {
      return Call(account =>
      {
        Instance instance = Find(account, request.InstanceId);
        PasswordData data = new PasswordData() { Data = "" };
        if (instance.Running)
          using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
          {
            rsa.ImportParameters(instance.PublicKey);
            data.Data = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(instance.Password), false));
          }
        return new GetPasswordDataResponse() { GetPasswordDataResult = new GetPasswordDataResult() { PasswordData = data } };
      });
    }

    public GetConsoleOutputResponse GetConsoleOutput( GetConsoleOutputRequest request )
    {
      return Call(account =>
      {
        Instance instance = Find(account, request.InstanceId);
        string output = Convert.ToBase64String(Encoding.UTF8.GetBytes(instance.Running ? instance.Log : ""));
        return new GetConsoleOutputResponse() { GetConsoleOutputResult = new GetConsoleOutputResult() { ConsoleOutput = new ConsoleOutput() { Output = output } } };
      });
    }
  }
}
