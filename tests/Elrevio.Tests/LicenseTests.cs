/*
 * Tests the licence API: Certification fails when no licence file is present, Create writes a
 * five-line ini with the given data on its third line, and Code01 encoding gives 16 characters
 * that decode back to the input.
 */
using System.IO;
using IxdeNo;
using Xunit;

namespace Elrevio.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void CertificationRefusesWithoutALicenceFile()
        {
            Assert.False(License.Certification());
        }

        [Fact]
        public void CreateWritesTheDataOnTheThirdLine()
        {
            string folder = Path.Combine(Path.GetTempPath(), "elrevio-licence");
            Directory.CreateDirectory(folder);

            License.Create(folder, "encoded");

            string[] lines = File.ReadAllLines(Path.Combine(folder, License.LicenseFileName + ".ini"));
            Assert.Equal(5, lines.Length);
            Assert.Equal("encoded", lines[2]);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void Code01DecodeGivesBackTheEncodedText()
        {
            string encoded = DataEncryption.Code01_Encode("ABC-123");

            // The 7-character input encodes to 16 characters.
            Assert.Equal(16, encoded.Length);
            Assert.Equal("ABC-123", DataEncryption.Code01_Decode(encoded));
        }
    }
}
