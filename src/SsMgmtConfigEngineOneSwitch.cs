/*
 * Parses one switch record together with its line cards and zone sets. m_getData reads sixteen
 * 32-bit fields, an 8-byte WWN and three 32-byte names (168 bytes). It formats the WWN as
 * colon-separated hex and decodes the names as UTF-8. It then parses m_lineCardCnt line cards and
 * m_zoneSetCnt zone sets in that order. Each is placed at buffIndex plus a running count that
 * starts at the header size constant and grows by each child's reported length. The total is
 * returned so a caller can step to the next record.
 */
using System;
using System.IO;
using System.Collections;

//-----------------------------------------------------------------------------
namespace SsMgmtAgentNamespace
{
    public class SsMgmtConfigEngineOneSwitch:BaseObject
    {
        //---/ Instance Variables /------------------------------------------

        public uint m_index;
        /// <summary>
        /// Only m_lineCardCnt and m_zoneSetCnt drive parsing. The other counts and indices,
        /// m_activeZoneSet, m_domainId, m_ratov and m_edtov are stored exactly as read.
        /// </summary>
        public uint m_lineCardCnt;
        public uint m_lineCardPortCnt;
        public uint m_switchCpuIndex;
        public uint m_lineCardCpuIndex;
        public uint m_switchCpuCnt;
        public uint m_lineCardCpuCnt;
        public uint m_zoneSetCnt;
        public uint m_activeZoneSet;
        public uint m_domainId;
        public uint m_ratov;
        public uint m_edtov;
        public uint m_reserved;
        public uint m_reserved_1;
        public uint m_reserved_2;
        public uint m_reserved_3;

        private SsConsoleMainWindow m_mainWindow = null;

        public string m_szEngineName = "";

        public byte[] m_byWwn = new byte[8];
        public byte[] m_bySwitchCpuName = new byte[32];
        public byte[] m_byLineCardCpuName = new byte[32];
        public byte[] m_byAliasName = new byte[32];

        public string m_szWwn = "";
        public string m_szAliasName = "";
        public string m_szSwitchCpuName = "";
        public string m_szLineCardCpuName = "";

        /// <summary>
        /// Line cards and zone sets are appended in buffer order, one per count, including any left
        /// unparsed for lack of bytes.
        /// </summary>
        public ArrayList m_lineCardList = new ArrayList();
        public ArrayList m_zoneSetList = new ArrayList();

        //---/ Constructors /------------------------------------------------

        public SsMgmtConfigEngineOneSwitch() { }
        public SsMgmtConfigEngineOneSwitch(
            SsConsoleMainWindow mainWindow, string szEngineName
        ) {
            m_mainWindow = mainWindow;
            m_szEngineName = szEngineName;
        }

        //---------------------------------------------------------------------

