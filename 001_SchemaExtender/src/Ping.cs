/*
 * Tests whether a host can be reached. ProbePort tries a TCP connection to one port, and PingHost
 * sends ICMP echo requests over a raw socket, printing each reply and summary statistics to the
 * console. PingHost fills an IcmpPacket, lays it out as bytes with Serialize, runs CheckSum over
 * those bytes read as 16-bit words, stores the result in the packet and serializes it again into
 * the buffer that is sent. Both methods resolve the host with Dns.GetHostByName and use only its
 * first address. Each ping attempt opens its own socket, waits for a matching echo reply and
 * closes the socket.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;


namespace NetworkUtils
{
    class Ping
    {
        /////////////////////////////////////////
        /// 
        /// Socket specific Consts
        /// 
        /////////////////////////////////////////

        const int SOCKET_ERROR = -1;

        /////////////////////////////////////////
        /// 
        /// Ping Consts, Structs etc
        /// 
        /////////////////////////////////////////
        const int ICMP_ECHO = 8;

        /// <summary>
        /// Mirrors the 8-byte ICMP echo header followed by the payload; Serialize copies the fields
        /// one by one in this order rather than relying on memory layout.
        /// </summary>
        public class IcmpPacket
        {
            public byte Type;         // type of message
            public byte SubCode;      // type of sub code
            public UInt16 CheckSum;   // ones complement checksum of struct
            public UInt16 Identifier; // identifier
            public UInt16 SequenceNumber; // sequence number
            public byte[] Data;       // data
        }

        /////////////////////////////////////////
        ///
        /// Tcp Port Reachability 
        ///
        ////////////////////////////////////////

        public bool ProbePort(string host, int port)
        {
            // True only when Connect succeeds; any connect failure gives false, while a failed
            // name lookup above the try is not caught here and reaches the caller.
            bool rtn = false;
            IPHostEntry Server = Dns.GetHostByName(host);
            IPEndPoint ipEndPoint = new IPEndPoint(Server.AddressList[0], port);
            EndPoint endPoint = ipEndPoint;
            Socket tcpSocket =
                new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                tcpSocket.Connect(endPoint);
                Console.WriteLine("Connected to " + host + ":" + port);
                rtn = true;
            }
            catch
            {
                Console.WriteLine("Connected failed to " + host + ":" + port);
                rtn = false;
            }
            finally { tcpSocket.Close(); Console.WriteLine("Disconnected."); }
            return rtn;
        }


        /////////////////////////////////////////
        ///
        /// Ping Functionality 
        ///
        ////////////////////////////////////////

        /// <summary>
        /// The form 002 and 003 call: count, payload bytes and timeout in another order, and a
        /// flag that every caller passes as false.
        /// </summary>
        public bool PingHost(string strPingHost, UInt32 lngPingCount, int iPingBytes, UInt32 lngPingTimeout, bool blnUnused)
        {
            // Reorders the arguments for the four-parameter overload and does not pass the flag
            // on.
            return PingHost(strPingHost, iPingBytes, lngPingCount, lngPingTimeout);
        }

        public bool PingHost(string strPingHost, int iPingBytes, UInt32 lngPingCount, UInt32 lngPingTimeout)
        {
            // Becomes true once at least one reply is accepted, so a single success among many
            // losses still returns true.
            bool rtn = false;
            IPHostEntry Server;
            try
            {
                Server = Dns.GetHostByName(strPingHost);
            }
            catch (Exception)
            {
                Console.WriteLine("Unkown host {0}", strPingHost);
                return rtn;
            }
            IPEndPoint ipEndPoint = new IPEndPoint(Server.AddressList[0], 0);
            EndPoint endPoint = ipEndPoint;
            int dwStart = 0, dwStop = 0, dwTime = 0;
            UInt32 dwAttempts = 0;
            bool blnRepeatForever = false;

            /////////////////////////////////////////
            /// 
            /// Forwards the packet from this IP endpoint
            /// 
            /////////////////////////////////////////
            Server = Dns.GetHostByName(Dns.GetHostName());
            // endOrgin is only a starting value; each ReceiveFrom replaces it with the sender of
            // the packet just read, which the reply filter then checks.
            IPEndPoint ipOrgin = new IPEndPoint(Server.AddressList[0], 0);
            EndPoint endOrgin = ipOrgin;

            /////////////////////////////////////////
            /// 
            /// Packet building
            /// 
            /////////////////////////////////////////
            int PacketSize = 0;
            IcmpPacket icmpPacket = new IcmpPacket();
            icmpPacket.Type = ICMP_ECHO;
            icmpPacket.SubCode = 0;
            icmpPacket.CheckSum = 0;
            icmpPacket.Identifier = 45;
            icmpPacket.SequenceNumber = 0;
            // The payload is iPingBytes copies of '#'; with 32 bytes, PacketSize becomes 32 plus
            // the 8-byte header, that is 40.
            icmpPacket.Data = new byte[iPingBytes];
            for (int i = 0; i < iPingBytes; i++)
            {
                icmpPacket.Data[i] = (byte)'#';
            }
            PacketSize = iPingBytes + 8;
            // An odd packet gets a zero byte after it, so the checksum's last word is whole.
            byte[] icmp_pkt_buffer = new byte[PacketSize + PacketSize % 2];
            int Index = 0;
            // Serialize returns SOCKET_ERROR when the bytes it writes do not add up to PacketSize.
            Index = Serialize(icmpPacket, icmp_pkt_buffer, PacketSize, iPingBytes);

            if (Index == SOCKET_ERROR)
            {
                Console.WriteLine("Error in Making Packet");
                return rtn;
            }

            /////////////////////////////////////////
            /// 
            /// Generates the checksum of the packet
            /// Then checksums it
            /// 
            /////////////////////////////////////////

            UInt16[] icmp_pkt_words = new UInt16[System.Convert.ToInt32(System.Math.Ceiling(System.Convert.ToDouble(Index) / 2))];
            int i_icmp_pkt_words = 0;
            for (int i = 0; i < (icmp_pkt_words.Length); i++)
            {
                // Words are read in the same machine byte order that Serialize wrote them in, and
                // the checksum is written back the same way.
                icmp_pkt_words[i] = System.BitConverter.ToUInt16(icmp_pkt_buffer, i_icmp_pkt_words);
                i_icmp_pkt_words += 2;
            }

            icmpPacket.CheckSum = CheckSum(icmp_pkt_words);

            // Serialized again with the checksum now set; this buffer has no pad byte because only
            // PacketSize bytes are sent.
            byte[] send_buffer = new byte[PacketSize];
            Index = Serialize(icmpPacket, send_buffer, PacketSize, iPingBytes);

            if (Index == SOCKET_ERROR)
            {
                Console.WriteLine("Error in Making Packet");
                return rtn;
            }

            Console.WriteLine("\nPinging {0} [{1}] with {2} bytes of data:\n", strPingHost, ipEndPoint.Address.ToString(), iPingBytes);

            // A count of 0 sets blnRepeatForever, which keeps the loop condition true, so pings
            // repeat until the process stops.
            if (lngPingCount == 0)
                blnRepeatForever = true;

            // ping statistics
            long dblPing = 0, dblRecv = 0, dblTotTime = 0;
            int dblMin = System.Int32.MaxValue, dblMax = System.Int32.MinValue;


            do
            {
                bool blnRecvSuccess = false;

                // A new raw socket for each attempt, closed at the end of the loop body, so no
                // reply from one attempt is read by the next.
                Socket icmpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
                /////////////////////////////////////////
                ///
                /// Ping Timeout set
                /// 
                /////////////////////////////////////////
                icmpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, (int)lngPingTimeout);   //Timeout milli-seconds
                icmpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, (int)lngPingTimeout);

                byte[] recv_buffer = new byte[65535];


                dwStart = Environment.TickCount;
                dblPing++;

                ///////////////////////////////////////////
                /// 
                /// Sends the packet out to its destination 
                ///   using the endpoint
                ///   
                //////////////////////////////////////////
                Index = icmpSocket.SendTo(send_buffer, PacketSize, SocketFlags.None, endPoint);

                if (Index == SOCKET_ERROR)
                {
                    Console.WriteLine("Socket Error cannot Send Packet");
                }

                //////////////////////////////////////////
                /// 
                /// Recieves the packets bit
                ///   
                //////////////////////////////////////////
                int Received = 0;

                while (blnRecvSuccess == false)
                {
                    try
                    {
                        // A timeout surfaces as an exception, caught below and counted as a lost
                        // ping.
                        Received = icmpSocket.ReceiveFrom(recv_buffer, recv_buffer.Length, SocketFlags.None, ref endOrgin);
                    }
                    catch
                    {
                        Console.WriteLine("Request timed out. \n");
                        blnRecvSuccess = false;
                        break;
                    }

                    if (Received == SOCKET_ERROR)
                    {
                        Console.WriteLine("Host not Responding");
                        blnRecvSuccess = false;
                        break;
                    }
                    else if (Received > 0)
                    {
                        // Only an echo reply (type 0) from the pinged host that carries this
                        // ping's identifier counts; any other ICMP packet is passed over.
                        int ipHeader = (recv_buffer[0] & 0x0F) * 4;
                        if (recv_buffer[ipHeader] != 0 || System.BitConverter.ToUInt16(recv_buffer, ipHeader + 4) != icmpPacket.Identifier
                            || !((IPEndPoint)endOrgin).Address.Equals(ipEndPoint.Address))
                            continue;
                        blnRecvSuccess = true;
                        // Elapsed ms from TickCount. A packet arriving later than lngPingTimeout
                        // counts as a timeout even though data was received, unless the timeout
                        // is 0 (none).
                        dwStop = Environment.TickCount - dwStart;
                        if (lngPingTimeout > 0 && dwStop > lngPingTimeout)
                        {
                            Console.WriteLine("Request timed out.");
                            blnRecvSuccess = false;
                            break;
                        }
                        else if (dwStop < 10)
                        {
                            // Received - 28 removes a 20-byte IP header and the 8-byte ICMP
                            // header, leaving the echoed payload size.
                            Console.WriteLine("Reply from {0}: bytes: {1} time:<10ms", ipEndPoint.Address.ToString(), Received - 28);
                        }
                        else
                        {
                            Console.WriteLine("Reply from {0}: bytes: {1} time: {2}ms", ipEndPoint.Address.ToString(), Received - 28, dwStop);
                        }
                        break;
                    }
                }

                if (blnRecvSuccess == true)
                {
                    dblRecv++;
                    dblTotTime += dwStop;
                    if (dwStop > dblMax)
                        dblMax = dwStop;
                    if (dwStop < dblMin)
                        dblMin = dwStop;
                    rtn = true;
                }

                // This value drives the loop.
                dwAttempts++;

                // The one-second pause follows only a successful reply when another attempt will
                // run; after a timeout the next ping goes out at once.
                if (blnRecvSuccess == true && (blnRepeatForever || dwAttempts < lngPingCount))
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(1000));
                }
                try
                {
                    icmpSocket.Shutdown(SocketShutdown.Both);
                    icmpSocket.Close();
                }
                catch (ThreadInterruptedException)
                {
                }
            }
            while (blnRepeatForever || dwAttempts < lngPingCount);

            Console.WriteLine("\nPing statistics for {0}", ipEndPoint.Address.ToString());
            // Loss is computed in double: 4 sent and 3 received print 25. The guard above only
            // covers a count of zero sent.
            if (dblPing == 0)
                Console.WriteLine("    Packets: Sent = {0}, Received = {1}, Lost = {2} ({3}% loss),",
                          dblPing, dblRecv, dblPing - dblRecv, 0);
            else
                Console.WriteLine("    Packets: Sent = {0}, Received = {1}, Lost = {2} ({3}% loss),",
                          dblPing, dblRecv, dblPing - dblRecv, (((double)(dblPing - dblRecv) / dblPing) * 100));

            Console.WriteLine("Approximate round trip times in milli-seconds:");
            if (dblRecv == 0)
                Console.WriteLine("    Minimum = {0}ms, Maximum =  {1}ms, Average =  {2}ms", 0, 0, 0);
            else
                Console.WriteLine("    Minimum = {0}ms, Maximum =  {1}ms, Average =  {2}ms", dblMin, dblMax, dblTotTime / dblRecv);

            return rtn;
        }

        /////////////////////////////////////////
        /// Function: Serialize()
        ///
        /// Description:
        ///   This function packages the ICMP header and user data into
        ///   a buffer in preparation for transmission
        /////////////////////////////////////////

        public static int Serialize(
            IcmpPacket ThisPacket,
            byte[] Buffer,
            int PacketSize,
            int PingData)
        {
            // Header layout: type at offset 0, subcode at 1, checksum at 2-3, identifier at 4-5,
            // sequence at 6-7, then PingData payload bytes.
            int cbReturn = 0;
            // serialize the struct into the array
            int Index = 0;

            byte[] Type = new byte[1];
            Type[0] = ThisPacket.Type;

            byte[] SubCode = new byte[1];
            SubCode[0] = ThisPacket.SubCode;

            // BitConverter produces the machine's byte order, which PingHost matches when it reads
            // words back for the checksum and when it checks the reply identifier.
            byte[] CheckSum = System.BitConverter.GetBytes(ThisPacket.CheckSum);
            byte[] Identifier = System.BitConverter.GetBytes(ThisPacket.Identifier);
            byte[] SequenceNumber = System.BitConverter.GetBytes(ThisPacket.SequenceNumber);

            System.Array.Copy(Type, 0, Buffer, Index, Type.Length);
            Index += Type.Length;

            System.Array.Copy(SubCode, 0, Buffer, Index, SubCode.Length);
            Index += SubCode.Length;

            System.Array.Copy(CheckSum, 0, Buffer, Index, CheckSum.Length);
            Index += CheckSum.Length;

            System.Array.Copy(Identifier, 0, Buffer, Index, Identifier.Length);
            Index += Identifier.Length;

            System.Array.Copy(SequenceNumber, 0, Buffer, Index, SequenceNumber.Length);
            Index += SequenceNumber.Length;

            System.Array.Copy(ThisPacket.Data, 0, Buffer, Index, PingData);
            Index += PingData;

            // PacketSize must equal 8 plus PingData; otherwise the caller gets SOCKET_ERROR and
            // sends nothing.
            if (Index != PacketSize)
            {
                cbReturn = SOCKET_ERROR;
                return cbReturn;
            }

            cbReturn = Index;
            return cbReturn;
        }


        /////////////////////////////////////////
        /// Function: Checksum()
        ///
        /// Description:
        ///    This function calculates the 16-bit one's complement of the
        ///    one's complement sum of the ICMP message (starting with the
        ///    ICMP Type). The 'BufferToChecksum' parameter is an array of
        ///    type USHORT(Unsigned 16 bit) that contains the ICMP message for
        ///    which the Checksum is to be calculated.
        /////////////////////////////////////////

        public static UInt16 CheckSum(UInt16[] BufferToChecksum)
        {
            // Sums all words in an int and then folds the carries back into 16 bits.
            int Sum = 0;

            for (UInt32 Index = 0; Index < BufferToChecksum.Length; Index++)
            {
                Sum += System.Convert.ToInt32(BufferToChecksum[Index]);
            }

            // The fold runs twice, because the first fold can itself carry: 0xFFFF + 0x0002 =
            // 0x10001 folds to 0x0002, the second fold adds 0, and the complement is 0xFFFD.
            Sum = (Sum >> 16) + (Sum & 0xffff);
            Sum += (Sum >> 16);
            return (UInt16)~Sum;
        }
    }
}
