/*
 * Emulates the target side of a serial flash-programming protocol over a socket, answering from a
 * memory image that Init loads. Process is the entry point for each received frame. It checks the
 * end byte, the length and the checksum, then sends command frames (start byte 0x01) to a handler
 * by command code. Data frames (start byte 0x02) are checked against a command left pending in the
 * StateObject. A 0x13 command stores an address range and sets WaitData, so the next frame must be
 * a data frame whose bytes are compared with the image. None of the handled commands change the
 * image.
 */
using Nec_Boss.Properties;

namespace Nec_Boss
{
    public static class Logic
    {
        /// <summary>
        /// Memory image that every checksum and compare reads. It stays null until Init runs, so
        /// Init must come before Process.
        /// </summary>
        public static byte[] nec_memory = null;

        /// <summary>
        /// Fixed reply frames already hold their checksum and end byte, so they are sent as they
        /// are, without GetCRC.
        /// </summary>
        static byte[] silicon_pkt = 
        {0x02,0x13,0x10,0x7F,0x04,0x7C,0x7F,0x7F,0x80,0xC4,0x37,0x38,0x46,0xB0,0xB5,0xB0,0xB0,0x20,0x20,0x01,0x03,0xDE,0x3};
        static byte[] version_pkt = { 0x02, 0x06, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0xF9, 0x03 };
        /// <summary>
        /// Worked check: the length is 2, 0x02 + 0x06 + 0x06 = 0x0E, and 0 - 0x0E = 0xF2, which is
        /// the byte before the end byte.
        /// </summary>
        static byte[] verifyOK = { 0x02, 0x02, 0x06, 0x06, 0xF2, 0x03 };
        static byte[] verifyFail = { 0x02, 0x02, 0x06, 0x0F, 0xE9, 0x03 };

        public static void Init()
        {
            nec_memory = Resources._78K0_KC2_L_Tutorial_Basic_Operation;
        }

        /// <summary>
        /// The checksum is the two's complement of the byte sum from the length byte through the
        /// last data byte. It is held in a byte, so it wraps mod 256. For version_pkt that is 0 -
        /// (0x06 + 0x01) = 0xF9, matching its byte at index 8.
        /// </summary>
        public static bool CheckCRC(StateObject state)
        {
            byte data_len = state.buffer[1];//2,DATA_LENGTH(n),[DATA(0),...DATA(n-1),]CKM
            byte crc = 0;
            for (int i = 1; i <= (data_len + 1); i++)
            {
                crc -= state.buffer[i];
            }

            if (crc != state.buffer[2 + data_len])
                return false;
            return true;
        }

        /// <summary>
        /// Uses the same sum as CheckCRC but writes the result into the checksum slot. So buff must
        /// already hold its length byte and data, and be at least data_len + 3 bytes long.
        /// </summary>
        public static void GetCRC(ref byte[] buff)
        {
            byte data_len = buff[1];//2,DATA_LENGTH(n),[DATA(0),...DATA(n-1),]CKM
            byte crc = 0;
            for (int i = 1; i <= (data_len + 1); i++)
            {
                crc -= buff[i];
            }
            buff[2 + data_len] = crc;

        }
        /// <summary>
        /// Rejects negative or reversed ranges and an end past the image length. An end equal to
        /// the image length is accepted.
        /// </summary>
        private static bool checkMemoryAdr(int startadr, int endadr)
        {
            if ((startadr < 0) || (endadr < 0))
                return false;
            if (endadr < startadr)
                return false;
            if (endadr > nec_memory.Length)
                return false;
            return true;
        }

        private static bool onVerify(StateObject state)
        {
            AsynchronousSocketListener.Send(state.workSocket, version_pkt);
            return true;
        }

        private static void onStatus(StateObject state)
        {            
            AsynchronousSocketListener.Send(state.workSocket, ErrorList.NormalAck.ToByteArray());
        }

        private static bool onSiliconSignature(StateObject state)
        {
            AsynchronousSocketListener.Send(state.workSocket, silicon_pkt);
            return true;
        }

        private static bool onVersionGet(StateObject state)
        {
            
            AsynchronousSocketListener.Send(state.workSocket, version_pkt);
            return true;
        }

