using System;
using System.Net.Sockets;
using System.Text;
using Xunit;

// the services listen on fixed ports: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nec_Boss.Tests
{
    // both services, as the window starts them, for one test class
    public class Listening : IDisposable
    {
        public Listening()
        {
            Logic.Init();
            AsynchronousSocketListener.StartListening();
            Assert.True(Program.listening);
        }

        public void Dispose()
        {
            AsynchronousSocketListener.StopListening();
        }
    }

    // a TCP connection to 127.0.0.1
    public class Client : IDisposable
    {
        public Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        string text = "";

        public Client(int port)
        {
            socket.ReceiveTimeout = 3000;
            socket.Connect("127.0.0.1", port);
        }

        // sends data, returns the next count bytes
        public byte[] Exchange(byte[] data, int count)
        {
            socket.Send(data);
            byte[] res = new byte[count];
            for (int got = 0; got < count;)
            {
                int n = socket.Receive(res, got, count - got, SocketFlags.None);
                if (n == 0) break;
                got += n;
            }
            return res;
        }

        // sends line, then asserts that expected comes back
        public void Expect(string line, string expected)
        {
            if (line != null) socket.Send(Encoding.ASCII.GetBytes(line));
            byte[] buff = new byte[4096];
            while (!text.Contains(expected))
            {
                int n = socket.Receive(buff);
                if (n == 0) break;
                text += Encoding.ASCII.GetString(buff, 0, n);
            }
            Assert.Contains(expected, text);
            text = text.Substring(text.IndexOf(expected) + expected.Length);
        }

        // true when the server has closed the connection
        public bool Closed()
        {
            try
            {
                return socket.Receive(new byte[1]) == 0;
            }
            catch (SocketException e)
            {
                return e.SocketErrorCode == SocketError.ConnectionReset;
            }
        }

        // waits for the server to close its side, so that it no longer counts this connection
        public void Dispose()
        {
            try
            {
                socket.Shutdown(SocketShutdown.Send);
                while (socket.Receive(new byte[1024]) > 0) { }
            }
            catch (SocketException) { }
            socket.Close();
        }
    }
}
