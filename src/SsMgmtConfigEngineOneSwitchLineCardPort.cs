/*
 * Decodes one fixed-size switch port record: twelve 32-bit fields, then an 8-byte WWPN and an
 * 8-byte WWNN, 64 bytes read. Both 8-byte values are rendered as colon-separated uppercase hex
 * strings. The method returns the port size constant, which the line card uses to step to the next
 * port.
 */
using System;
using System.IO;

//-----------------------------------------------------------------------------
namespace SsMgmtAgentNamespace
{
    public class SsMgmtConfigEngineOneSwitchLineCardPort:BaseObject
    {
        //---/ Instance Variables /------------------------------------------

        public uint m_index;
        public uint m_portType;
        /// <summary>
        /// These preset values of 2 last only until m_getData overwrites them from the buffer. A
        /// port added unparsed by the line card keeps them.
        /// </summary>
        public uint m_connMode = 2;
        public uint m_rxBufCnt;
        public uint m_exchCnt;
        public uint m_execution;
        public uint m_dataRate = 2;
        public uint m_frameSize;
        public uint m_tgtLuns;
        public uint m_function;
        public uint m_reserved;
        public uint m_reserved_1;

        private SsConsoleMainWindow m_mainWindow = null;

        public byte[] m_wwpn = new byte[8];
        public byte[] m_wwnn = new byte[8];

        public string m_szEngineName = "";

        public string m_szWwpn = "";
        public string m_szWwnn = "";

        //---/ Constructors /------------------------------------------------

        public SsMgmtConfigEngineOneSwitchLineCardPort() { }
        public SsMgmtConfigEngineOneSwitchLineCardPort(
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

            Array.Clear(m_wwpn, 0, 8);
            Array.Clear(m_wwnn, 0, 8);

            // Wire order differs from declaration order: m_rxBufCnt, m_exchCnt and m_execution
            // come before m_connMode and m_dataRate. Follow these reads, not the field list, when
            // changing the layout.
            m_index = (uint)brBuffer.ReadInt32();
            m_portType = (uint)brBuffer.ReadInt32();
            m_rxBufCnt = (uint)brBuffer.ReadInt32();
            m_exchCnt = (uint)brBuffer.ReadInt32();
            m_execution = (uint)brBuffer.ReadInt32();
            m_connMode = (uint)brBuffer.ReadInt32();
            m_dataRate = (uint)brBuffer.ReadInt32();
            m_frameSize = (uint)brBuffer.ReadInt32();
            m_tgtLuns = (uint)brBuffer.ReadInt32();
            m_function = (uint)brBuffer.ReadInt32();
            m_reserved = (uint)brBuffer.ReadInt32();
            m_reserved_1 = (uint)brBuffer.ReadInt32();
            // ReadBytes returns fewer than 8 bytes if the slice ends early. The loop below then
            // throws IndexOutOfRangeException.
            m_wwpn = brBuffer.ReadBytes(8);
            m_wwnn = brBuffer.ReadBytes(8);

            // Both strings are built in one pass. Each becomes eight hex pairs joined by ':', 23
            // chars, provided it started empty, as it does on the new instance the line card
            // creates for every port.
            for (int i = 0; i <= 7; i++) {
                if (i == 7) {
                    m_szWwpn += m_wwpn[i].ToString("X2");
                    m_szWwnn += m_wwnn[i].ToString("X2");
                } else {
                    m_szWwpn += m_wwpn[i].ToString("X2") + ":";
                    m_szWwnn += m_wwnn[i].ToString("X2") + ":";
                }
            }

            // The return value is the port size constant rather than the 64 bytes read, so that
            // constant alone spaces consecutive ports.
            cnt += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_LINECARD_PORT;
            return cnt;
        }

        //---------------------------------------------------------------------
    }
}
