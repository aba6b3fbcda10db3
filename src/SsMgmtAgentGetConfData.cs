/*
 * Serves a console's request to read an engine's stored configuration and the later notice that
 * configuration is finished, plus two string helpers. ssHandleGetConfData finds the named engine
 * under the shared engine-list mutex and marks it as being configured. It then appends the
 * general, host, fabric and device sections to a reply built from the request's own headers and
 * sends it, or replies with a status packet if anything fails. After a successful reply the engine
 * stays in the config state until ssHandleDoneConfData, called with the same engine name, sets it
 * back to the none state, so the two requests must arrive in that order.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using System.IO;                // Stream
using System.Text;			    // ENCODING
using System.Reflection;

namespace SsMgmtAgentNamespace
{
    public partial class SsMgmtAgent : System.Windows.Forms.Form
    {
        private void ssHandleGetConfData(SocketClientEntry thisConsole, int buffLen, SS_MGMT_PACKET_HEADER mgmtPkt, byte[] byData)
        {
            // Records whether this call holds the mutex, so the catch releases it only when it was
            // actually acquired.
            bool bLockGrabbed = false;
            // Set only after this call has switched the engine into config state, so the catch
            // resets only an engine this call claimed.
            SS_ENGINE_ENTRY thisEng = null;
            string exFrom = MethodBase.GetCurrentMethod().Name + ": ";
            SsStatusMessage smsg = new SsStatusMessage();

            try
            {
                // The request must be exactly the management header plus the config-engine header,
                // no more and no less.
                if (buffLen != SIZE_MGMT_HEADER + SIZE_MGMT_CONFIG_ENGINE_HEADER)
                {
                    string errorReasonStr = exFrom + "wrong request size(" + buffLen + ")";

                    ssLoggingMessages(errorReasonStr, 0);
                    smsg.m_setExplainCode(errorReasonStr);
                    // Thrown without a message; the explain code already stored in smsg carries
                    // the reason into the status reply sent from the catch.
                    throw new System.Exception();
                }

                string rawEngName = ssConvertFormattedEngineByteArrayToRawString(mgmtPkt.szEngineName);
                if (rawEngName == null)
                {
                    string errorReasonStr = exFrom + "null engine raw name.";

                    ssLoggingMessages(errorReasonStr, 0);
                    smsg.m_setExplainCode(errorReasonStr);
                    throw new System.Exception();
                }

                // Held across the search, the state change and the send, so no other code taking
                // this mutex can claim the same engine in between.
                m_engineListAccessLock.WaitOne(); bLockGrabbed = true;

                for (int i = 0; i < m_engineCount; i++)
                {
                    SS_ENGINE_ENTRY engItem = (SS_ENGINE_ENTRY)m_engineList[i];
                    // Names match case-insensitively, and the loop stops at the first match.
                    if (engItem.m_szEngineName.ToUpper() == rawEngName.ToUpper())
                    {
                        if (engItem.m_engineState == ENGINE_STATE_ONLINE)
                        {
                            string errorReasonStr = exFrom + "Engine " + rawEngName + " is ON_LINE";

                            ssLoggingMessages(errorReasonStr, 0);
                            smsg.m_setExplainCode(errorReasonStr);
                            throw new System.Exception();
                        }
                        else if (engItem.m_engineState == ENGINE_STATE_CONFIG)
                        {
                            string errorReasonStr = exFrom + "Engine " + rawEngName + " is being configured by other console";

                            ssLoggingMessages(errorReasonStr, 0);
                            smsg.m_setExplainCode(errorReasonStr);
                            // Thrown before thisEng is set, so the catch leaves the other
                            // console's config state untouched.
                            throw new System.Exception();
                        }

                        // Resolved against the process's current working directory.
                        string topPath = "." + "\\" + "SimSANs_Engines" + "\\" + rawEngName;
                        DirectoryInfo topDir = new DirectoryInfo(topPath);
                        if (!topDir.Exists)
                        {
                            string errorReasonStr = exFrom + "Engine " + rawEngName + " doesn't exist!";

                            ssLoggingMessages(errorReasonStr, 0);
                            smsg.m_setExplainCode(errorReasonStr);
                            throw new System.Exception();
                        }

                        // set this engine as configurating mode
                        engItem.m_engineState = ENGINE_STATE_CONFIG;
                        thisEng = engItem;

                        MemoryStream byDataMemStream = new MemoryStream(byData, SIZE_MGMT_HEADER, SIZE_MGMT_CONFIG_ENGINE_HEADER);
                        BinaryReader byDataBiReader = new BinaryReader(byDataMemStream);

                        byDataBiReader.ReadInt32();
                        byDataBiReader.ReadInt32();
                        byDataBiReader.ReadInt32();
                        byDataBiReader.ReadInt32();
                        byDataBiReader.ReadInt32();
                        byDataBiReader.ReadInt32();
                        byDataBiReader.ReadBytes(16);

                        // send conf data
                        byte[] byteSendBuff = new byte[SIZE_SOCK_BUFF];

                        // usedLen starts at buffLen, which equals the management header plus the
                        // config-engine header, so the sections land just after the headers that
                        // are copied in later.
                        int usedLen = buffLen;
                        int leftLen = SIZE_SOCK_BUFF - buffLen;

                        // Each return value is treated as the number of bytes written: usedLen
                        // grows by it and leftLen shrinks by it before the next section is
                        // written.
                        int gPDL = ssGetGeneralConfData(byteSendBuff, usedLen, leftLen, topPath, ref smsg);

                        usedLen = usedLen + gPDL;
                        leftLen = leftLen - gPDL;
                        int hPDL = ssGetHostConfData(byteSendBuff, usedLen, leftLen, topPath, ref smsg);

                        usedLen = usedLen + hPDL;
                        leftLen = leftLen - hPDL;
                        int fPDL = ssGetFabricConfData(byteSendBuff, usedLen, leftLen, topPath, ref smsg);

                        usedLen = usedLen + fPDL;
                        leftLen = leftLen - fPDL;
                        int dPDL = ssGetDeviceConfData(byteSendBuff, usedLen, leftLen, topPath, ref smsg);

                        // For example, section lengths of 100, 50, 0 and 20 give a payload of
                        // SIZE_MGMT_CONFIG_ENGINE_HEADER + 170, and the send then adds
                        // SIZE_MGMT_HEADER.
                        int payloadLen = SIZE_MGMT_CONFIG_ENGINE_HEADER + gPDL + hPDL + fPDL + dPDL;
                        mgmtPkt.uiPayloadLen = (uint)payloadLen;

                        ssLoggingMessages("GPDL[" + gPDL + "] HPDL[" + hPDL + "] FPDL[" + fPDL + "] DPDL[" + dPDL + "] ", 0);

                        // This writable view over the same bytes of byData overwrites the first 16
                        // bytes of the config-engine header with the four section lengths before
                        // the header is copied out.
                        MemoryStream byDataHeadStream = new MemoryStream(byData, SIZE_MGMT_HEADER, SIZE_MGMT_CONFIG_ENGINE_HEADER, true);
                        BinaryWriter byDataHeaderBiWriter = new BinaryWriter(byDataHeadStream);

                        byDataHeaderBiWriter.Write((uint)gPDL);
                        byDataHeaderBiWriter.Write((uint)hPDL);
                        byDataHeaderBiWriter.Write((uint)fPDL);
                        byDataHeaderBiWriter.Write((uint)dPDL);

                        // This runs after the length writes, so the reply carries the updated
                        // config-engine header.
                        Array.Copy(byData, byteSendBuff, SIZE_MGMT_HEADER + SIZE_MGMT_CONFIG_ENGINE_HEADER);
                        // mgmtPkt is written into the send buffer after the copy, with
                        // uiPayloadLen already set to the new payload length.
                        mgmtPkt.ssGetBytes(byteSendBuff);

                        int sendCount = payloadLen + SIZE_MGMT_HEADER;
                        // len : header + payload
                        thisConsole.m_currentSocket.Send(byteSendBuff, sendCount, SocketFlags.None);

                        break;
                    }
                }

                // Still null here only when no engine name matched.
                if (thisEng == null)
                {
                    string errorReasonStr = exFrom + "Engine " + rawEngName + " doesn't exist!";

                    ssLoggingMessages(errorReasonStr, 0);
                    smsg.m_setExplainCode(errorReasonStr);
                    throw new System.Exception();
                }

                m_engineListAccessLock.ReleaseMutex(); bLockGrabbed = false;
            }
            catch (Exception ex)
            {
                if (bLockGrabbed)
                {
                    m_engineListAccessLock.ReleaseMutex();
                }

                // Returning the engine to the none state frees it for another console after a
                // failed send or any other failure after it was claimed.
                if (thisEng != null)
                {
                    // reset engine state into AVAIABLE
                    thisEng.m_engineState = ENGINE_STATE_NONE;
                }

                string excpStr = exFrom + ex.Message;
                smsg.m_catchError(excpStr);
                // The status reply is tagged with the engine-name bytes taken from the request.
                smsg.m_sendStatusPacket(thisConsole.m_currentSocket, mgmtPkt.szEngineName);
            }

        }

        private void ssHandleDoneConfData(SocketClientEntry thisConsole, int buffLen, SS_MGMT_PACKET_HEADER mgmtPkt, byte[] byData)
        {
            bool bLockGrabbed = false;

            try
            {
                // DONE carries only the management header and no payload.
                if (buffLen != SIZE_MGMT_HEADER)
                {
                    ssLoggingMessages("[DONE_CONF_DATA] wrong request size(" + buffLen + ")", 0);
                    return;
                }

                // get raw engine name
                String rawEngName = ssConvertFormattedEngineByteArrayToRawString(mgmtPkt.szEngineName);
                if (rawEngName == null)
                {
                    // None of the failure paths here sends a reply to the console; errors go only
                    // to the log or a message box.
                    MessageBox.Show("[Agent] Error on DONE_CONF_ENGINE: invalid engine name.");
                    return;
                }

                m_engineListAccessLock.WaitOne(); bLockGrabbed = true;

                for (int i = 0; i < m_engineCount; i++)
                {
                    SS_ENGINE_ENTRY engItem = (SS_ENGINE_ENTRY)m_engineList[i];
                    if (engItem.m_szEngineName.ToUpper() == rawEngName.ToUpper())
                    {
                        // Resets the state whatever it was, including online; a name with no match
                        // is silently ignored.
                        engItem.m_engineState = ENGINE_STATE_NONE;
                        ssLoggingMessages("Done config Engine(" + rawEngName + ")", 0);
                        break;
                    }
                }
                m_engineListAccessLock.ReleaseMutex(); bLockGrabbed = false;
            }
            catch (Exception ex)
            {
                if (bLockGrabbed)
                {
                    m_engineListAccessLock.ReleaseMutex();
                }

                MessageBox.Show("DONE_CONFIG_DATA: " + ex.Message);
            }
        }

        /// <summary>
        /// remove white space chars from formated C style string
        /// </summary>
        /// <param name="origStr"></param>
        /// <param name="size"></param>
        /// <returns>none white space c style string</returns>
        private string ssGetNonWhiteSpaceString(string origStr, int size)
        {
            char[] szOrig = new char[size];
            char[] szNonWhiteSpace = new char[size];

            // Throws if origStr is shorter than size; any characters past size are dropped.
            Array.Copy(origStr.ToCharArray(), szOrig, size);

            int newLen = 0;
            for (int i = 0; i < size; i++)
            {
                char ch = szOrig[i];
                // Removes every whitespace character, including interior ones. NUL is not
                // whitespace and is kept, so "a b\0" with size 4 gives "ab\0".
                if (!char.IsWhiteSpace(ch))
                {
                    szNonWhiteSpace[newLen] = ch;
                    newLen++;
                }
            }

            if (newLen > 0)
            {
                char[] szret = new char[newLen];
                Array.Copy(szNonWhiteSpace, szret, newLen);
                return new string(szret);
            }
            else
            {
                // Returned when all size characters were whitespace, or when size is zero.
                return "";
            }
        }

        private void ssSaveConfSetErrorCode(ref uint strLen, string szExp, ref byte[] byExp)
        {
            // Capped at 128: a 200-character text gives strLen 128, and a 40-character text gives
            // 40.
            strLen = (uint)(szExp.Length >= 128
                ? 128
                : szExp.Length);

            // byExp must hold at least strLen bytes. ASCII encoding turns each non-ASCII character
            // into '?', so the byte count matches the character count.
            Array.Copy(Encoding.ASCII.GetBytes(szExp), byExp, strLen);
        }
    }
}
