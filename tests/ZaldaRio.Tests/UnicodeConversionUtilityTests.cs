using Xunit;

namespace ZaldaRio.Tests
{
    public class UnicodeConversionUtilityTests
    {
        [Fact]
        public void HostDescriptionWithACharacterWindowsForbidsIsFlagged()
        {
            Assert.True(UnicodeConversionUtility.GetInstance.IsWindowsSpecialChar(@"Office\PC-1"));
            Assert.False(UnicodeConversionUtility.GetInstance.IsWindowsSpecialChar("Office PC-1"));
        }
    }
}