        /// <summary>
        /// The frame must be at least 11 bytes: start, length, command, two 3-byte addresses,
        /// checksum and end.
        /// </summary>
        private static bool onChecksum(StateObject state, int rcv_len)
        {
            //data_len = 9
            //02(STA),09(LN),C0(COM),00(STADR1),00(STADR2),00(STADR3),01(ENDADR1),00(ENDADR2),00(ENDADR3),CKM(ckm),03(end)
            byte data_len = state.buffer[1];
            if ((data_len > rcv_len) || (rcv_len < 11))
            {
                AsynchronousSocketListener.Send(state.workSocket, ErrorList.NegativeAck.ToByteArray());
                return false;
            }
            // Addresses are 24-bit big-endian. For example, bytes 00 00 00 and 00 01 00 give start
            // 0 and end 256, so bytes 0 through 255 are summed below. An equal start and end is
            // refused.
            int startadr = (state.buffer[3] << 16) + (state.buffer[4] << 8) + state.buffer[5];
            int endadr = (state.buffer[6] << 16) + (state.buffer[7] << 8) + state.buffer[8];
            if ((startadr == endadr) || (!checkMemoryAdr(startadr, endadr)))
            {
                AsynchronousSocketListener.Send(state.workSocket, ErrorList.ParameterError.ToByteArray());
                return false;
            }

            // The acknowledgement goes out before the result frame, so the client gets two replies
            // for one command.
            AsynchronousSocketListener.Send(state.workSocket, ErrorList.NormalAck.ToByteArray());

            // The sum is kept in a 16-bit value and negated byte by byte, so it wraps mod 65536.
            // Its high and low bytes become the two data bytes of the reply.
            short crc = 0;
            for (int i = 0; i < (endadr - startadr); i++)
            {
                crc -= nec_memory[startadr + i];
            }
            // Index 4 is a placeholder that GetCRC overwrites with the frame checksum.
            byte[] res = { 0x02, 0x02, (byte)(crc>>8), (byte)crc, 0x00, 0x03}; //crc
            GetCRC(ref res);
            AsynchronousSocketListener.Send(state.workSocket, res);

            return true;
        }

