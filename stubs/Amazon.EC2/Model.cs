// Stand-in for the AWS SDK for .NET 1.x (Amazon.EC2.Model): the request and response types that the
// site uses, with only the members that it calls. AmazonEC2Client.cs does the service's work.
using System.Collections.Generic;

namespace Amazon.EC2.Model
{
  public class DescribeImagesRequest
  {
    public List<string> Owner = new List<string>();

    public DescribeImagesRequest WithOwner( params string[] owner )
    {
      Owner.AddRange(owner);
      return this;
    }
  }

  public class DescribeImagesResponse { }

  public class CreateSecurityGroupRequest { public string GroupName, GroupDescription; }

  public class CreateSecurityGroupResponse { }

  public class AuthorizeSecurityGroupIngressRequest
  {
    public string GroupName, IpProtocol, CidrIp;
    public int FromPort, ToPort;
  }

  public class AuthorizeSecurityGroupIngressResponse { }

  public class CreateKeyPairRequest { public string KeyName; }

  public class CreateKeyPairResponse { public CreateKeyPairResult CreateKeyPairResult; }

  public class CreateKeyPairResult { public KeyPair KeyPair; }

  public class KeyPair { public string KeyMaterial; }

  public class RunInstancesRequest
  {
    public string ImageId, KeyName, InstanceType;
    public int MinCount, MaxCount;
    public List<string> SecurityGroup;
  }

  public class RunInstancesResponse { public RunInstancesResult RunInstancesResult; }

  public class RunInstancesResult { public Reservation Reservation; }

  public class Reservation { public List<RunningInstance> RunningInstance; }

  public class RunningInstance { public string InstanceId, PublicDnsName; }

  public class DescribeInstancesRequest { public List<string> InstanceId; }

  public class DescribeInstancesResponse
  {
    public DescribeInstancesResult DescribeInstancesResult;

    public bool IsSetDescribeInstancesResult()
    {
      return DescribeInstancesResult != null;
    }
  }

  public class DescribeInstancesResult { public List<Reservation> Reservation; }

  public class GetPasswordDataRequest
  {
    public string InstanceId;

    public GetPasswordDataRequest WithInstanceId( string instanceId )
    {
      InstanceId = instanceId;
      return this;
    }
  }

  public class GetPasswordDataResponse { public GetPasswordDataResult GetPasswordDataResult; }

  public class GetPasswordDataResult { public PasswordData PasswordData; }

  public class PasswordData { public string Data; }

  public class GetConsoleOutputRequest { public string InstanceId; }

  public class GetConsoleOutputResponse { public GetConsoleOutputResult GetConsoleOutputResult; }

  public class GetConsoleOutputResult { public ConsoleOutput ConsoleOutput; }

  public class ConsoleOutput { public string Output; }
}
