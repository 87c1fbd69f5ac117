using Xunit;

namespace ZaldaRio.Tests
{
    public class ReadWriteHostDetailsTests
    {
        [Fact]
        public void StoredWindowsUserWithNonAsciiLettersComesBackUnchanged()
        {
            string stored = ReadWriteHostDetails.AesHostKeyEncrypt("Jörg");
            Assert.Equal("Jörg", ReadWriteHostDetails.AesHostKeyDecrypt(stored));
        }

        // A personal key with letters beyond ASCII is stored as Base64 of its UTF-8 (Utilities.ConvertToBase64ForPK), a plain one as it is.
        [Fact]
        public void StoredPersonalKeyIsReadBackAsTyped()
        {
            string stored = ReadWriteHostDetails.AesHostKeyEncrypt(System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Schlüssel")));
            Assert.Equal("Schlüssel", UnicodeConversionUtility.GetInstance.ConvertFromBase64(ReadWriteHostDetails.AesHostKeyDecrypt(stored), "0"));
            Assert.Equal("key-12", UnicodeConversionUtility.GetInstance.ConvertFromBase64(ReadWriteHostDetails.AesHostKeyDecrypt(ReadWriteHostDetails.AesHostKeyEncrypt("key-12")), "0"));
        }
    }
}
