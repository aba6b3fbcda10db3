/*
 * Answers a save-configuration request from a connected console, and declares a receive-packet
 * holder, an engine-report parser and three static mutexes. ssHandleSaveConfData parses the
 * payload after the management header into an engine configuration and checks the engine name. It
 * writes files only if the engine's directory exists. It then sends one fixed-size reply: a
 * header, a status code, an error code and a 128-byte error text.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.IO;

namespace SsMgmtAgentNamespace
{
    public partial class SsMgmtAgent : Form
    {
        /// <summary>
        /// These are static, so each lock is shared by every SsMgmtAgent instance instead of being
        /// held per form.
        /// </summary>
        static System.Threading.Mutex m_engineListAccessLock = new Mutex();
        static System.Threading.Mutex m_engineTemplateAccessLock = new Mutex();
        static System.Threading.Mutex m_clientAccessLock = new Mutex();

        // Get data array
        public class SocketPacket
        {
            public System.Net.Sockets.Socket m_currentSocket;
            public int m_clientNumber;
            /// <summary>
            /// Each packet owns its own receive buffer of SIZE_SOCK_BUFF bytes, tied to the socket
            /// and client number it came from.
            /// </summary>
            public byte[] dataBuffer = new byte[SIZE_SOCK_BUFF];

            public
           SocketPacket(System.Net.Sockets.Socket socket, int clientNumber)
            {
                m_currentSocket = socket;
                m_clientNumber = clientNumber;
            }
        } // class SocketPacket

        public class SS_MGMT_REPORT_ENGINE
        {
            public byte[] szEngineName = new byte[16];
            public uint uiEngineId;
            public uint uiOnlineFlag;

            // constructor to get data out of buffer
            public SS_MGMT_REPORT_ENGINE
               (byte[] byBuffer, int buffIndex, int nReceived)
            {
                // Parses a 24-byte record: a 16-byte name, then two little-endian 32-bit values
                // cast to uint. A window shorter than 24 bytes makes ReadInt32 throw.
                MemoryStream memStr = new MemoryStream(byBuffer, buffIndex, nReceived);
                BinaryReader binRdr = new BinaryReader(memStr);

                szEngineName = binRdr.ReadBytes(16);
                uiEngineId = (uint)binRdr.ReadInt32();
                uiOnlineFlag = (uint)binRdr.ReadInt32();
            }
        } // class SS_MGMT_REPORT_ENGINE


        private void ssHandleSaveConfData
           (SocketClientEntry thisConsole, int buffLen,
              SS_MGMT_PACKET_HEADER mgmtPkt, byte[] byData)
        {
            // Stays 0 unless a check below sets it: 1 for an engine name that cannot be converted,
            // 2 for a missing engine directory, or whatever ssSaveEngineConfFiles sets.
            uint uiDataValid_SaveConfResp = 0;
            uint uiErrorCode_SaveConfResp = 0;
            byte[] byErrorString_SaveConfResp = new byte[128];
            string szError_fmt = "";

            // clear error code and string
            Array.Copy(System.Text.Encoding.ASCII.GetBytes(
               gszNoneByte128), byErrorString_SaveConfResp, 128);

            string szEngineName = ssByteArrayToString(mgmtPkt.szEngineName, 16);
            // Caps the count at the receive buffer size, so when buffLen exceeds SIZE_SOCK_BUFF
            // only SIZE_SOCK_BUFF bytes count. The payload is whatever follows the header.
            int nRecvByteCnt = (buffLen < SIZE_SOCK_BUFF) ? buffLen : SIZE_SOCK_BUFF;
            int payloadLen = nRecvByteCnt - SIZE_MGMT_HEADER;

            // get configuration file data
            SsMgmtConfigEngineHeader thisEngineConf
               = new SsMgmtConfigEngineHeader(null, szEngineName);

            // The configuration is parsed before the name is checked, so it is read even when the
            // request is rejected below.
            thisEngineConf.m_getData
               (byData, SIZE_MGMT_HEADER, payloadLen);

            // Check engine name first
            string rawEngineName = ssConvertFormattedEngineByteArrayToRawString
                (mgmtPkt.szEngineName);

            if (rawEngineName == null)
            {
                szError_fmt = "Invalid Engine Name";
                uiDataValid_SaveConfResp = 1;

                ssSaveConfSetErrorCode
                   (ref uiErrorCode_SaveConfResp, szError_fmt,
                      ref byErrorString_SaveConfResp);
                // don't save files
            }
            else
            {
                string szEngineDestDir = ".\\SimSANs_Engines\\" + rawEngineName;

                DirectoryInfo dirInfo = new DirectoryInfo(szEngineDestDir);

                if (dirInfo.Exists == true)
                {
                    ssSaveEngineConfFiles(
                          thisEngineConf,
                          szEngineDestDir,
                          ref uiDataValid_SaveConfResp,
                          ref uiErrorCode_SaveConfResp,
                          ref byErrorString_SaveConfResp);
                }
                else
                {
                    szError_fmt = "Cannot find " + szEngineDestDir;
                    uiDataValid_SaveConfResp = 2;

                    ssSaveConfSetErrorCode(
                       ref uiErrorCode_SaveConfResp, szError_fmt,
                          ref byErrorString_SaveConfResp);
                }
            }

            //---------- Reponse ------
            SS_MGMT_PACKET_HEADER outMgmtPkt = new SS_MGMT_PACKET_HEADER();

            // Response code
            Array.Copy(System.Text.Encoding.ASCII.GetBytes(
                gszRespSaveData), outMgmtPkt.szCommandCode, 16);
            // Engine name
            Array.Copy(mgmtPkt.szEngineName, outMgmtPkt.szEngineName, 16);
            // Engine Id n.s
            outMgmtPkt.uiDestEngineId = 0xffffffff;

            // Two 4-byte fields plus a 128-byte error text make 136 bytes, matching the three
            // writes below.
            uint uiSaveConfRespSize = SIZE_MGMT_RESP_SAVE_CONF; // (4*2) + 128
            outMgmtPkt.uiPayloadLen = uiSaveConfRespSize;

            int sendSize = (int)uiSaveConfRespSize + SIZE_MGMT_HEADER;
            byte[] byData2Send = new byte[sendSize];

            outMgmtPkt.ssGetBytes(byData2Send);

            // The stream covers only the payload area after the header and cannot grow, so writing
            // past its end throws.
            MemoryStream memStr = new MemoryStream(byData2Send,
                SIZE_MGMT_HEADER, SIZE_MGMT_RESP_SAVE_CONF);

            BinaryWriter binWriter = new BinaryWriter(memStr);

            binWriter.Write(uiDataValid_SaveConfResp);
            binWriter.Write(uiErrorCode_SaveConfResp);
            binWriter.Write(byErrorString_SaveConfResp, 0, 128);

            // The reply goes out synchronously on the requesting console's socket after success
            // and after either error branch.
            thisConsole.m_currentSocket.Send
                    (byData2Send, sendSize, SocketFlags.None);
        }
    } // End of SsMgmtAgent
}