        public uint m_getData(byte[] byBuffer, int buffIndex, int nBytes) {

            // Children start at buffIndex plus this constant. The 168 bytes read below must fit
            // inside it.
            uint cnt = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH;
            MemoryStream msData = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader brBuffer = new BinaryReader(msData);

            Array.Clear(m_byWwn, 0, 8);

            // The sequence of reads here is the record layout; inserting or moving a read shifts
            // every later field.
            m_index = (uint)brBuffer.ReadInt32();
            m_lineCardCnt = (uint)brBuffer.ReadInt32();
            m_lineCardPortCnt = (uint)brBuffer.ReadInt32();
            m_switchCpuIndex = (uint)brBuffer.ReadInt32();
            m_lineCardCpuIndex = (uint)brBuffer.ReadInt32();
            m_switchCpuCnt = (uint)brBuffer.ReadInt32();
            m_lineCardCpuCnt = (uint)brBuffer.ReadInt32();
            m_zoneSetCnt = (uint)brBuffer.ReadInt32();
            m_activeZoneSet = (uint)brBuffer.ReadInt32();
            m_domainId = (uint)brBuffer.ReadInt32();
            m_ratov = (uint)brBuffer.ReadInt32();
            m_edtov = (uint)brBuffer.ReadInt32();
            m_reserved = (uint)brBuffer.ReadInt32();
            m_reserved_1 = (uint)brBuffer.ReadInt32();
            m_reserved_2 = (uint)brBuffer.ReadInt32();
            m_reserved_3 = (uint)brBuffer.ReadInt32();
            // ReadBytes returns fewer than 8 bytes if the slice ends early. In that case the
            // formatting loop below throws IndexOutOfRangeException.
            m_byWwn = brBuffer.ReadBytes(8);
            m_bySwitchCpuName = brBuffer.ReadBytes(32);
            m_byLineCardCpuName = brBuffer.ReadBytes(32);
            m_byAliasName = brBuffer.ReadBytes(32);

            // Each byte becomes two uppercase hex digits, with ':' between bytes and none after
            // the last. For example, 01 23 45 67 89 AB CD EF gives "01:23:45:67:89:AB:CD:EF". The
            // text is appended, so the result is those 23 chars only if m_szWwn was empty before
            // the call.
            for (int i = 0; i <= 7; i++) {
                if (i == 7) {
                    m_szWwn += m_byWwn[i].ToString("X2");
                } else {
                    m_szWwn += m_byWwn[i].ToString("X2") + ":";
                }
            }

            char[] cThSwitchCpuName = new char[32];
            System.Text.Decoder encoding_1 =
                System.Text.Encoding.UTF8.GetDecoder();
            // Each 32-byte name decodes into a 32-char array, so each string is always 32 chars,
            // with '\0' in slots the decoder did not fill.
            encoding_1.GetChars(m_bySwitchCpuName, 0, 32, cThSwitchCpuName, 0);
            m_szSwitchCpuName = new string(cThSwitchCpuName);

            char[] cThLineCardCpuName = new char[32];
            System.Text.Decoder encoding_2 =
                System.Text.Encoding.UTF8.GetDecoder();
            encoding_2.GetChars(m_byLineCardCpuName, 0, 32, cThLineCardCpuName, 0);
            m_szLineCardCpuName = new string(cThLineCardCpuName);

            char[] cThAliasName = new char[32];
            System.Text.Decoder encoding =
                System.Text.Encoding.UTF8.GetDecoder();
            encoding.GetChars(m_byAliasName, 0, 32, cThAliasName, 0);
            m_szAliasName = new string(cThAliasName);

            // Line cards precede zone sets in the buffer. Each line card's reported length already
            // includes its ports.
            if (m_lineCardCnt > 0) {
                for (int i = 0; i < m_lineCardCnt; i++) {
                    SsMgmtConfigEngineOneSwitchLineCard lineCard =
                        new SsMgmtConfigEngineOneSwitchLineCard(
                            m_mainWindow, m_szEngineName);
                    // Example: if the header constant were 168 and two line cards reported 40 and
                    // 72 bytes, the first zone set would start at buffIndex + 280 with nBytes -
                    // 280 bytes.
                    int nBuffIndex = buffIndex + (int)cnt;
                    int nBuffBytes = nBytes - (int)cnt;
                    // A negative remainder shows a message box and adds the line card unparsed.
                    // cnt is unchanged, so the zone set loop then sees the same shortfall.
                    if (nBuffBytes < 0) {
                        System.Windows.Forms.MessageBox.Show(
                            "[CONFIG_ONE_SWITCH] LC: Bad size to read ("
                                + nBuffBytes + ")");
                    } else {
                        uint nBytesReceived = lineCard.m_getData(
                            byBuffer, nBuffIndex, nBuffBytes);
                        cnt += nBytesReceived;
                    }
                    m_lineCardList.Add(lineCard);
                }
            }

            // A zone set's reported length includes its zones and their members, so a single zone
            // set can advance cnt by many records.
            if (m_zoneSetCnt > 0) {
                for (int i = 0; i < m_zoneSetCnt; i++) {
                    SsMgmtConfigEngineOneSwitchZoneSet zoneSet =
                        new SsMgmtConfigEngineOneSwitchZoneSet(
                            m_mainWindow, m_szEngineName);
                    int nBuffIndex = buffIndex + (int)cnt;
                    int nBuffBytes = nBytes - (int)cnt;
                    if (nBuffBytes < 0) {
                        System.Windows.Forms.MessageBox.Show(
                            "[CONFIG_ONE_SWITCH] ZS: Bad size to read ("
                                + nBuffBytes + ")");
                    } else {
                        uint nBytesReceived = zoneSet.m_getData(
                            byBuffer, nBuffIndex, nBuffBytes);
                        cnt += nBytesReceived;
                    }
                    m_zoneSetList.Add(zoneSet);
                }
            }

            // Returns the header constant plus every parsed child's length.
            return cnt;
        }

        //---------------------------------------------------------------------
    }
}
