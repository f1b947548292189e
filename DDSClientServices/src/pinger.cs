//-----------------------------------------------------------------------------
// ICMP Class
//-----------------------------------------------------------------------------
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Runtime.InteropServices;

namespace DDSClientServices
{
    /// <summary>
    /// Holds ICMP helpers: a ping through the framework's Ping class, plus static routines that lay
    /// out an echo packet and compute its checksum by hand.
    /// </summary>
    public class Pinger
    {
        private const int SOCKET_ERROR = -1;
        /// <summary>
        /// ICMP type 8 is an echo request, and 10060 is the Winsock timed-out error code.
        /// </summary>
        private const int ICMP_ECHO = 8;
        private const int WSAETIMEDOUT = 10060;

        public Pinger()
        {
        }
        
        /// <summary>
        /// Returns the round-trip time in milliseconds. It returns -1 if the reply status is not
        /// Success or if any exception is raised, so callers cannot tell an unreachable host from a
        /// failed send.
        /// </summary>
        public static int PingHost2(string host)
        {
            int iRet = -1;

            try
            {
                Ping pingSender = new Ping();
                PingOptions options = new PingOptions();
                // A 32-byte ASCII payload is sent with a 3000 ms timeout.
                string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                byte[] buffer = Encoding.ASCII.GetBytes(data);
                int timeout = 3000;
                PingReply reply = pingSender.Send(host, timeout, buffer, options);
                if (reply.Status == IPStatus.Success)
                {
                    iRet = Convert.ToInt32(reply.RoundtripTime);
                }
            }
            catch (SocketException se)
            {
                // Always ignore failures like IcmpInvalid (0x80005000)
                int iErrorCode = se.ErrorCode;
            }
            catch (Exception)
            {
                ;
            }

            return (iRet);
        }

        //Create Echo Packet
        public static int Serialize(IcmpPacket packet, byte [] Buffer, int PacketSize, int PingData)
        {
            // Writes the 8-byte header (type, code, checksum, identifier and sequence, in that
            // order), then PingData bytes of Data. Multi-byte fields go through BitConverter, so
            // they take the machine's byte order. Returns the byte count, or -1 when it differs
            // from PacketSize; for example, PingData 32 needs PacketSize 40. Buffer must be large
            // enough for all the bytes, or Array.Copy throws.
            int iRet = 0;
            int Offset = 0;

            byte[] b_type = new byte[1] {packet.Type};
            byte[] b_code = new byte[1] {packet.SubCode};
            byte[] b_cksum = BitConverter.GetBytes(packet.CheckSum);
            byte[] b_id = BitConverter.GetBytes(packet.Identifier);
            byte[] b_seq = BitConverter.GetBytes(packet.SequenceNumber);
    
            Array.Copy(b_type, 0, Buffer, Offset, b_type.Length);
            Offset += b_type.Length;
    
            Array.Copy(b_code, 0, Buffer, Offset, b_code.Length);
            Offset += b_code.Length;

            Array.Copy(b_cksum, 0, Buffer, Offset, b_cksum.Length);
            Offset += b_cksum.Length;
        
            Array.Copy(b_id, 0, Buffer, Offset, b_id.Length);
            Offset += b_id.Length;
    
            Array.Copy(b_seq, 0, Buffer, Offset, b_seq.Length);
            Offset += b_seq.Length;

            Array.Copy(packet.Data, 0, Buffer, Offset, PingData);
            Offset += PingData;

            if (Offset != PacketSize)
            {
                iRet = -1;
                return (iRet);
            }

            iRet = Offset;
            return (iRet);
        }

        //One's complement checksum
        public static ushort checksum(ushort[] buffer, int size)
        {
            // Adds size 16-bit words, folds the carries back into the low 16 bits, then
            // complements the result. For example, 0xFFFF plus 0x0002 gives 0x10001, folding gives
            // 0x0002, and the result is 0xFFFD.
            int cksum = 0;
            int j = 0;

            //Sum all the words together
            while (size > 0)
            {
                int tmp = buffer[j];
                cksum += Convert.ToInt32(buffer[j]);
                ++j;
                --size;
            }

            cksum = (cksum >> 16) + (cksum & 0xffff);
            cksum += (cksum >> 16);

            return (ushort)(~cksum);
        }

    }

    /// <summary>
    /// The fields follow the ICMP echo header in the order Serialize writes them. Data must hold at
    /// least the PingData bytes passed to Serialize.
    /// </summary>
    public class IcmpPacket
    {
        public byte Type;           //ICMP packet type
        public byte SubCode;        //Sub code
        public ushort CheckSum;     //One's complement checksum of struct
        public ushort Identifier;   //Identifier
        public ushort SequenceNumber;   //sequence number
        
        //This is optional to send e.g. ping
        public byte[] Data;         //Remaining data
    }

    /// <summary>
    /// Declares the Kernel32 high-resolution timer calls. One gives the counter's current value and
    /// the other its ticks per second; each returns its value through the ref argument and returns
    /// false on failure.
    /// </summary>
    internal class Win32
    {
        #region External Functions
        [DllImport("Kernel32.dll")]
        public static extern bool QueryPerformanceCounter(ref Int64 liFreq);

        [DllImport("Kernel32.dll")]
        public static extern bool QueryPerformanceFrequency(ref Int64 liFreq);
        #endregion
    }

}