        /// <summary>
        /// Frame checks run in this order: end byte, length against rcv_len, then checksum. Each
        /// failure sends its own error reply and returns false.
        /// </summary>
        public static bool Process(StateObject state, int rcv_len)
        {
            //2,DATA_LENGTH(n),[DATA(0),...DATA(n-1),]CKM
            byte data_len = state.buffer[1];
            // The end byte follows start, length, data_len data bytes and checksum, so it sits at
            // index data_len + 3.
            if (state.buffer[2 + data_len + 1] != 0x03)
            {
                AsynchronousSocketListener.Send(state.workSocket, ErrorList.NegativeAck.ToByteArray());
                return false;
            }
            // Start, length, checksum and end add 4 bytes to the data. For example, 7 data bytes
            // need at least 11 received bytes.
            if ((data_len + 4) > rcv_len)
            {
                AsynchronousSocketListener.Send(state.workSocket, ErrorList.NegativeAck.ToByteArray());
                return false;
            }
            if (CheckCRC(state) == false)
            {
                AsynchronousSocketListener.Send(state.workSocket, ErrorList.ChecksumError.ToByteArray());
                return false;
            }
            byte start = state.buffer[0];
            switch (start)
            {
                case 0x01:
                    // A command frame is refused while verify data is pending, and WaitData stays
                    // set.
                    if (state.WaitData)
                    {
                        AsynchronousSocketListener.Send(state.workSocket, ErrorList.NegativeAck.ToByteArray());
                        return false;
                    }
                    switch (state.buffer[2])
                    {
                        case 00:
                            AsynchronousSocketListener.Send(state.workSocket, ErrorList.NormalAck.ToByteArray());
                            break;
                        case 19://0x13
                            
                            // nextCMD is recorded before the length check. Whether a data frame is
                            // accepted depends only on WaitData.
                            state.nextCMD = 0x13;
                            // Seven data bytes: the command code plus two 3-byte big-endian
                            // addresses.
                            if (data_len != 0x07)//+3
                            {
                                AsynchronousSocketListener.Send(state.workSocket, ErrorList.NegativeAck.ToByteArray());
                                return false;
                            }

                            state.begAdr = (state.buffer[3] << 16) + (state.buffer[4] << 8) + state.buffer[5];
                            state.endAdr = (state.buffer[6] << 16) + (state.buffer[7] << 8) + state.buffer[8];
                            if (checkMemoryAdr(state.begAdr, state.endAdr) == false)
                            {
                                AsynchronousSocketListener.Send(state.workSocket, ErrorList.ParameterError.ToByteArray());
                                return false;
                            }

                            //ждем данные на верификацию
                            state.WaitData = true;
                            AsynchronousSocketListener.Send(state.workSocket, ErrorList.NormalAck.ToByteArray());
                            break;
                        // These codes are answered with ProtectError without looking at their
                        // data.
                        case 50://0x32
                            AsynchronousSocketListener.Send(state.workSocket, ErrorList.ProtectError.ToByteArray());
                            break;
                        case 64://0x40
                            AsynchronousSocketListener.Send(state.workSocket, ErrorList.ProtectError.ToByteArray());
                            break;
                        case 32://0x20
                            AsynchronousSocketListener.Send(state.workSocket, ErrorList.ProtectError.ToByteArray());
                            break;
                        case 34://0x22
                            AsynchronousSocketListener.Send(state.workSocket, ErrorList.ProtectError.ToByteArray());
                            break;
                        case 112://70H
                            AsynchronousSocketListener.Send(state.workSocket, ErrorList.NormalAck.ToByteArray());//STATUS
                            break;                        
                        // The signature, version and checksum codes reply with frames from the
                        // helpers. Of these, only a refused checksum request ends with false.
                        case 192://0xC0
                            onSiliconSignature(state);
                            break;
                        case 197://0xC5
                            onVersionGet(state);
                            break;
                        case 176://B0
                            if (!onChecksum(state, rcv_len)) return false;
                            break;
                        case 160://A0
                            AsynchronousSocketListener.Send(state.workSocket, ErrorList.ProtectError.ToByteArray());//SECURITY GET
                            break;
                        case 144://90 BLOCK ERASR
                            AsynchronousSocketListener.Send(state.workSocket, ErrorList.ProtectError.ToByteArray());
                            break;
                        default:
                            AsynchronousSocketListener.Send(state.workSocket, ErrorList.ParameterError.ToByteArray());
                            break;
                    }
                    break;
                case 0x02:
                    // A data frame is accepted only after a 0x13 command. WaitData is cleared
                    // before dispatch, so a refused data frame also ends the pending verify.
                    if (!state.WaitData)
                    {
                        AsynchronousSocketListener.Send(state.workSocket, ErrorList.ParameterError.ToByteArray());
                        return false;
                    }
                    state.WaitData = false;

                    switch (state.nextCMD)
                    {
                        case 19://0x13
                            // The range is inclusive: begAdr 0 and endAdr 15 allow up to 16 data
                            // bytes. Only as many bytes as were sent are compared, starting at
                            // begAdr.
                            if (data_len > ((state.endAdr - state.begAdr) + 1))
                            {
                                AsynchronousSocketListener.Send(state.workSocket, ErrorList.ParameterError.ToByteArray());
                                return false;
                            }
                            for (int i = 0; i < data_len; i++)
                            {
                                // Data bytes start at index 2, after start and length. The first
                                // mismatch sends verifyFail and returns true, because the frame
                                // itself was valid.
                                if (nec_memory[state.begAdr + i]!= state.buffer[i+2])
                                {
                                    AsynchronousSocketListener.Send(state.workSocket, verifyFail);
                                    return true;
                                }
                            }

                            AsynchronousSocketListener.Send(state.workSocket, verifyOK);
                            break;
                        default:
                            {
                                AsynchronousSocketListener.Send(state.workSocket, ErrorList.ParameterError.ToByteArray());
                                return false;
                            }
                    }
                    break;
            }
            return true;
        }

    }
}
