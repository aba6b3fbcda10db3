/*
 * Parses one zone set: four 32-bit fields and a 32-byte UTF-8 name (48 bytes), then m_zoneCnt zone
 * records, each of which carries its own members. Zones are located by a running count that starts
 * at the zone-set header size constant and grows by each zone's reported length. The total is
 * returned to the switch so it can find the next zone set.
 */
using System;
using System.IO;
using System.Collections;

//-----------------------------------------------------------------------------
namespace SsMgmtAgentNamespace
{
    public class SsMgmtConfigEngineOneSwitchZoneSet:BaseObject
    {
        //---/ Instance Variables /------------------------------------------

        public uint m_index;
        public uint m_zoneCnt;
        public uint m_reserved;
        public uint m_reserved_1;

        private SsConsoleMainWindow m_mainWindow = null;

        public byte[] m_byZoneSetName = new byte[32];

        public string m_szEngineName = "";

        public ArrayList m_zoneList = new ArrayList();

        public string m_szZoneSetName = "";

        //---/ Constructors /------------------------------------------------

        public SsMgmtConfigEngineOneSwitchZoneSet() { }
        public SsMgmtConfigEngineOneSwitchZoneSet(
            SsConsoleMainWindow mainWindow, string szEngineName
        ) {
            m_mainWindow = mainWindow;
            m_szEngineName = szEngineName;
        }

        //---------------------------------------------------------------------

        public uint m_getData(byte[] byBuffer, int buffIndex, int nBytes) {

            // Zones start at buffIndex plus this constant, which must cover the 48 bytes read
            // below.
            uint cnt = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_ZONE_SET;
            MemoryStream msData = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader brBuffer = new BinaryReader(msData);

            m_index = (uint)brBuffer.ReadInt32();
            m_zoneCnt = (uint)brBuffer.ReadInt32();
            m_reserved = (uint)brBuffer.ReadInt32();
            m_reserved_1 = (uint)brBuffer.ReadInt32();

            m_byZoneSetName = brBuffer.ReadBytes(32);

            /* Convert the zone set name to string */
            char[] cThZoneSetName = new char[32];
            System.Text.Decoder encoding =
                System.Text.Encoding.UTF8.GetDecoder();
            // The 32-char array always suffices for 32 bytes of UTF-8, so the name is always 32
            // chars with '\0' in unwritten slots.
            encoding.GetChars(m_byZoneSetName, 0, 32, cThZoneSetName, 0);
            m_szZoneSetName = new string(cThZoneSetName);

            if (m_zoneCnt > 0) {
                // Zones follow one another directly, each one after the last member of the
                // previous zone.
                for (int i = 0; i < m_zoneCnt; i++) {
                    SsMgmtConfigEngineOneSwitchZone zone =
                        new SsMgmtConfigEngineOneSwitchZone(
                            m_mainWindow, m_szEngineName);
                    // Example: if the header constant were 48 and the first zone reported 120
                    // bytes, the second zone would start at buffIndex + 168 with nBytes - 168
                    // left.
                    int nBuffIndex = buffIndex + (int)cnt;
                    int nBuffBytes = nBytes - (int)cnt;
                    // A negative remainder shows a message box and adds the zone unparsed. cnt
                    // does not move, so each later zone shows the same message.
                    if (nBuffBytes < 0) {
                        System.Windows.Forms.MessageBox.Show(
                            "[CONFIG_ZONE_SET] ZONE: Bad size to read ("
                                + nBuffBytes + ")");
                    } else {
                        uint nBytesReceived = zone.m_getData(
                            byBuffer, nBuffIndex, nBuffBytes);
                        cnt += nBytesReceived;
                    }
                    m_zoneList.Add(zone);
                }
            }

            // Returns the header constant plus each parsed zone's length, members included.
            return cnt;
        }

        //---------------------------------------------------------------------
    }
}
