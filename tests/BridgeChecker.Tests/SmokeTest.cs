using Xunit;
namespace BridgeChecker.Tests
{
    public class SmokeTest
    {
        [Fact]
        public void Runs()
        {
            Assert.Equal("1", BCUtils.ConvertTrueFalseToBinary(true));
        }
    }
}
