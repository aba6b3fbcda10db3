/*
 * Parses one device record and the chip, LUN and client records nested behind it. m_getData reads
 * twelve 32-bit fields and three 32-byte names (144 bytes) and decodes the names as UTF-8. It then
 * parses m_chipCnt chips, m_lunCnt LUNs and m_clientCnt clients in that order, each starting where
 * the previous record ended. The value returned is the header size constant plus what each child
 * reported. The property header adds that value to its running offset to find the next device or
 * CPU option.
 */
using System.IO;
using System.Collections;

//-----------------------------------------------------------------------------
namespace SsMgmtAgentNamespace
{
    public class SsMgmtConfigEngineOneDevice:BaseObject
    {
        //---/ Instance Variables /------------------------------------------

        public uint m_index;
        /// <summary>
        /// Of the counts read, only m_chipCnt, m_lunCnt and m_clientCnt decide how many child
        /// records follow. The port and CPU counts and indices are stored exactly as read.
        /// </summary>
        public uint m_chipCnt;
        public uint m_chipPortCnt;
        public uint m_deviceCpuIndex;
        public uint m_chipCpuIndex;
        public uint m_deviceCpuCnt;
        public uint m_chipCpuCnt;
        public uint m_lunCnt;
        public uint m_clientCnt;
        public uint m_reserved;
        public uint m_reserved_1;
        public uint m_reserved_2;

        private SsConsoleMainWindow m_mainWindow = null;

        public string m_szEngineName = "";

        public byte[] m_byDeviceCpuName = new byte[32];
        public byte[] m_byChipCpuName = new byte[32];
        public byte[] m_byAliasName = new byte[32];

        public string m_szAliasName = "";
        public string m_szDeviceCpuName = "";
        public string m_szChipCpuName = "";

        /// <summary>
        /// Each list receives one entry per count, in buffer order. Entries whose parse was skipped
        /// for lack of bytes are included, with default fields.
        /// </summary>
        public ArrayList m_chipList = new ArrayList();
        public ArrayList m_lunList = new ArrayList();
        public ArrayList m_clientList = new ArrayList();

        //---/ Constructors /------------------------------------------------

        public SsMgmtConfigEngineOneDevice() { }
        public SsMgmtConfigEngineOneDevice(
            SsConsoleMainWindow mainWindow, string szEngineName
        ) {
            m_mainWindow = mainWindow;
            m_szEngineName = szEngineName;
        }

        //---------------------------------------------------------------------

