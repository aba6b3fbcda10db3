/*
 * Parses one client record: six 32-bit fields (24 bytes), followed by m_initCnt initiator entries
 * and then m_tgtCnt target entries, both of the same WWPN association record type. m_getData
 * places each entry at buffIndex plus a running count that starts at the client header size
 * constant. It adds the length each entry reports and returns the total, so the owning device can
 * place its next client.
 */
using System.IO;
using System.Collections;

//-----------------------------------------------------------------------------
namespace SsMgmtAgentNamespace
{
    public class SsMgmtConfigEngineOneDeviceClient:BaseObject
    {
        //---/ Instance Variables /------------------------------------------

        public uint m_index;
        public uint m_clientId;
        /// <summary>
        /// The preset 4s hold only until m_getData runs, which overwrites both from the buffer. An
        /// instance added unparsed by the device keeps them while its lists stay empty.
        /// </summary>
        public uint m_initCnt = 4;
        public uint m_tgtCnt = 4;
        public uint m_reserved;
        public uint m_reserved_1;

        private SsConsoleMainWindow m_mainWindow = null;

        public string m_szEngineName = "";

        public ArrayList m_initList = new ArrayList();
        public ArrayList m_tgtList = new ArrayList();

        //---/ Constructors /------------------------------------------------

        public SsMgmtConfigEngineOneDeviceClient() { }
        public SsMgmtConfigEngineOneDeviceClient(
            SsConsoleMainWindow mainWindow, string szEngineName
        ) {
            m_mainWindow = mainWindow;
            m_szEngineName = szEngineName;
        }

        //---------------------------------------------------------------------

        public uint m_getData(byte[] byBuffer, int buffIndex, int nBytes) {

            // Entries are located from the header size constant onward, not from where the reader
            // stops after its 24 bytes.
            uint cnt = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CLIENT;
            MemoryStream msData = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader brBuffer = new BinaryReader(msData);

            m_index = (uint)brBuffer.ReadInt32();
            m_clientId = (uint)brBuffer.ReadInt32();
            // These two counts are read before the lists they size. A wrong value here shifts
            // where every later record in the device is looked for.
            m_initCnt = (uint)brBuffer.ReadInt32();
            m_tgtCnt = (uint)brBuffer.ReadInt32();
            m_reserved = (uint)brBuffer.ReadInt32();
            m_reserved_1 = (uint)brBuffer.ReadInt32();

            if (m_initCnt > 0) {
                // The count is cast to int, so a value of 2^31 or more becomes negative and the
                // loop runs zero times. The same applies to the target loop below.
                for (int i = 0; i < (int)m_initCnt; i++) {
                    SsMgmtConfigEngineOneDeviceClientAssWwpn initAssWwpn =
                        new SsMgmtConfigEngineOneDeviceClientAssWwpn(
                            m_mainWindow, m_szEngineName);
                    int nBuffIndex = buffIndex + (int)cnt;
                    int nBuffBytes = nBytes - (int)cnt;
                    // A negative remainder shows a message box and appends an unparsed entry. cnt
                    // does not advance.
                    if (nBuffBytes < 0) {
                        System.Windows.Forms.MessageBox.Show(
                            "[CONFIG_ONE_DEVICE_CLIENT] INIT: Bad size to read ("
                                + nBuffBytes + ")");
                    } else {
                        uint nBytesReceived = initAssWwpn.m_getData(
                            byBuffer, nBuffIndex, nBuffBytes);
                        cnt += nBytesReceived;
                    }
                    m_initList.Add(initAssWwpn);
                }
            }

            // Target entries follow the last initiator entry. Their offsets depend on every
            // initiator having reported its length.
            if (m_tgtCnt > 0) {
                for (int i = 0; i < (int)m_tgtCnt; i++) {
                    SsMgmtConfigEngineOneDeviceClientAssWwpn tgtAssWwpn =
                        new SsMgmtConfigEngineOneDeviceClientAssWwpn(
                            m_mainWindow, m_szEngineName);
                    int nBuffIndex = buffIndex + (int)cnt;
                    int nBuffBytes = nBytes - (int)cnt;
                    if (nBuffBytes < 0) {
                        System.Windows.Forms.MessageBox.Show(
                            "[CONFIG_ONE_DEVICE_CLIENT] TGT: Bad size to read ("
                                + nBuffBytes + ")");
                    } else {
                        uint nBytesReceived = tgtAssWwpn.m_getData(
                            byBuffer, nBuffIndex, nBuffBytes);
                        cnt += nBytesReceived;
                    }
                    m_tgtList.Add(tgtAssWwpn);
                }
            }

            // The total covers the header constant and every parsed initiator and target entry.
            return cnt;
        }

        //---------------------------------------------------------------------
    }
}
