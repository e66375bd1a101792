using nec_code;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace Nec_Boss.Tests
{
    public class ClientsPerIPTests : IClassFixture<Listening>
    {
        [Fact]
        public void Second_connection_from_one_IP_is_closed()
        {
            Assert.Equal(1, Program.clientsPerIP);
            using (Client modem = new Client(AsynchronousSocketListener.modemPort))
            {
                modem.Expect(null, "Enter password: ");
                using (Client nec = new Client(AsynchronousSocketListener.necPort))
                    Assert.True(nec.Closed());
                Assert.Contains("127.0.0.1 refused", Program.log);
                modem.Expect("guess\n", "Access denied");
            }
            using (Client again = new Client(AsynchronousSocketListener.modemPort))
                again.Expect(null, "Enter password: ");
        }
    }

    public class WindowTests
    {
        [Fact]
        public void Start_and_Stop_button()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                Button start = (Button)form.Controls["buttonStart"];
                start.PerformClick();
                Assert.True(Program.listening);
                Assert.Equal("Listening", form.Controls["labelStatus"].Text);
                using (Client c = new Client(AsynchronousSocketListener.necPort)) { }
                start.PerformClick();
                Assert.False(Program.listening);
                Assert.Equal("Stopped", form.Controls["labelStatus"].Text);
                Assert.Throws<SocketException>(() => new Client(AsynchronousSocketListener.necPort));
            }
        }
    }
}
