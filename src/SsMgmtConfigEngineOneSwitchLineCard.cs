/*
 * Parses one line-card record: two 32-bit fields (8 bytes) followed by m_portCnt port records.
 * Each port is read at buffIndex plus a running count that starts at the line-card header size
 * constant and grows by the size the port reports. The sum is returned to the owning switch, which
 * uses it to place the next line card or zone set.
 */
using System.IO;
using System.Collections;

//-----------------------------------------------------------------------------
namespace SsMgmtAgentNamespace
{
    public class SsMgmtConfigEngineOneSwitchLineCard:BaseObject
    {
        //---/ Instance Variables /------------------------------------------

        public uint m_index;
        public uint m_portCnt;

        private SsConsoleMainWindow m_mainWindow = null;

        public string m_szEngineName = "";

        public ArrayList m_portList = new ArrayList();

        //---/ Constructors /------------------------------------------------

        public SsMgmtConfigEngineOneSwitchLineCard() { }
        public SsMgmtConfigEngineOneSwitchLineCard(
            SsConsoleMainWindow mainWindow, string szEngineName
        ) {
            m_mainWindow = mainWindow;
            m_szEngineName = szEngineName;
        }

        //---------------------------------------------------------------------

        public uint m_getData(byte[] byBuffer, int buffIndex, int nBytes) {

            // Ports start at buffIndex plus this constant, not 8 bytes in, so the constant sets
            // the gap before the first port.
            uint cnt = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_LINECARD;
            MemoryStream msData = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader brBuffer = new BinaryReader(msData);

            m_index = (uint)brBuffer.ReadInt32();
            m_portCnt = (uint)brBuffer.ReadInt32();

            if (m_portCnt > 0) {
                // The count is cast to int, so a value of 2^31 or more becomes negative and no
                // port is read.
                for (int i = 0; i < (int)m_portCnt; i++) {
                    SsMgmtConfigEngineOneSwitchLineCardPort port =
                        new SsMgmtConfigEngineOneSwitchLineCardPort(
                            m_mainWindow, m_szEngineName);
                    // Each port returns the same size constant P, so port k starts at buffIndex +
                    // header constant + k·P.
                    int nBuffIndex = buffIndex + (int)cnt;
                    int nBuffBytes = nBytes - (int)cnt;
                    // A negative remainder only shows a message box. The port is still added with
                    // default fields, and cnt does not grow.
                    if (nBuffBytes < 0) {
                        System.Windows.Forms.MessageBox.Show(
                            "[CONFIG_ONE_DEVICE_CHIP] Bad size to read ("
                                + nBuffBytes + ")");
                    } else {
                        uint nBytesReceived = port.m_getData(
                            byBuffer, nBuffIndex, nBuffBytes);
                        cnt += nBytesReceived;
                    }
                    m_portList.Add(port);
                }
            }

            // For a line card with n ports this is the header constant plus n times the port size
            // constant, unless a port was skipped.
            return cnt;
        }

        //---------------------------------------------------------------------
    }
}