        public uint m_getData(byte[] byBuffer, int buffIndex, int nBytes) {

            // The first chip is placed at buffIndex plus the header size constant, however far the
            // reader below actually moves. The 144 bytes read here must therefore fit inside that
            // constant.
            uint cnt = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE;
            // Reads are relative to buffIndex. nBytes counts what remains of the caller's slice
            // from there, so children get nBytes minus cnt.
            MemoryStream msData = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader brBuffer = new BinaryReader(msData);

            // The order of these reads defines the wire layout. Reordering them changes which
            // bytes land in which field.
            m_index = (uint)brBuffer.ReadInt32();
            m_chipCnt = (uint)brBuffer.ReadInt32();
            m_chipPortCnt = (uint)brBuffer.ReadInt32();
            m_deviceCpuIndex = (uint)brBuffer.ReadInt32();
            m_chipCpuIndex = (uint)brBuffer.ReadInt32();
            m_deviceCpuCnt = (uint)brBuffer.ReadInt32();
            m_chipCpuCnt = (uint)brBuffer.ReadInt32();
            m_lunCnt = (uint)brBuffer.ReadInt32();
            m_clientCnt = (uint)brBuffer.ReadInt32();
            m_reserved = (uint)brBuffer.ReadInt32();
            m_reserved_1 = (uint)brBuffer.ReadInt32();
            m_reserved_2 = (uint)brBuffer.ReadInt32();
            m_byDeviceCpuName = brBuffer.ReadBytes(32);
            m_byChipCpuName = brBuffer.ReadBytes(32);
            m_byAliasName = brBuffer.ReadBytes(32);

            char[] cThDeviceCpuName = new char[32];
            System.Text.Decoder encoding =
                System.Text.Encoding.UTF8.GetDecoder();
            // All 32 bytes are decoded into a 32-char array, so the resulting string is always 32
            // chars long. Slots the decoder did not write remain '\0'. The same holds for the chip
            // CPU name and alias decoded next.
            encoding.GetChars(m_byDeviceCpuName, 0, 32, cThDeviceCpuName, 0);
            m_szDeviceCpuName = new string(cThDeviceCpuName);

            char[] cThChipCpuName = new char[32];
            System.Text.Decoder encoding_1 =
                System.Text.Encoding.UTF8.GetDecoder();
            encoding_1.GetChars(m_byChipCpuName, 0, 32, cThChipCpuName, 0);
            m_szChipCpuName = new string(cThChipCpuName);

            char[] cThAliasName = new char[32];
            System.Text.Decoder encoding_2 =
                System.Text.Encoding.UTF8.GetDecoder();
            encoding_2.GetChars(m_byAliasName, 0, 32, cThAliasName, 0);
            m_szAliasName = new string(cThAliasName);

            // Chips, LUNs and clients share one running cnt, so this order must match the order in
            // which the records sit in the buffer.
            if (m_chipCnt > 0) {
                for (int i = 0; i < m_chipCnt; i++) {
                    SsMgmtConfigEngineOneDeviceChip chip =
                        new SsMgmtConfigEngineOneDeviceChip(
                            m_mainWindow, m_szEngineName);
                    // Example: if the header constant were 144 and two chips returned 60 bytes
                    // each, the first LUN would start at buffIndex + 264 with nBytes - 264 bytes
                    // left.
                    int nBuffIndex = buffIndex + (int)cnt;
                    int nBuffBytes = nBytes - (int)cnt;
                    // When cnt has run past nBytes, a message box is shown and the chip is still
                    // added unparsed. cnt stays put, so the LUN and client loops hit the same
                    // negative remainder.
                    if (nBuffBytes < 0) {
                        System.Windows.Forms.MessageBox.Show(
                            "[CONFIG_ONE_DEVICE] CHIP: Bad size to read ("
                                + nBuffBytes + ")");
                    } else {
                        uint nBytesReceived = chip.m_getData(
                            byBuffer, nBuffIndex, nBuffBytes);
                        cnt += nBytesReceived;
                    }
                    m_chipList.Add(chip);
                }
            }

            // LUN records start right after the last chip, at whatever cnt the chip loop left.
            if (m_lunCnt > 0) {
                for (int i = 0; i < m_lunCnt; i++) {
                    SsMgmtConfigEngineOneDeviceLun lun =
                        new SsMgmtConfigEngineOneDeviceLun(
                            m_mainWindow, m_szEngineName);
                    int nBuffIndex = buffIndex + (int)cnt;
                    int nBuffBytes = nBytes - (int)cnt;
                    if (nBuffBytes < 0) {
                        System.Windows.Forms.MessageBox.Show(
                            "[CONFIG_ONE_DEVICE] LUN: Bad size to read ("
                                + nBuffBytes + ")");
                    } else {
                        uint nBytesReceived = lun.m_getData(
                            byBuffer, nBuffIndex, nBuffBytes);
                        cnt += nBytesReceived;
                    }
                    m_lunList.Add(lun);
                }
            }

            // Client records vary in size because each carries its own initiator and target lists.
            // The value each client returns is therefore essential for the next client's offset.
            if (m_clientCnt > 0) {
                for (int i = 0; i < m_clientCnt; i++) {
                    SsMgmtConfigEngineOneDeviceClient client =
                        new SsMgmtConfigEngineOneDeviceClient(
                            m_mainWindow, m_szEngineName);
                    int nBuffIndex = buffIndex + (int)cnt;
                    int nBuffBytes = nBytes - (int)cnt;
                    if (nBuffBytes < 0) {
                        System.Windows.Forms.MessageBox.Show(
                            "[CONFIG_ONE_DEVICE] CLIENT: Bad size to read ("
                                + nBuffBytes + ")");
                    } else {
                        uint nBytesReceived = client.m_getData(
                            byBuffer, nBuffIndex, nBuffBytes);
                        cnt += nBytesReceived;
                    }
                    m_clientList.Add(client);
                }
            }

            // Returns the header constant plus every parsed child's length, which becomes the
            // parent's step to the next device.
            return cnt;
        }

        //---------------------------------------------------------------------
    }
}
