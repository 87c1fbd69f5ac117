using AlmeVio;
using Xunit;

namespace ZaldaRio.Tests
{
    public class CryptLibTests
    {
        [Fact]
        public void PersonalKeyComesBackAfterEncryptAndDecrypt()
        {
            var crypt = new CryptLib();
            string cipher = crypt.PKencrypt("Jörg-Key1", "settings-key", string.Empty);
            Assert.NotEqual("Jörg-Key1", cipher);
            Assert.Equal("Jörg-Key1", crypt.PKdecrypt(cipher, "settings-key", string.Empty));
        }
    }
}
