/*
 * Tests the provider from CryptographyProvider.InitializeFactories, whose ExecuteCreation takes an
 * algorithm, a text, a decrypt flag and a key. It returns an IEncodeString that holds EncryptValue
 * and DecryptValue. Symmetric algorithms round-trip with the same key, and failures show up as a
 * null DecryptValue rather than an exception. RSA needs the private key to decrypt, SHA-512 only
 * hashes, and an unsupported scheme throws NotSupportedException.
 */
using System;
using System.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using Xunit;

namespace Backend.Tests.Foundation
{
    public class CryptographyTests
    {
        private const string Key = "unit-test-key";

        [Theory]
        [InlineData(CryptographyAlgorithm.AES)]
        [InlineData(CryptographyAlgorithm.DES)]
        [InlineData(CryptographyAlgorithm.TripleDES)]
        [InlineData(CryptographyAlgorithm.Rijndael)]
        public void EncryptedValueDecryptsBackWithTheSameKey(CryptographyAlgorithm algorithm)
        {
            var provider = CryptographyProvider.InitializeFactories();

            // With the flag false the text is encrypted, and EncryptValue must differ from the
            // plain text.
            IEncodeString encoded = provider.ExecuteCreation(algorithm, "Pass word 1!", false, Key);
            Assert.Equal(algorithm, encoded.Algorithm);
            Assert.NotEqual("Pass word 1!", encoded.EncryptValue);

            // With the flag true the input is taken as encrypted: EncryptValue keeps it and
            // DecryptValue holds the plain text.
            IEncodeString decoded = provider.ExecuteCreation(algorithm, encoded.EncryptValue, true, Key);
            Assert.Equal("Pass word 1!", decoded.DecryptValue);
            Assert.Equal(encoded.EncryptValue, decoded.EncryptValue);
        }

        [Fact]
        public void AesGivesNothingForAWrongKeyOrTamperedData()
        {
            var provider = CryptographyProvider.InitializeFactories();
            string encrypted = provider.ExecuteCreation(CryptographyAlgorithm.AES, "secret", false, Key).EncryptValue;

            // A wrong key gives a null DecryptValue instead of an exception.
            Assert.Null(provider.ExecuteCreation(CryptographyAlgorithm.AES, encrypted, true, "another-key").DecryptValue);

            // The AES value has five underscore-separated parts; moving the first character of the
            // fifth part to its end keeps its length and characters but changes their order, and
            // decryption must still give null.
            string[] parts = encrypted.Split('_');
            parts[4] = parts[4].Substring(1) + parts[4][0];
            Assert.Null(provider.ExecuteCreation(CryptographyAlgorithm.AES, string.Join("_", parts), true, Key).DecryptValue);
            // A value that does not split into five parts also gives null.
            Assert.Null(provider.ExecuteCreation(CryptographyAlgorithm.AES, "not-five-parts", true, Key).DecryptValue);
        }

        [Fact]
        public void AesEncryptsTheSameTextDifferentlyEachTime()
        {
            var provider = CryptographyProvider.InitializeFactories();

            string first = provider.ExecuteCreation(CryptographyAlgorithm.AES, "secret", false, Key).EncryptValue;
            string second = provider.ExecuteCreation(CryptographyAlgorithm.AES, "secret", false, Key).EncryptValue;

            // Two encryptions of the same text with the same key differ, so AES values cannot be
            // compared to test whether two plain texts are equal.
            Assert.NotEqual(first, second);
        }

        [Fact]
        public void DesRejectsTextThatIsNotBase64()
        {
            var decoded = CryptographyProvider.InitializeFactories().ExecuteCreation(CryptographyAlgorithm.DES, "no base64 here", true, Key);

            // Decrypt input that is not base64 gives a null DecryptValue for DES as well.
            Assert.Null(decoded.DecryptValue);
        }
    
        [Fact]
        public void OtherSpellingsOfAnAlgorithmReadEachOthersValues()
        {
            var provider = CryptographyProvider.InitializeFactories();
            string encrypted = provider.ExecuteCreation(CryptographyAlgorithm.tripleDES, "secret", false, Key).EncryptValue;

            // A value made with the tripleDES spelling decrypts with TripleDes, and a wrong key
            // still gives null.
            Assert.Equal("secret", provider.ExecuteCreation(CryptographyAlgorithm.TripleDes, encrypted, true, Key).DecryptValue);
            Assert.Null(provider.ExecuteCreation(CryptographyAlgorithm.TripleDES, encrypted, true, "another-key").DecryptValue);
        }

        [Fact]
        public void RsaDecryptsOnlyWithThePrivateKey()
        {
            // ToXmlString(false) exports only the public parameters, while ToXmlString(true)
            // includes the private ones.
            using var rsa = RSA.Create(2048);
            string publicKey = rsa.ToXmlString(false);
            string privateKey = rsa.ToXmlString(true);
            var provider = CryptographyProvider.InitializeFactories();

            string encrypted = provider.ExecuteCreation(CryptographyAlgorithm.RSA, "agent info", false, publicKey).EncryptValue;

            Assert.Equal("agent info", provider.ExecuteCreation(CryptographyAlgorithm.RSA, encrypted, true, privateKey).DecryptValue);
            // Decrypting with the public key alone gives null.
            Assert.Null(provider.ExecuteCreation(CryptographyAlgorithm.RSA, encrypted, true, publicKey).DecryptValue);
        }

        [Fact]
        public void Sha512IsOneWayAndUnknownSchemesAreRefused()
        {
            var provider = CryptographyProvider.InitializeFactories();
            var hashed = provider.ExecuteCreation(CryptographyAlgorithm.Sha512, "secret", false, Key);

            // Unlike AES, hashing the same text twice gives the same EncryptValue, and there is
            // nothing to decrypt.
            Assert.False(hashed.CanDecode);
            Assert.Null(hashed.DecryptValue);
            Assert.Equal(hashed.EncryptValue, provider.ExecuteCreation(CryptographyAlgorithm.Sha512, "secret", false, Key).EncryptValue);
            // Asking to decrypt with OriginalHashCrypto throws NotSupportedException instead of
            // returning null.
            Assert.Throws<NotSupportedException>(() => provider.ExecuteCreation(CryptographyAlgorithm.OriginalHashCrypto, "secret", true, Key));
        }
    }
}
