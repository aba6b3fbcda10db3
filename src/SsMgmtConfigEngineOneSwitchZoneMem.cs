/*
 * Decodes one fixed-size zone member: four 32-bit fields and an 8-byte WWN (24 bytes read), with
 * the WWN rendered as colon-separated uppercase hex. It returns the member size constant so the
 * parent zone can step to the next member.
 */
using System;
using System.IO;

//-----------------------------------------------------------------------------
namespace SsMgmtAgentNamespace
{
    public class SsMgmtConfigEngineOneSwitchZoneMem:BaseObject
    {
        //---/ Instance Variables /------------------------------------------

        public uint m_index;
        public uint m_memType;
        public uint m_portId;
        public uint m_reserved;

        private SsConsoleMainWindow m_mainWindow = null;

        public byte[] m_byWwn = new byte[8];

        public string m_szEngineName = "";

        public string m_szWwn = "";

        //---/ Constructors /------------------------------------------------

        public SsMgmtConfigEngineOneSwitchZoneMem() { }
        public SsMgmtConfigEngineOneSwitchZoneMem(
            SsConsoleMainWindow mainWindow, string szEngineName
        ) {
            m_mainWindow = mainWindow;
            m_szEngineName = szEngineName;
        }

        //---------------------------------------------------------------------

        public uint m_getData(byte[] byBuffer, int buffIndex, int nBytes) {

            uint cnt = 0;
            MemoryStream msData = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader brBuffer = new BinaryReader(msData);

            Array.Clear(m_byWwn, 0, 8);

            m_index = (uint)brBuffer.ReadInt32();
            m_memType = (uint)brBuffer.ReadInt32();
            m_portId = (uint)brBuffer.ReadInt32();
            m_reserved = (uint)brBuffer.ReadInt32();
            // If the slice ends early, ReadBytes returns fewer than 8 bytes, and the loop below
            // throws IndexOutOfRangeException.
            m_byWwn = brBuffer.ReadBytes(8);

            // Each byte becomes two hex digits with ':' between them, e.g. 01 23 45 67 89 AB CD EF
            // gives "01:23:45:67:89:AB:CD:EF". The text is appended, which gives 23 chars on the
            // new instance the zone creates per member.
            for (int i = 0; i <= 7; i++) {
                if (i == 7) {
                    m_szWwn += m_byWwn[i].ToString("X2");
                } else {
                    m_szWwn += m_byWwn[i].ToString("X2") + ":";
                }
            }

            // The parent advances by this constant, not by the 24 bytes read.
            cnt += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_ZONE_MEM;
            return cnt;
        }

        //---------------------------------------------------------------------
    }
}
