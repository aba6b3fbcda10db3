/*
 * Parses one zone record: four 32-bit fields and a 64-byte UTF-8 name (80 bytes), followed by
 * m_zoneMemCnt fixed-size member records. Members are placed at buffIndex plus a running count
 * that starts at the zone header size constant and grows by each member's reported size. The total
 * lets the owning zone set place the next zone.
 */
using System;
using System.IO;
using System.Collections;

//-----------------------------------------------------------------------------
namespace SsMgmtAgentNamespace
{
    public class SsMgmtConfigEngineOneSwitchZone:BaseObject
    {
        //---/ Instance Variables /------------------------------------------

        public uint m_index;
        public uint m_zoneMemCnt;
        public uint m_reserved;
        public uint m_reserved_1;

        private SsConsoleMainWindow m_mainWindow = null;

        public byte[] m_byZoneName = new byte[64];

        public string m_szEngineName = "";

        public ArrayList m_zoneMemList = new ArrayList();

        public string m_szZoneName = "";

        //---/ Constructors /------------------------------------------------

        public SsMgmtConfigEngineOneSwitchZone() { }
        public SsMgmtConfigEngineOneSwitchZone(
            SsConsoleMainWindow mainWindow, string szEngineName
        ) {
            m_mainWindow = mainWindow;
            m_szEngineName = szEngineName;
        }

        //---------------------------------------------------------------------

        public uint m_getData(byte[] byBuffer, int buffIndex, int nBytes) {

            // The first member is located at buffIndex plus this constant, so the 80 bytes read
            // below must fit inside it.
            uint cnt = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_ZONE;
            MemoryStream msData = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader brBuffer = new BinaryReader(msData);

            m_index = (uint)brBuffer.ReadInt32();
            m_zoneMemCnt = (uint)brBuffer.ReadInt32();
            m_reserved = (uint)brBuffer.ReadInt32();
            m_reserved_1 = (uint)brBuffer.ReadInt32();

            m_byZoneName = brBuffer.ReadBytes(64);

            /* Convert the zone name to string */
            char[] cThZoneName = new char[64];
            System.Text.Decoder encoding =
                System.Text.Encoding.UTF8.GetDecoder();
            // 64 bytes of UTF-8 never decode to more than 64 chars. The name string is therefore
            // always 64 chars long, with '\0' in any unfilled slot.
            encoding.GetChars(m_byZoneName, 0, 64, cThZoneName, 0);
            m_szZoneName = new string(cThZoneName);

            if (m_zoneMemCnt > 0) {
                // The int index is compared with the uint count as long, so large counts are not
                // cut off by a sign flip.
                for (int i = 0; i < m_zoneMemCnt; i++) {
                    SsMgmtConfigEngineOneSwitchZoneMem member =
                        new SsMgmtConfigEngineOneSwitchZoneMem(
                            m_mainWindow, m_szEngineName);
                    // Every member returns the same size constant M, so member k starts at
                    // buffIndex + header constant + k·M.
                    int nBuffIndex = buffIndex + (int)cnt;
                    int nBuffBytes = nBytes - (int)cnt;
                    // A negative remainder shows a message box and adds an unparsed member. cnt
                    // stays the same, so later members repeat the message.
                    if (nBuffBytes < 0) {
                        System.Windows.Forms.MessageBox.Show(
                            "[CONFIG_ZONE] Member: Bad size to read ("
                                + nBuffBytes + ")");
                    } else {
                        uint nBytesReceived = member.m_getData(
                            byBuffer, nBuffIndex, nBuffBytes);
                        cnt += nBytesReceived;
                    }
                    m_zoneMemList.Add(member);
                }
            }

            // Returns the header constant plus the sizes of all parsed members, which the zone set
            // adds to its own count.
            return cnt;
        }

        //---------------------------------------------------------------------
    }
}
