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
    }
}
