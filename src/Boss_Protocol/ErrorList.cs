namespace Nec_Boss
{
    // 78K0 status codes
    public class ErrorList
    {
        public static ErrorList NormalAck = new ErrorList(0x06);
        public static ErrorList NegativeAck = new ErrorList(0x15);
        public static ErrorList ChecksumError = new ErrorList(0x07);
        public static ErrorList ParameterError = new ErrorList(0x05);
        public static ErrorList ProtectError = new ErrorList(0x10);

        public byte code;

        ErrorList(byte code)
        {
            this.code = code;
        }

        // status frame: STX, LEN=1, code, SUM, ETX
        public byte[] ToByteArray()
        {
            byte[] res = { 0x02, 0x01, code, 0x00, 0x03 };
            Logic.GetCRC(ref res);
            return res;
        }
    }
}
