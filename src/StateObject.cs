using System.Net.Sockets;

namespace Nec_Boss
{
    // State of one client connection
    public class StateObject
    {
        public Socket workSocket = null;
        public const int BufferSize = 1024;
        public byte[] buffer = new byte[BufferSize];
        public string myIP = "";
        // NEC protocol
        public bool WaitData = false;
        public byte nextCMD = 0;
        public int begAdr = 0;
        public int endAdr = 0;
        // modem
        public bool IsLogin = false;
        public int LoginCount = 0;
        public int talk_count = 0;
    }
}
