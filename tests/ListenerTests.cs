using nec_code;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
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

        [Fact]
        public void Client_that_resets_before_its_accept_is_dropped()
        {
            using (Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            using (Socket reset = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                listener.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                listener.Listen(1);
                reset.LingerState = new LingerOption(true, 0);
                reset.Connect(listener.LocalEndPoint);
                reset.Close();
                Thread.Sleep(200);
                // an exception on the pool thread would end the whole process
                listener.BeginAccept(new AsyncCallback(AsynchronousSocketListener.AcceptCallback), listener);
                Thread.Sleep(500);
            }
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
