/*
 * Checks that PackageValidator accepts only unmodified copies of the built assembly signed with
 * the trusted GARRETRA certificate.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace GARRETRA.EC.AutoUpdate.Tests {
    public class PackageValidatorTests {
        [Fact]
        public async Task PackageSignedByGarretraIsValid() {
            Assert.True(await PackageValidator.ValidatePackage(Signing.SignedCopy(Signing.Garretra, "good.exe")));
        }

        [Fact]
        public async Task PackageOfAnotherPublisherIsRejected() {
            string path = Signing.SignedCopy("/C=US/O=Contoso Ltd./CN=Contoso Ltd.", "other.exe");
            Assert.False(await PackageValidator.ValidatePackage(path));
        }

        [Fact]
        public async Task PackageOfUntrustedCertificateWithGarretraSubjectIsRejected() {
            // This subject lacks the commas of Signing.Garretra, so it gets its own certificate,
            // which is not a trusted root.
            string path = Signing.SignedCopy("/C=US/O=GARRETRA Institute Inc./CN=GARRETRA Institute Inc.", "untrusted.exe");
            Assert.False(await PackageValidator.ValidatePackage(path));
        }

        [Fact]
        public async Task PackageModifiedAfterSigningIsRejected() {
            string path = Signing.SignedCopy(Signing.Garretra, "modified.exe");
            byte[] bytes = File.ReadAllBytes(path);
            // Inverting the middle byte changes the file's digest, so the signature no longer
            // matches.
            bytes[bytes.Length / 2] ^= 0xFF;
            File.WriteAllBytes(path, bytes);

            Assert.False(await PackageValidator.ValidatePackage(path));
        }

        [Fact]
        public async Task UnsignedPackageThrows() {
            // A null subject yields a copy with no signature; Main treats such an exception as a
            // failed check.
            string path = Signing.SignedCopy(null, "unsigned.exe");
            await Assert.ThrowsAnyAsync<Exception>(() => PackageValidator.ValidatePackage(path));
        }
    }
}
