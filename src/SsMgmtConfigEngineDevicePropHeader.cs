/*
 * Parses a device-property block: a 16-byte header of four counts, followed by three back-to-back
 * lists of child records. m_getData reads the counts, then walks the buffer with a running byte
 * count. Each child gets the rest of the slice, and the length the child reports is added to the
 * count. Devices come first, then device CPU options, then chip CPU options. Every child receives
 * this object's window and engine name, and the grand total is returned so the caller can step
 * past the whole block.
 */
using System.IO;
using System.Collections;

//-----------------------------------------------------------------------------
namespace SsMgmtAgentNamespace
{
    public class SsMgmtConfigEngineDevicePropHeader:BaseObject
    {
        //---/ Instance Variables /------------------------------------------

        public uint m_numDevices;
        public uint m_deviceCpuOptCnt;
        public uint m_chipCpuOptCnt;
        public uint m_reserved;

        private SsConsoleMainWindow m_mainWindow = null;

        public string m_szEngineName = "";

        /// <summary>
        /// The lists fill in buffer order and are not cleared by m_getData, so each entry's
        /// position matches its position on the wire.
        /// </summary>
        public ArrayList m_deviceList = new ArrayList();
        public ArrayList m_deviceCpuOptList = new ArrayList();
        public ArrayList m_chipCpuOptList = new ArrayList();

        //---/ Constructors /------------------------------------------------

        public SsMgmtConfigEngineDevicePropHeader() { }
        public SsMgmtConfigEngineDevicePropHeader(
            SsConsoleMainWindow mainWindow, string szEngineName
        ) {
            m_mainWindow = mainWindow;
            m_szEngineName = szEngineName;
        }

        //---------------------------------------------------------------------

        public uint m_getData(byte[] byBuffer, int buffIndex, int nBytes) {

            // The running count starts at the header size constant, not at the 16 bytes read
            // below. The first device is therefore looked for at buffIndex plus that constant.
            uint cnt = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_DEVICE_PROP_HEADER;
            MemoryStream msData = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader brBuffer = new BinaryReader(msData);

            m_numDevices = (uint)brBuffer.ReadInt32();
            m_deviceCpuOptCnt = (uint)brBuffer.ReadInt32();
            m_chipCpuOptCnt = (uint)brBuffer.ReadInt32();
            m_reserved = (uint)brBuffer.ReadInt32();

            if (m_numDevices > 0) {
                // Comparing the int i with the uint count promotes both to long, so counts of 2^31
                // and above still drive the loop.
                for (int i = 0; i < m_numDevices; i++) {
                    SsMgmtConfigEngineOneDevice device =
                        new SsMgmtConfigEngineOneDevice(
                            m_mainWindow, m_szEngineName);
                    // Example: with buffIndex 100, a header constant of 16 and a first device
                    // reporting 200 bytes, the second device starts at 316 and gets nBytes - 216
                    // bytes.
                    int nBuffIndex = buffIndex + (int)cnt;
                    int nBuffBytes = nBytes - (int)cnt;
                    // A negative remainder only shows a message box. The unparsed device is still
                    // added with default fields, and cnt does not grow, so every later child sees
                    // the same shortfall and shows its own box. A remainder of exactly 0 reaches
                    // m_getData, whose first ReadInt32 throws EndOfStreamException.
                    if (nBuffBytes < 0) {
                        System.Windows.Forms.MessageBox.Show(
                            "[CONFIG_DEVICE_PROP] DEV_LIST: Bad size to read ("
                                + nBuffBytes + ")");
                    } else {
                        uint nBytesReceived = device.m_getData(
                            byBuffer, nBuffIndex, nBuffBytes);
                        cnt += nBytesReceived;
                    }
                    m_deviceList.Add(device);
                }
            }

            // The three loops run in wire order. Each child starts at buffIndex + cnt, so this
            // list can only be located after every device has reported its length.
            if (m_deviceCpuOptCnt > 0) {
                for (int i = 0; i < m_deviceCpuOptCnt; i++) {
                    // Both CPU option lists use the same fixed-size record type. Only the target
                    // list and the message text differ.
                    SsMgmtConfigEngineDeviceCpuOpt opt =
                        new SsMgmtConfigEngineDeviceCpuOpt(
                            m_mainWindow, m_szEngineName);
                    int nBuffIndex = buffIndex + (int)cnt;
                    int nBuffBytes = nBytes - (int)cnt;
                    if (nBuffBytes < 0) {
                        System.Windows.Forms.MessageBox.Show(
                            "[CONFIG_DEVICE_PROP] DEV_CPU_OPT: "
                                + "Bad size to read (" + nBuffBytes + ")");
                    } else {
                        uint nBytesReceived = opt.m_getData(
                            byBuffer, nBuffIndex, nBuffBytes);
                        cnt += nBytesReceived;
                    }
                    m_deviceCpuOptList.Add(opt);
                }
            }

            if (m_chipCpuOptCnt > 0) {
                for (int i = 0; i < m_chipCpuOptCnt; i++) {
                    SsMgmtConfigEngineDeviceCpuOpt opt =
                        new SsMgmtConfigEngineDeviceCpuOpt(
                            m_mainWindow, m_szEngineName);
                    int nBuffIndex = buffIndex + (int)cnt;
                    int nBuffBytes = nBytes - (int)cnt;
                    if (nBuffBytes < 0) {
                        System.Windows.Forms.MessageBox.Show(
                            "[CONFIG_DEVICE_PROP] CHIP_CPU_OPT: "
                                + "Bad size to read (" + nBuffBytes + ")");
                    } else {
                        uint nBytesReceived = opt.m_getData(
                            byBuffer, nBuffIndex, nBuffBytes);
                        cnt += nBytesReceived;
                    }
                    m_chipCpuOptList.Add(opt);
                }
            }

            // The total is the header constant plus whatever each parsed child returned. Children
            // skipped for a negative remainder add nothing.
            return cnt;
        }

        //---------------------------------------------------------------------
    }
}
