using System.Security.Cryptography;
using TorroRia;
using Xunit;

namespace EasyAmazonEC2.Tests
{
    public class OpensslkeyTests
    {
        // Made once by openssl: genrsa -traditional 512 for the key, and for the password data
        // printf 'Pa55word!x' | openssl pkeyutl -encrypt -inkey Key -pkeyopt rsa_padding_mode:pkcs1 | base64
        const string Key = @"
-----BEGIN RSA PRIVATE KEY-----
MIIBOgIBAAJBALP0gFZ4wPsHbeKP2KWwOvABuflaJ+OTkpyejXZ2gbImL3MYt+PB
N7ICHcFjvnvajQUPwTJ2edY9jpMiqSeFNKMCAwEAAQJBAIqcWf5BJOQ25L0Ob6Gw
DLWxnr4iY3c3xEY/GleVEHFXDX/y40AbCe+SuQEA9UI53tZ68E1JKpxs7/C2h1qa
OwECIQDd3l+9X56GTMKDg2e2pOMJzH1BDra9qj3RSEHZU8LbawIhAM+jfP/Gb7nc
ivBlIAaGerZWi3zu9ZKZa4NepM7EQNGpAiB7tYhwkSZU/+vdZKGpp1qolgqpAclH
C+uYC9Abm6akrQIgdw9s3pEfgXinpp6l1XgJJ0LK6xFueOhGEOcVI4a/EDkCIBJN
WU28qGwsuHOFLppmrE5uqPNSaShtV7KW4ZPtnuN3
-----END RSA PRIVATE KEY-----
";

        const string PasswordData = "KLj+au4D+JD+dGAipbt8SZC+p/eZjDH902A4sXRyBI8937cjvRhbqF8NhUZdcczyP1XshrWf6fF1q5bq37fkmQ==";

        // The same password encrypted with another key, made the same way and then thrown away
        const string OtherKeysPasswordData = "S2mGIopMECy/IEoTM0TAC2ghkSzuGHbU46rIwIVl2QqVU/H3m8x1aED+B2Ig06Wk280qcrmtLGTqsb0KAcYo6w==";

        [Fact]
        public void DecryptsThePasswordWithEitherLineEnding()
        {
            Assert.Equal("Pa55word!x", opensslkey.GetImagePassword(Key, PasswordData));
            Assert.Equal("Pa55word!x", opensslkey.GetImagePassword(Key.Replace("\n", "\r\n"), PasswordData));
        }

        [Fact]
        public void KeyThatDoesNotFitThrows()
        {
            Assert.ThrowsAny<CryptographicException>(() => opensslkey.GetImagePassword(Key, OtherKeysPasswordData));
            Assert.ThrowsAny<CryptographicException>(() => opensslkey.GetImagePassword("TestKey", PasswordData));
        }
    }
}
