/*
 * Handles the socket side of the management agent window. Received data arrives in OnDataReceived,
 * which finds the client's slot in m_socketClientList by client number minus one. A packet that
 * starts with the header marker is dispatched by its command code, and any other data goes to
 * ssParseCmndCtrlHdr. Replies are built by ssBuildMgmtPacket and filled through a BinaryWriter
 * over the bytes after the header. The client list, engine list and template list each have their
 * own mutex. List box and text box updates are posted to the window's thread with BeginInvoke.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace SsMgmtAgentNamespace
{
    public partial class SsMgmtAgent : Form
    {
        // this host's IPv4 address
        private string GetIP()
        {
            // The local host name is resolved, and the first IPv4 entry in AddressList order is
            // returned.
            IPHostEntry ipHostEntry = Dns.GetHostEntry(Dns.GetHostName());

            foreach (IPAddress ipAddress in ipHostEntry.AddressList)
            {
                if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ipAddress.ToString();
                }
            }
            // Reached when the host has no IPv4 address, for example only IPv6 addresses.
            return "127.0.0.1";
        }

        private void ButtonStopListenClick(object sender, System.EventArgs e)
        {
            if (m_mainSocket != null)
            {
                // Closing the listener stops new connections; existing clients are closed in the
                // loop below.
                m_mainSocket.Close();
            }

            // client number = slot + 1: a closed client leaves its slot empty
            m_clientAccessLock.WaitOne();
            for (int i = 0; i < m_socketClientList.Count; i++)
            {
                SocketClientEntry tmpEnt = (SocketClientEntry)m_socketClientList[i];

                if (tmpEnt != null)
                {
                    // Closing the socket makes a pending EndReceive in OnDataReceived throw
                    // ObjectDisposedException, and that method then returns without waiting for
                    // more data.
                    tmpEnt.m_currentSocket.Close();
                    // The slot is set to null instead of removed, so the other entries keep their
                    // index and client number.
                    m_socketClientList[i] = null;
                }
            }
            m_clientAccessLock.ReleaseMutex();

            // The list box is refreshed only after the mutex is released, and it then shows no
            // clients.
            UpdateClientListControl();
            UpdateControls(false);
        }

        // BeginInvoke: the callers may hold m_clientAccessLock, which the window's thread takes too
        private void UpdateClientListControl()
        {
            if (listBoxClientList.InvokeRequired)
            {
                // Called from a socket thread, the method posts itself to the window's thread and
                // returns; the list is rebuilt there.
                listBoxClientList.BeginInvoke(new UpdateClientListCallback(UpdateClientListControl));
                return;
            }

            listBoxClientList.Items.Clear();
            // Each occupied slot becomes one line, such as "3: <socket name> <engine name>", with
            // the engine name's padding trimmed.
            for (int i = 0; i < m_socketClientList.Count; i++)
            {
                SocketClientEntry tmpEnt = (SocketClientEntry)m_socketClientList[i];

                if (tmpEnt != null)
                {
                    listBoxClientList.Items.Add(tmpEnt.m_clientNumber + ": " + tmpEnt.m_clientSocketName
                        + " " + tmpEnt.m_clientEngineName.Trim());
                }
            }
        }

        private void ssLoggingMessages(string msg)
        {
            // Messages logged without a level use level 0.
            ssLoggingMessages(msg, 0);
        }

        private void ssLoggingMessages(string msg, int level)
        {
            if (richTextBoxMessages.InvokeRequired)
            {
                // Off the window's thread, the message is posted through the delegate and appended
                // later on the window's thread.
                richTextBoxMessages.BeginInvoke(new UpdateRichEditCallback(ssLoggingMessages), msg);
                return;
            }
            richTextBoxMessages.AppendText(msg + "\n");
        }

        private void ssShowReceivedMsg(string msg)
        {
            if (richTextBoxReceivedMsg.InvokeRequired)
            {
                richTextBoxReceivedMsg.BeginInvoke(new UpdateRichEditCallback(ssShowReceivedMsg), msg);
                return;
            }
            richTextBoxReceivedMsg.AppendText(msg + "\n");
        }

        private string ssByteArrayToString(byte[] bytes, int len)
        {
            // Only the first len bytes are decoded. Bytes above 0x7F come out as '?' under ASCII
            // decoding.
            return Encoding.ASCII.GetString(bytes, 0, len);
        }

        // engine name up to the first space; null when it begins with a space
        private string ssConvertFormattedEngineByteArrayToRawString(byte[] name16)
        {
            if (name16[0] == 0x20)
            {
                return null;
            }

            // With no space anywhere in the field, the length stays SIZE_BYTE_16 - 1, so the last
            // byte is left out.
            int eNameLen = SIZE_BYTE_16 - 1;
            for (int i = 0; i < SIZE_BYTE_16; i++)
            {
                // For a field "eng1" followed by spaces, the loop stops at index 4 and "eng1" is
                // returned.
                if (name16[i] == 0x20)
                {
                    eNameLen = i;
                    break;
                }
            }
            return Encoding.ASCII.GetString(name16, 0, eNameLen);
        }

        // callers hold m_clientAccessLock
        private SocketClientEntry ssGetSocketClientByEngineName(string name)
        {
            for (int i = 0; i < m_socketClientList.Count; i++)
            {
                SocketClientEntry tmpEnt = (SocketClientEntry)m_socketClientList[i];

                // Trailing spaces are trimmed on both sides, so "eng1" matches a stored "eng1"
                // padded with spaces. The first match wins.
                if (tmpEnt != null && tmpEnt.m_clientEngineName.TrimEnd(' ') == name.TrimEnd(' '))
                {
                    return tmpEnt;
                }
            }
            return null;
        }

        private SocketClientEntry ssGetSocketClientByClientId(int id)
        {
            for (int i = 0; i < m_socketClientList.Count; i++)
            {
                SocketClientEntry tmpEnt = (SocketClientEntry)m_socketClientList[i];

                // Empty slots are skipped. Null means no connected client has that number.
                if (tmpEnt != null && tmpEnt.m_clientNumber == id)
                {
                    return tmpEnt;
                }
            }
            return null;
        }

        // header followed by payloadLen bytes still to fill
        private byte[] ssBuildMgmtPacket(string szCommand, int payloadLen)
        {
            SS_MGMT_PACKET_HEADER outMgmtPkt = new SS_MGMT_PACKET_HEADER();

            // Exactly SIZE_BYTE_16 bytes are copied, so a command shorter than that makes
            // Array.Copy throw, and a longer one is cut.
            Array.Copy(Encoding.ASCII.GetBytes(szCommand), outMgmtPkt.szCommandCode, SIZE_BYTE_16);
            outMgmtPkt.uiPayloadLen = (uint)payloadLen;

            // The payload part of the new array starts zero-filled until the caller writes into
            // it.
            byte[] byData2Send = new byte[SIZE_MGMT_HEADER + payloadLen];
            outMgmtPkt.ssGetBytes(byData2Send);
            return byData2Send;
        }

        private void ssPopulateEngineToAllConsoles(byte[] engineName16, uint engineId, uint state)
        {
            byte[] byData2Send = ssBuildMgmtPacket(gszReportEngines, SIZE_MGMT_RPT_ENGS);
            // The MemoryStream covers only the payload window of the packet buffer, so the writes
            // land directly after the header. Writing past SIZE_MGMT_RPT_ENGS bytes would throw,
            // because the stream cannot grow.
            BinaryWriter binWriter = new BinaryWriter(new MemoryStream(byData2Send, SIZE_MGMT_HEADER, SIZE_MGMT_RPT_ENGS));

            // The record is the name field, then engineId and state as 4-byte little-endian uints.
            binWriter.Write(engineName16, 0, SIZE_BYTE_16);
            binWriter.Write(engineId);
            binWriter.Write(state);

            m_clientAccessLock.WaitOne();
            try
            {
                for (int i = 0; i < m_socketClientList.Count; i++)
                {
                    SocketClientEntry tmpEnt = (SocketClientEntry)m_socketClientList[i];

                    // The engine name is compared exactly, without trimming, so only clients whose
                    // stored name equals gszConsoleName receive the report.
                    if (tmpEnt != null && tmpEnt.m_clientEngineName == gszConsoleName)
                    {
                        tmpEnt.m_currentSocket.Send(byData2Send, byData2Send.Length, SocketFlags.None);
                    }
                }
            }
            finally
            {
                // The finally block releases the mutex even when Send throws; the exception still
                // reaches the caller.
                m_clientAccessLock.ReleaseMutex();
            }
        }

        // a console asks for the engine list
        private void ssReportEnginesToConsole(SocketClientEntry thisConsole)
        {
            // The engine-list mutex is taken before the client mutex and released after it.
            // Another thread taking the same two mutexes in the opposite order could deadlock with
            // this one.
            m_engineListAccessLock.WaitOne();
            m_clientAccessLock.WaitOne();
            try
            {
                // One record per engine; with no engines the console gets a header-only packet.
                byte[] byData2Send = ssBuildMgmtPacket(gszReportEngines, m_engineCount * SIZE_MGMT_RPT_ENGS);
                BinaryWriter binWriter = new BinaryWriter(new MemoryStream(byData2Send, SIZE_MGMT_HEADER,
                    m_engineCount * SIZE_MGMT_RPT_ENGS));

                for (int i = 0; i < m_engineCount; i++)
                {
                    SS_ENGINE_ENTRY tmpEngine = (SS_ENGINE_ENTRY)m_engineList[i];
                    // Padding makes the name at least SIZE_BYTE_16 bytes, so the fixed-size write
                    // below cannot run short. A longer name is cut to its first SIZE_BYTE_16
                    // bytes.
                    string szEngineName = tmpEngine.m_szEngineName.PadRight(SIZE_BYTE_16);
                    SocketClientEntry engClient = ssGetSocketClientByEngineName(szEngineName);

                    binWriter.Write(Encoding.ASCII.GetBytes(szEngineName), 0, SIZE_BYTE_16);
                    // Client number 0 marks an engine with no connected client. The lookup runs
                    // with the client mutex held, as that method requires.
                    binWriter.Write((uint)(engClient != null ? engClient.m_clientNumber : 0));
                    binWriter.Write(tmpEngine.m_engineState);
                }
                thisConsole.m_currentSocket.Send(byData2Send, byData2Send.Length, SocketFlags.None);
            }
            finally
            {
                m_clientAccessLock.ReleaseMutex();
                m_engineListAccessLock.ReleaseMutex();
            }
        }

        private void ssReportTemplatesToConsole(SocketClientEntry thisConsole)
        {
            m_engineTemplateAccessLock.WaitOne();
            try
            {
                // Valid entries are counted first so the packet can be sized before the second
                // pass writes them.
                int validCount = 0;
                foreach (SS_ENGINE_TEMPLATE_ENTRY tmpEntry in m_engineTemplateList)
                {
                    if (tmpEntry.m_bEntryValid)
                        validCount++;
                }

                byte[] byData2Send = ssBuildMgmtPacket(gszReportTemplates, validCount * SIZE_MGMT_RPT_TEMP);
                BinaryWriter binWriter = new BinaryWriter(new MemoryStream(byData2Send, SIZE_MGMT_HEADER,
                    validCount * SIZE_MGMT_RPT_TEMP));

                foreach (SS_ENGINE_TEMPLATE_ENTRY tmpEntry in m_engineTemplateList)
                {
                    if (!tmpEntry.m_bEntryValid)
                        continue;

                    // Appending gszEmptyTemplate pads the name to the fixed field width. If the
                    // combined string is still shorter than SIZE_ENGINE_TEMPLATE_NAME, Substring
                    // throws.
                    string szTemplateName = (tmpEntry.m_szEngineName + gszEmptyTemplate).Substring(0, SIZE_ENGINE_TEMPLATE_NAME);

                    binWriter.Write(Encoding.ASCII.GetBytes(szTemplateName), 0, SIZE_ENGINE_TEMPLATE_NAME);
                    // The record is a flag of 1 followed by the unpadded name length. This is the
                    // same valid-flag and actual-size pairing that the add-engine command reads
                    // back.
                    binWriter.Write((uint)1);
                    binWriter.Write((uint)tmpEntry.m_szEngineName.Length);
                }
                thisConsole.m_currentSocket.Send(byData2Send, byData2Send.Length, SocketFlags.None);
            }
            finally
            {
                m_engineTemplateAccessLock.ReleaseMutex();
            }
        }

        public void OnDataReceived(IAsyncResult asyn)
        {
            // AsyncState holds the SocketPacket passed when the receive was started, with the
            // buffer and the client number.
            SocketPacket socketData = (SocketPacket)asyn.AsyncState;
            int iRx;

            try
            {
                iRx = socketData.m_currentSocket.EndReceive(asyn);
            }
            catch (ObjectDisposedException)
            {
                // The socket was closed, for example by the stop button, so no new receive is
                // started.
                System.Diagnostics.Debugger.Log(0, "1", "\nOnDataReceived: Socket has been closed\n");
                return;
            }
            catch (SocketException)
            {
                // A socket error is handled like a zero-byte read, so the client is dropped below.
                iRx = 0;
            }

            SocketClientEntry thisClient = (SocketClientEntry)m_socketClientList[socketData.m_clientNumber - 1];

            // Zero bytes means the remote side closed the connection. The slot is emptied under
            // the client mutex and no further receive is started.
            if (iRx == 0)
            {
                // the client left
                m_clientAccessLock.WaitOne();
                socketData.m_currentSocket.Close();
                m_socketClientList[socketData.m_clientNumber - 1] = null;
                UpdateClientListControl();
                m_clientAccessLock.ReleaseMutex();
                return;
            }
            // The slot was already emptied elsewhere, so this data is dropped and no new receive
            // is started.
            if (thisClient == null)
            {
                return;
            }

            try
            {
                byte[] byData = socketData.dataBuffer;

                // Data counts as a management packet only when it holds at least a full header and
                // begins with the gszHeaderStart marker.
                if (iRx >= SIZE_MGMT_HEADER && Encoding.ASCII.GetString(byData, 0, SIZE_BYTE_16) == gszHeaderStart)
                {
                    SS_MGMT_PACKET_HEADER mgmtPkt = new SS_MGMT_PACKET_HEADER(byData, iRx);
                    string szCommand = Encoding.ASCII.GetString(mgmtPkt.szCommandCode);

                    ssShowReceivedMsg(socketData.m_clientNumber + ": " + szCommand.Trim());

                    // The whole decoded code field, padding included, must equal a command
                    // constant. Trim is used only for display.
                    switch (szCommand)
                    {
                        case gszRequestLogin:
                            m_clientAccessLock.WaitOne();
                            // The engine name is stored as sent, padded. Lookups by name trim
                            // trailing spaces, but the console check in
                            // ssPopulateEngineToAllConsoles compares exactly.
                            thisClient.m_clientEngineName = Encoding.ASCII.GetString(mgmtPkt.szEngineName);
                            UpdateClientListControl();
                            m_clientAccessLock.ReleaseMutex();
                            break;

                        case gszReportEngines:
                            // This command has two meanings that depend on length. With a full
                            // record, an engine is reporting itself; with only a header, a console
                            // is asking for the list.
                            if (iRx >= SIZE_MGMT_HEADER + SIZE_MGMT_RPT_ENGS)
                            {
                                // an engine reports itself
                                SS_MGMT_REPORT_ENGINE rptEngine = new SS_MGMT_REPORT_ENGINE(byData, SIZE_MGMT_HEADER, SIZE_MGMT_RPT_ENGS);

                                // The engine is online only when the flag equals
                                // ENGINE_STATE_ONLINE, and any other value counts as offline. The
                                // sender's client number is recorded with it.
                                ssAddNewEngineToList(rptEngine.szEngineName, rptEngine.uiOnlineFlag == ENGINE_STATE_ONLINE,
                                    socketData.m_clientNumber, null);
                            }
                            else
                            {
                                ssReportEnginesToConsole(thisClient);
                            }
                            break;

                        case gszGetTemplates:
                            ssReportTemplatesToConsole(thisClient);
                            break;

                        case gszAddNewEngine:
                            {
                                SS_MGMT_ADD_NEW_ENGINE addEngine = new SS_MGMT_ADD_NEW_ENGINE(byData, SIZE_MGMT_HEADER, SIZE_MGMT_ADD_NEW_ENG);
                                string template = null;

                                // The template name is read only when the valid flag is nonzero,
                                // and it is cut to its actual size. The engine is added offline
                                // with client number 0.
                                if (addEngine.uiTemplateValid != 0)
                                {
                                    template = Encoding.ASCII.GetString(addEngine.szTemplateName, 0, (int)addEngine.uiTemplateActualSize);
                                }
                                ssAddNewEngineToList(mgmtPkt.szEngineName, false, 0, template);
                                break;
                            }

                        case gszGetConfData:
                            ssHandleGetConfData(thisClient, iRx, mgmtPkt, byData);
                            break;

                        case gszDoneConfData:
                            ssHandleDoneConfData(thisClient, iRx, mgmtPkt, byData);
                            break;

                        case gszSaveConfData:
                            ssHandleSaveConfData(thisClient, iRx, mgmtPkt, byData);
                            break;

                        default:
                            // Unknown codes are only logged, and the connection stays open.
                            ssLoggingMessages("Unknown command [" + szCommand + "]", 0);
                            break;
                    }
                }
                else
                {
                    ssParseCmndCtrlHdr(socketData, iRx);
                }
            }
            catch (Exception exception)
            {
                // After any handling error the method still reaches the next WaitForData, so one
                // bad packet does not end the client's session.
                ssLoggingMessages("OnDataReceived : " + exception.Message, 0);
            }

            // wait for the client's next data
            WaitForData(socketData.m_currentSocket, socketData.m_clientNumber);
        }
    }
}
