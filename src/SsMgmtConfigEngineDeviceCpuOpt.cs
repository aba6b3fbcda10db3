/*
 * Parses one fixed-size CPU option record from a byte buffer into public fields. m_getData reads
 * the slice that starts at buffIndex in wire order: sixteen 32-bit integers, a 32-byte name and a
 * 128-byte description, 224 bytes in all. It then decodes both byte fields as UTF-8 text. The
 * property header creates one instance per record and advances its own offset by the value this
 * method returns.
 */
using System.IO;

//-----------------------------------------------------------------------------
namespace SsMgmtAgentNamespace
{
    public class SsMgmtConfigEngineDeviceCpuOpt:BaseObject
    {
        //---/ Instance Variables /------------------------------------------

        public uint m_index;
        public uint m_cpuClock;
        public uint m_cpuNumCores;
        public uint m_cpuCycleInstr;
        public uint m_cache;
        public uint m_fsb;
        public uint m_drvTgtAccReq;
        public uint m_drvTgtHdlReq;
        public uint m_drvTgtHdlDoReq;
        public uint m_scsiTgtHdlOne;
        public uint m_scsiTgtRspOne;
        public uint m_drvTgtRspReq;
        public uint m_drvTgtAccRsp;
        public uint m_reserved;
        public uint m_reserved_1;
        public uint m_reserved_2;

        private SsConsoleMainWindow m_mainWindow = null;

        public string m_szEngineName = "";

        public byte[] m_byOptName = new byte[32];
        public byte[] m_byCpuDescr = new byte[128];

        public string m_szOptName = "";
        public string m_szCpuDescr = "";

        //---/ Constructors /------------------------------------------------

        public SsMgmtConfigEngineDeviceCpuOpt() { }
        /// <summary>
        /// The window and engine name are only stored here. The parameterless form leaves them null
        /// and empty.
        /// </summary>
        public SsMgmtConfigEngineDeviceCpuOpt(
            SsConsoleMainWindow mainWindow, string szEngineName
        ) {
            m_mainWindow = mainWindow;
            m_szEngineName = szEngineName;
        }

        //---------------------------------------------------------------------

        public uint m_getData(byte[] byBuffer, int buffIndex, int nBytes) {

            uint cnt = 0;
            // The stream covers byBuffer from buffIndex for nBytes bytes, so every read is
            // relative to buffIndex. MemoryStream throws ArgumentException if that range runs past
            // the end of byBuffer. ReadInt32 throws EndOfStreamException once fewer than 4 bytes
            // remain.
            MemoryStream msData = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader brBuffer = new BinaryReader(msData);

            // BinaryReader reads each Int32 little-endian, and the cast keeps the same 32 bits as
            // an unsigned value, so a stored -1 shows up as 4294967295. The order of these reads
            // is the record layout.
            m_index = (uint)brBuffer.ReadInt32();
            m_cpuClock = (uint)brBuffer.ReadInt32();
            m_cpuNumCores = (uint)brBuffer.ReadInt32();
            m_cpuCycleInstr = (uint)brBuffer.ReadInt32();
            m_cache = (uint)brBuffer.ReadInt32();
            m_fsb = (uint)brBuffer.ReadInt32();
            m_drvTgtAccReq = (uint)brBuffer.ReadInt32();
            m_drvTgtHdlReq = (uint)brBuffer.ReadInt32();
            m_drvTgtHdlDoReq = (uint)brBuffer.ReadInt32();
            m_scsiTgtHdlOne = (uint)brBuffer.ReadInt32();
            m_scsiTgtRspOne = (uint)brBuffer.ReadInt32();
            m_drvTgtRspReq = (uint)brBuffer.ReadInt32();
            m_drvTgtAccRsp = (uint)brBuffer.ReadInt32();
            m_reserved = (uint)brBuffer.ReadInt32();
            m_reserved_1 = (uint)brBuffer.ReadInt32();
            m_reserved_2 = (uint)brBuffer.ReadInt32();
            m_byOptName = brBuffer.ReadBytes(32);
            m_byCpuDescr = brBuffer.ReadBytes(128);

            // The decoder writes at most one char per byte, so 32 chars always suffice. new string
            // over the whole array always yields 32 chars, with '\0' left in any slot the decoder
            // did not fill, as when multibyte characters give fewer chars than bytes.
            char[] cThOptName = new char[32];
            System.Text.Decoder encoding =
                System.Text.Encoding.UTF8.GetDecoder();
            encoding.GetChars(m_byOptName, 0, 32, cThOptName, 0);
            m_szOptName = new string(cThOptName);

            char[] cThCpuDescr = new char[128];
            System.Text.Decoder encoding_1 =
                System.Text.Encoding.UTF8.GetDecoder();
            encoding_1.GetChars(m_byCpuDescr, 0, 128, cThCpuDescr, 0);
            m_szCpuDescr = new string(cThCpuDescr);

            // The return value is the record size constant, not the 224 bytes the reader consumed,
            // so the parent's next offset rests on that constant. Any field added above must still
            // fit inside it.
            cnt += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_DEVICE_CPUOPT;
            return cnt;
        }

        //---------------------------------------------------------------------
    }
}
