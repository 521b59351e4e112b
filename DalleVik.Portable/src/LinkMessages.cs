/*
 * Supplies fixed command strings and builds reflash data packets as text. Each property returns
 * space-separated two-digit hex bytes. FormatReflashPacketRequest joins four parts with single
 * spaces: the reflash header, a length, an address from FormatAddress, and the chunk converted by
 * LinkDecoder.Bin2Hex. The footer goes last. Callers pass a counter, so consecutive counters give
 * addresses 512 bytes apart.
 */
using System;
using DalleVik.Portable.BluetoothLink;

namespace DalleVik.Portable
{
    public static class LinkMessages
    {
        public static string RequestVersion
        {
            get { return "B0 5F 03 F9 00 00 00 EB"; }
        }

        public static string RequestModuleID
        {
            get { return "B0 5E 03 F9 00 00 00 EB"; }
        }

        public static string RequestTroubleCodeEngineController
        {
            get { return "B0 31 03 00 FE CB 00 EB"; }
        }
        
        public static string RequestTroubleCodePowerSteering
        {
            get { return "B0 31 03 13 FE CB 00 EB"; }
        }
        
        public static string RequestTroubleCodeInstrumentCluster
        {
            get { return "B0 31 03 17 FE CB 00 EB"; }
        }

        public static string RequestEcuIdEngineController
        {
            get { return "B0 31 03 00 FE DA 00 EB"; }
        }

        public static string RequestEcuIdPowerSteering
        {
            get { return "B0 31 03 13 FE DA 00 EB"; }
        }

        public static string RequestEcuIdInstrumentCluster
        {
            get { return "B0 31 03 17 FE DA 00 EB"; }
        }

        /// <summary>
        /// Enters programming mode. Request.
        /// </summary>
        public static string RequestEnterProgrammingMode
        {
            get { return "B0 5F 03 F9 02 00 00 EB"; }
        }

        /// <summary>
        /// Each Confirm string matches its Request string except in the second byte.
        /// </summary>
        public static string ConfirmEnterProgrammingMode
        {
            get { return "B0 6F 03 F9 02 00 00 EB"; }
        }

        /// <summary>
        /// Exits programming mode. Request.
        /// </summary>
        public static string RequestExitProgrammingMode
        {
            get { return "B0 5F 03 F9 03 00 00 EB"; }
        }

        public static string ConfirmExitProgrammingMode
        {
            get { return "B0 6F 03 F9 03 00 00 EB"; }
        }

        public static string ReflashPacketHeader
        {
            get { return "B0 F0 00 F9"; }
        }

        public static string ReflashPacketFooter
        {
            get { return "00 EB"; }
        }

        public static string ReflashPacketSuccess
        {
            get { return "B0 F1 04 F9 00 00 00 00 EB"; }
        }


        // 
        // The format is: ReflashPacketHeader   PACKET LENGTH    ADDRESS   DATA   ReflashPacketFooter
        // 4 bytes                              2 bytes          4 bytes   n      2 bytes
        public static string FormatReflashPacketRequest(byte[] chunk, int counter)
        {
            // Length of the packet + 7
            string header = LinkMessages.ReflashPacketHeader;
            // Adds 7 to the chunk length and formats it as four lowercase hex digits, so a
            // 512-byte chunk gives 519, which is 0207. A null chunk throws here.
            string length = (chunk.Length + 7).ToString("x4");
            char[] lengthChars = length.ToCharArray();
            // Splits the four digits into two space-separated bytes, so 0207 becomes 02 07,
            // matching the spacing of the fixed strings.
            string formattedLength = String.Format("{0}{1} {2}{3}", 
                                                    lengthChars[0],
                                                    lengthChars[1],
                                                    lengthChars[2],
                                                    lengthChars[3]);
            // The address depends only on counter, not on the chunk size, so chunks are placed 512
            // bytes apart whatever their actual length.
            string address = FormatAddress(counter);
            string footer = ReflashPacketFooter;
            string formattedData = LinkDecoder.Bin2Hex(chunk);
            // For a 512-byte chunk at counter 3, the result starts B0 F0 00 F9 02 07 00 00 06 00,
            // followed by the chunk data and then 00 EB.
            string retVal = String.Format("{0} {1} {2} {3} {4}", header, 
                                                                 formattedLength, 
                                                                 address, 
                                                                 formattedData, 
                                                                 footer);
            return retVal;
        }

        /// <summary>
        /// Size of chunks is 512. counter * 512 to get address
        /// </summary>
        /// <param name="counter"></param>
        private static string FormatAddress(int counter)
        {
            // Counter 3 gives 0x600, which is 1536. The product is not checked for int overflow.
            int address = 0x200 * counter;
            string hexString = address.ToString("x8");            
            char[] hexChars = hexString.ToCharArray();
            // Pads to eight lowercase digits and groups them in pairs with the most significant
            // byte first, so 0x600 becomes 00 00 06 00.
            string retVal = String.Format("{0}{1} {2}{3} {4}{5} {6}{7}", 
                                           hexChars[0],
                                           hexChars[1],
                                           hexChars[2],
                                           hexChars[3],
                                           hexChars[4],
                                           hexChars[5],
                                           hexChars[6],
                                           hexChars[7]);
            return retVal;
        }

    }
}
