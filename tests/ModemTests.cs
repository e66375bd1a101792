using Xunit;

namespace Nec_Boss.Tests
{
    // modem service on port 2323
    public class ModemTests : IClassFixture<Listening>
    {
        [Fact]
        public void Login_then_AT_commands()
        {
            Program.IsLogF = true;
            using (Client c = new Client(AsynchronousSocketListener.modemPort))
            {
                c.Expect(null, "Enter password: ");
                c.Expect("guess\r\n", "Access denied\nEnter password: ");
                c.Expect(ModemLogic.password + "\r\n", "Login OK\n");
                c.Expect("AT\r\n", "OK\n");
                c.Expect("AT+CGMM\r\n", "E1550\nOK\n");
                c.Expect("AT+NONE\r\n", "ERROR\n");
                c.Expect("AT^CPBR=1,2\r\n", "^CPBR: 1,\"0565\"");
                c.Expect(null, "^CPBR: 2,\"5347223899610902\"");
            }
            Program.IsLogF = false;
            Assert.Contains("127.0.0.1: AT+CGMM", Program.logf);
        }

        [Fact]
        public void Sixth_wrong_password_closes()
        {
            using (Client c = new Client(AsynchronousSocketListener.modemPort))
            {
                for (int i = 0; i < 5; i++) c.Expect("guess\n", "Access denied\nEnter password: ");
                c.Expect("guess\n", "Access denied\nEnter password: To many logins");
                Assert.True(c.Closed());
            }
        }
    }
}
