/*
 * Builds 8-byte WWN identifiers for switches, switch ports, LUNs, devices and hosts from index
 * numbers, converts WWNs between colon-separated hex text and byte arrays, and reads integer or
 * string values that follow an entry prefix. The main path, ssGetGeneralConfData, reads
 * SimSANs_v3.ned from the engine directory and passes each line between two marker comments to
 * ssCollectMatrixLink, which adds host-farm and device-farm fabric links to a general property
 * header. The link count and each link record are then written in place into the caller's transmit
 * buffer, and the number of bytes written is returned.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Reflection;

namespace SsMgmtAgentNamespace
{
	public partial class SsMgmtAgent : Form
	{

        /// <summary>
        /// The caller must supply an array of at least 8 bytes. switchIndex+1 is stored big-endian
        /// in bytes 5 and 6, so switch 0 gives 00 01 and switch 255 gives 01 00.
        /// </summary>
        private void ssAdjustSwitchWwn(int switchIndex, byte[] wwn)
        {
            wwn[0] = 0x60;
            wwn[1] = 0x00;
            wwn[2] = 0x51;
            wwn[3] = 0x85;
            wwn[4] = 0xa0;
            // Addition binds tighter than the shift, so this is (switchIndex + 1) >> 8, the high
            // byte of the one-based index.
            wwn[5] = (byte)(switchIndex + 1 >> 8);
            wwn[6] = (byte)(switchIndex + 1);
            wwn[7] = (byte)0x03;

        }

        /// <summary>
        /// Each index is cast to a single byte, so values above 255 wrap; for example, portIndex
        /// 256 is stored as 0.
        /// </summary>
        private void ssAdjustSwitchPortWwn(int switchIndex, int lcIndex, int portIndex, byte[] wwn)
        {
            wwn[0] = 0x10;
            wwn[1] = (byte)switchIndex;
            wwn[2] = 0x51;
            wwn[3] = 0x85;
            wwn[4] = 0xa0;
            wwn[5] = (byte)lcIndex;
            wwn[6] = (byte)portIndex;
            wwn[7] = (byte)0x03;
        }
        /// <summary>
        /// deviceIndex is truncated to one byte, while lunIndex+1 fills bytes 5 and 6 as a
        /// big-endian 16-bit number; lunIndex 0 gives 00 01.
        /// </summary>
        private void ssAdjustLunWwn(int deviceIndex, int lunIndex, byte[] wwn)
        {
            wwn[0] = 0x90;
            wwn[1] = (byte)deviceIndex;
            wwn[2] = 0x51;
            wwn[3] = 0x85;
            wwn[4] = 0xa0;
            wwn[5] = (byte)(lunIndex + 1 >> 8);
            wwn[6] = (byte)(lunIndex + 1);
            wwn[7] = (byte)0x03;
            
        }

        private void ssAdjustDeviceWwn(int deviceIndex, int chipIndex, int portIndex, int vendor, bool isWwpn, byte[] wwn)
        {
            // The first byte tells a port name (0x51) from a node name (0x50). Bytes 1, 5 and 6
            // hold the device, chip and port indexes, each truncated to a byte.
            if (isWwpn)
            {
                wwn[0] = 0x51;
            }
            else
            {
                wwn[0] = 0x50;
            }
            wwn[1] = (byte)deviceIndex; 

            wwn[2] = 0x51;
            wwn[3] = 0x85;
            wwn[4] = 0xa0;

            wwn[5] = (byte)chipIndex;
            wwn[6] = (byte)portIndex;
            wwn[7] = (byte)0x03;
        }

        private void ssAdjustHostWwn(int hostIndex, int adaptIndex, int portIndex, int vendor, bool isWwpn, byte[] wwn)
        {
            if (isWwpn)
            {
                wwn[0] = 0x21;
            }
            else
            {
                wwn[0] = 0x20;
            }
            wwn[1] = (byte)hostIndex;

            // Bytes 2 to 4 depend on the vendor. For a vendor value outside these three cases,
            // those bytes keep whatever the caller's array already held.
            switch (vendor)
            {
                case (int)SsMgmtAgentDefs.SS_HOST_VENDOR_TYPE.SS_HOST_VENDOR_SUN:
                    wwn[2] = 0x51;
                    wwn[3] = 0x85;
                    wwn[4] = 0xa0;
                    break;
                case (int)SsMgmtAgentDefs.SS_HOST_VENDOR_TYPE.SS_HOST_VENDOR_HP:
                    wwn[2] = 0x00;
                    wwn[3] = 0x1b;
                    wwn[4] = 0x32;
                    break;
                case (int)SsMgmtAgentDefs.SS_HOST_VENDOR_TYPE.SS_HOST_VENDOR_IBM:
                    wwn[2] = 0x00;
                    wwn[3] = 0xe0;
                    wwn[4] = 0x8b;
                    break;

            }

            wwn[5] = (byte)adaptIndex;
            wwn[6] = (byte)portIndex;
            wwn[7] = (byte)0x03;
        }

        /// <summary>
        /// Every colon-separated piece is parsed as hex, even beyond loopCnt, so a bad piece past
        /// the limit still throws, and a piece above FF throws OverflowException. An empty string
        /// leaves byWwn untouched, and "60:00:51" with loopCnt 8 fills only bytes 0 to 2.
        /// </summary>
        private void ssCovertSzWwnToByWwn(string szWwn, byte[] byWwn, int loopCnt)
        {
            if (szWwn.Length <= 0) return;

            string sSep = ":";
            string[] szWwnArray = szWwn.Split(sSep.ToCharArray());
            
            for (int i = 0 ; i < szWwnArray.Length ; i++ )
            {
                string szWwnOneIter = szWwnArray[i];
                byte byWwnOneIter = System.Convert.ToByte(szWwnOneIter, 16);
                if (i < loopCnt)
                {
                    byWwn[i] = byWwnOneIter;
                }
            }
 
        }

        /// <summary>
        /// The result is appended to the existing szWwn, so the caller should pass an empty string.
        /// Bytes {0x60, 0x0A} with loopCnt 2 give "60:0A", and loopCnt 0 leaves the string
        /// unchanged.
        /// </summary>
        private void ssConvertByWwnToSzWwn(byte[] byWwn, ref string szWwn, int loopCnt)
        {
            for (int i = 0; i <= loopCnt - 1; i++)
            {
                // Last iteration, no ":"
                if (i == (loopCnt - 1))
                {
                    szWwn += byWwn[i].ToString("X2");
                }
                else
                {
                    szWwn += byWwn[i].ToString("X2") + ":";
                }
            }
        }

        /// <summary>
        /// Description: Parse for an integer item, after the itemEntryStr.
        /// </summary>
        private bool ssParseIntegerItem(string inputStr, string itemEntryStr, ref uint item)
        {
            // The value is taken from the characters after the first itemEntryStr.Length
            // characters, so the entry has to open inputStr; "CapCdb 5" with entry "CapCdb " gives
            // 5.
            bool parseSuccess = false;
            // Some items, may not have the entries, eg. CapCdb. We will leave them as is. (eg. it would be default 0)
            // Parse the redundant field, to check if capV3 has the field.
            // If no, use the default value.
            if (inputStr.Contains(itemEntryStr) == true)
            {
                // Get the rest of the string after itemEntryStr " ", and convert
                string strTmp = inputStr.Substring(itemEntryStr.Length, inputStr.Length - itemEntryStr.Length);
                if (strTmp.Length > 0)
                {
                    // Non-digits throw FormatException, and a negative value wraps when cast, so
                    // "-1" becomes 4294967295.
                    item = (uint)System.Convert.ToInt32(strTmp);
                }
                // A present entry with nothing after it still reports success but leaves item
                // unchanged.
                parseSuccess = true;
            }

            return parseSuccess;
        }

        /// <summary>
        /// Description: Parse for a string item, after the itemEntryStr.
        /// </summary>
        private bool ssParseStringItem(string inputStr, string itemEntryStr, byte[] item, int itemStrSize)
        {
            bool parseSuccess = false;
            // Some items, may not have the entries, eg. CapCdb. We will leave them as is. (eg. it would be default 0)
            // Parse the redundant field, to check if capV3 has the field.
            // If no, use the default value.
            if (inputStr.Contains(itemEntryStr) == true)
            {
                // Get the rest of the string after itemEntryStr " ", and convert
                string strTmp = inputStr.Substring(itemEntryStr.Length, inputStr.Length - itemEntryStr.Length);
                // itemStrSize also bounds the blank-fill below, so item must be at least that
                // long.
                int tmpLen = ((strTmp.Length > itemStrSize) ? itemStrSize : strTmp.Length); // Could be empty string
                for (int i = 0; i < itemStrSize; i++)
                {
                    // Space padding means a short value keeps no old bytes: size 8 with "abc"
                    // gives "abc" plus five spaces.
                    item[i] = (byte)' ';
                }
                // Encoding.ASCII turns non-ASCII characters into '?', and the copy is cut at
                // itemStrSize bytes.
                Array.Copy(Encoding.ASCII.GetBytes(strTmp), 0, item, 0, tmpLen);
                parseSuccess = true;
            }

            return parseSuccess;
        }




        /// <summary>
        /// Description: Collect the matrix links.
        /// </summary>
        private void ssCollectMatrixLink
        (
            SsMgmtConfigEngineGeneralPropHeader generalData,
            string mxStr,
            ref uint mxLinkIndex
        )
        {
            // 0 means the line is neither link kind; such lines are ignored and do not use up a
            // link index.
            uint linkType = 0;
            // Parse the line to get the port ID and net address of the micro network module.
            // That is, get the first and second number
            if (mxStr.Length >= 18 && mxStr.Substring(0, 18) == "hostFarm.to_fabric")
            {
                linkType = 1;
            }
            else if (mxStr.Length >= 20 && mxStr.Substring(0, 20) == "deviceFarm.to_fabric")
            {
                linkType = 2;
            }
            // We are only interested in these connections.
            if (linkType == 1 || linkType == 2)
            {
                // Turning brackets into spaces exposes the numbers as their own fields. A line
                // such as hostFarm.to_fabric[3]<-->x[7] becomes fields "hostFarm.to_fabric", "3",
                // "<-->x", "7", so fields 1 and 3 give ports 3 and 7.
                string numStrTmp = mxStr.Replace('[', ' ');
                string numStr = numStrTmp.Replace(']', ' ');

                string sSep = " ";
                string[] numMxStrArray = numStr.Split(sSep.ToCharArray());
                if (numMxStrArray.Length >= 4)
                {
                    string nxMxPortStr = numMxStrArray[1];
                    string fxMxPortStr = numMxStrArray[3];

                    // Now add to our MatrixLink Table.
                    SsMgmtConfigEngineOneMatrixLink linkTmp = new SsMgmtConfigEngineOneMatrixLink();
                    
                    // The post-increment on the shared ref counter numbers the links 0, 1, 2 in
                    // file order across calls.
                    linkTmp.m_index = mxLinkIndex++;
                    linkTmp.m_linkType = linkType;
                    // Non-numeric text in either field throws FormatException, which
                    // ssGetGeneralConfData catches and reports.
                    linkTmp.m_nxMxPort = System.Convert.ToUInt32(nxMxPortStr);
                    linkTmp.m_fxMxPort = System.Convert.ToUInt32(fxMxPortStr);
                    generalData.m_mxLinkList.Add(linkTmp);
                    // The count is reset from the list after each add, so it always equals the
                    // list size.
                    generalData.m_numMxLinks = ((uint)generalData.m_mxLinkList.Count);
                }
            }
        }

        /// <summary>
        /// Returns the number of bytes written at currBuffOffset. The layout is a header with the
        /// link count and a zero, then one record per link: index, type, the two ports and two zero
        /// words.
        /// </summary>
        private int ssGetGeneralConfData
        (
            byte[] byXmitBuffer,
            int    currBuffOffset,
            int    currBuffLenMax,
            string   engineDir,
            ref SsStatusMessage statusCode
        )
        {
            string funcName = MethodBase.GetCurrentMethod().Name + ": ";
            StreamReader SRnedFile = null;

            string nedFileStr = "";
            bool fileIsOpen = false;

            int messageSize = 0;

            try
            {
                messageSize = 0;

                // These message reported by the engine has Fixed-Length
                // The size of the overall message is SIZE_MGMT_CONFIG_ENGINE_ONE_MATRIX_LINK(24) Bytes
                nedFileStr = engineDir + "\\SimSANs_v3.ned";

                // Parse the .ned file to get the connectivity information.
                SRnedFile = File.OpenText(nedFileStr); // open file to read
                fileIsOpen = true;

                SsMgmtConfigEngineGeneralPropHeader generalData = new SsMgmtConfigEngineGeneralPropHeader();


                String line = null;
                bool foundMatrixLink = false;
                bool foundMatrixLinkEnd = false;
                uint numMxLine = 0;
                while ((line = SRnedFile.ReadLine()) != null)
                {
                    // The marker comparisons are made on the value returned by
                    // ssGetNonWhiteSpaceString, not on the raw line.
                    string strTmp = ssGetNonWhiteSpaceString(line, line.Length);
                    {
                        if (strTmp == "//DONOTDELETETHISLINE:MatrixConnectivityStart")
                        {
                            foundMatrixLink = true;
                            // continue keeps the start marker itself from being parsed as a link.
                            continue;
                        }
                        if (strTmp == "//DONOTDELETETHISLINE:MatrixConnectivityEnd")
                        {
                            foundMatrixLinkEnd = true;
                        }
                        if (foundMatrixLink)
                        {
                            // Reading stops at the end marker. If the end marker comes before the
                            // start marker, no links are collected, because the next line after
                            // the start breaks the loop.
                            if (foundMatrixLinkEnd) break;
                        }

                        if (foundMatrixLink && !foundMatrixLinkEnd)
                        {
                            // Only the text before the first ';' is passed on, so a trailing
                            // comment after the statement is dropped.
                            string sSep = ";";
                            string[] strLineArray = strTmp.Split(sSep.ToCharArray());
                            string strLine = strLineArray[0];

                            ssCollectMatrixLink(generalData, strLine, ref numMxLine);
                            continue;
                        }
                    }
                }

                SRnedFile.Close();
                fileIsOpen = false;

                ssLoggingMessages("mxLinkCount = " + generalData.m_numMxLinks);
                messageSize = 0;
                int currentOffset = currBuffOffset;
                int currentBuffLenMax = currBuffLenMax;
                // The stream writes straight into the caller's buffer slice. Writing past
                // currBuffLenMax throws NotSupportedException, because the stream cannot grow.
                MemoryStream stream = new MemoryStream(byXmitBuffer, currentOffset, currentBuffLenMax);
                BinaryWriter writer = new BinaryWriter(stream);
                // BinaryWriter writes little-endian values: a 4-byte count followed by a 4-byte
                // zero.
                writer.Write(generalData.m_mxLinkList.Count);
                writer.Write((uint)(0));

                // We are using a 8B record instead a single 4B record
                // So we need to move by 8B
                currentOffset = currentOffset + SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_GENERAL_PROP_HEADER;
                currentBuffLenMax = currentBuffLenMax - SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_GENERAL_PROP_HEADER;
                // Send the parts information too
                for (int k = 0 ; k < generalData.m_mxLinkList.Count ; k++)
                {
                    SsMgmtConfigEngineOneMatrixLink linkTmp = (SsMgmtConfigEngineOneMatrixLink)generalData.m_mxLinkList[k];

                    // A fresh stream is opened at each record's offset, because the offset moves
                    // by the record-size constant rather than by the writer's position.
                    stream = new MemoryStream(byXmitBuffer, currentOffset, currentBuffLenMax);
                    writer = new BinaryWriter(stream);
                    writer.Write(linkTmp.m_index);
                    writer.Write(linkTmp.m_linkType);
                    writer.Write(linkTmp.m_nxMxPort);
                    writer.Write(linkTmp.m_fxMxPort);
                    writer.Write((uint)(0));
                    writer.Write((uint)(0));
                    currentOffset = currentOffset + SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_MATRIX_LINK;
                    currentBuffLenMax = currentBuffLenMax - SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_MATRIX_LINK;

                }

                // With the 8-byte header and 24-byte records, two links return 56 and no links
                // return 8.
                messageSize = currentOffset - currBuffOffset;
                return messageSize;
            }
            catch (Exception e)
            {
                // Close the file before leaving
                if (SRnedFile != null)
                {
                    // The reader is closed here only if the exception came before the normal
                    // Close, so it is never closed twice.
                    if (fileIsOpen)
                    {
                        ssLoggingMessages("Exception closing NED file " + nedFileStr);
                        SRnedFile.Close();
                    }
                }

                ssLoggingMessages(e.StackTrace.ToString());
                string errStr = funcName + e.Message;
                statusCode.m_catchError(errStr);
                // The new exception has no message, so the cause survives only in the log and in
                // statusCode.
                throw new Exception(); // send back a stack exception, So the main() function knows finally to report a failure
            }
        }
    }
}
