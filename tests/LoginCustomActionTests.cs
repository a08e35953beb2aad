using Xunit;

namespace LoginCustomAction.Tests
{
    public class LoginCustomActionTests
    {
        [Fact]
        public void CalculateSHA1GivesUpperCaseHex()
        {
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", new LoginCustomAction().CalculateSHA1("abc"));
        }
    }
}
