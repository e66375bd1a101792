using System.Linq;
using Xunit;

namespace Nec_Boss.Tests
{
    // NEC 78K0 flash-programming service on port 7878
    public class BossTests : IClassFixture<Listening>
    {
        static byte[] Ack = { 0x02, 0x01, 0x06, 0xF9, 0x03 };

        // start (01 command, 02 data), LEN, data, SUM, ETX
        static byte[] Frame(byte start, params byte[] data)
        {
            byte[] res = new byte[data.Length + 4];
            res[0] = start;
            res[1] = (byte)data.Length;
            data.CopyTo(res, 2);
            for (int i = 1; i < data.Length + 2; i++) res[data.Length + 2] -= res[i];
            res[data.Length + 3] = 0x03;
            return res;
        }

        [Fact]
        public void Status_signature_and_protected_commands()
        {
            using (Client c = new Client(AsynchronousSocketListener.necPort))
            {
                Assert.Equal(Ack, c.Exchange(new byte[] { 0x01, 0x01, 0x70, 0x8F, 0x03 }, 5));
                Assert.Equal(new byte[] { 0x02, 0x13, 0x10, 0x7F, 0x04, 0x7C, 0x7F, 0x7F, 0x80, 0xC4, 0x37, 0x38, 0x46, 0xB0, 0xB5, 0xB0, 0xB0, 0x20, 0x20, 0x01, 0x03, 0xDE, 0x03 },
                    c.Exchange(Frame(0x01, 0xC0), 23));
                // chip erase
                Assert.Equal(new byte[] { 0x02, 0x01, 0x10, 0xEF, 0x03 }, c.Exchange(Frame(0x01, 0x20), 5));
                Assert.Equal(Ack, c.Exchange(Frame(0x01, 0x70), 5));
            }
        }

        [Fact]
        public void Checksum_of_a_block()
        {
            Logic.Init();
            Assert.Equal(Enumerable.Repeat((byte)0xFF, 16384), Logic.nec_memory);
            for (int i = 0; i < 1024; i++) Logic.nec_memory[1024 + i] = (byte)i;
            using (Client c = new Client(AsynchronousSocketListener.necPort))
            {
                // blank 000000H-000400H: 0 - 1024 * FFH = 0400H
                Assert.Equal(Ack.Concat(new byte[] { 0x02, 0x02, 0x04, 0x00, 0xFA, 0x03 }), c.Exchange(Frame(0x01, 0xB0, 0, 0, 0, 0, 0x04, 0), 11));
                // 000400H-000800H, 00H..FFH four times: 0 - 4 * 7F80H = 0200H
                Assert.Equal(Ack.Concat(new byte[] { 0x02, 0x02, 0x02, 0x00, 0xFC, 0x03 }), c.Exchange(Frame(0x01, 0xB0, 0, 0x04, 0, 0, 0x08, 0), 11));
            }
        }

        [Fact]
        public void Verify_compares_each_byte()
        {
            byte[] data = new byte[16];
            for (int i = 0; i < 16; i++) Logic.nec_memory[0x100 + i] = data[i] = (byte)(0x30 + i);
            using (Client c = new Client(AsynchronousSocketListener.necPort))
            {
                Assert.Equal(Ack, c.Exchange(Frame(0x01, 0x13, 0, 1, 0, 0, 1, 0x0F), 5));
                Assert.Equal(new byte[] { 0x02, 0x02, 0x06, 0x06, 0xF2, 0x03 }, c.Exchange(Frame(0x02, data), 6));
                data[15] = 0;
                Assert.Equal(Ack, c.Exchange(Frame(0x01, 0x13, 0, 1, 0, 0, 1, 0x0F), 5));
                Assert.Equal(new byte[] { 0x02, 0x02, 0x06, 0x0F, 0xE9, 0x03 }, c.Exchange(Frame(0x02, data), 6));
            }
        }

        [Fact]
        public void Bad_frames_answer_their_error_and_close()
        {
            byte[] badSum = Frame(0x01, 0x70);
            badSum[3]++;
            byte[] noEtx = Frame(0x01, 0x70);
            noEtx[4] = 0x00;
            // checksum error, NAK, parameter error for a data frame with no verify before it
            Assert.Equal(new byte[] { 0x02, 0x01, 0x07, 0xF8, 0x03 }, Answer(badSum));
            Assert.Equal(new byte[] { 0x02, 0x01, 0x15, 0xEA, 0x03 }, Answer(noEtx));
            Assert.Equal(new byte[] { 0x02, 0x01, 0x05, 0xFA, 0x03 }, Answer(Frame(0x02, 0x00)));
        }

        static byte[] Answer(byte[] frame)
        {
            using (Client c = new Client(AsynchronousSocketListener.necPort))
            {
                byte[] res = c.Exchange(frame, 5);
                Assert.True(c.Closed());
                return res;
            }
        }
    }
}
