/*
 * Declares field-only holders for host-side configuration: a CPU profile, an I/O generator
 * profile, an adapter port and an adapter with its port count. No methods act on them here, so
 * every value is filled in by whoever uses them. Each byte array is allocated zero-filled at a
 * fixed length. The two string fields keep text forms of the CPU name and description for the
 * configuration GUI.
 */
using System.IO.Ports;
using System.Windows.Forms;
using System.Net.Sockets;

namespace SsMgmtAgentNamespace
{
    public partial class SsMgmtAgent : Form
    {
        // Host side configuration structure
        public class SsHostCpuOptions
        {
            public uint m_index;
            /// <summary>
            /// The name and description are fixed at 32 and 128 bytes, and both start zero-filled.
            /// </summary>
            public byte[] m_cpuName = new byte[32];
            public byte[] m_cpuDescr = new byte[128];
            public uint m_cpuClock;
            public uint m_cpuNumCore;
            public uint m_cpuCache;
            public uint m_cpuFsb;
            public uint m_scsiScheOne;
            public uint m_drvQueueCmd;
            public uint m_drvStartCmd;
            public uint m_drvCheckSts;
            public uint m_drvDoneCmd;
            public uint m_scsiCompOne;

            // Configuration GUI fields
            public string szFmtCpuName;
            public string szFmtCpuDescr;
        } // class SsHostCpuOptions

        public class SsHostIoGenerator
        {
            public uint m_maxSec;
            public uint m_startSec;
            public uint m_maxOutstdIo;
            public uint m_ioReqSize;
            public uint m_ioReqUnit;
            public uint m_seqRatio;
            public uint m_rdRatio;
            public uint m_burstLen;
            public uint m_burstDelay;
            /// <summary>
            /// Eight bytes, which stay zero until they are set.
            /// </summary>
            public byte[] m_byLunWwn = new byte[8];
        } // class SsHostIoGenerator

        public class SsHostAdapterPort
        {
            public uint m_portIndex;
            public uint m_portType;
            public uint m_recvBuffCnt;
            public uint m_exchCnt;
            public uint m_execThrottle;
            public uint m_connMode;
            public uint m_dataRate;
            public uint m_frameSize;
            public uint m_tgtLuns;
            public uint m_function;
            /// <summary>
            /// The port and node identifiers are eight bytes each and stay zero until filled.
            /// </summary>
            public byte[] m_byWwpn = new byte[8];
            public byte[] m_byWwnn = new byte[8];
        } // class SsHostAdapterPort

        public class SsHostAdapter
        {
            public uint m_adapterIndex;
            /// <summary>
            /// Only a count is held, so nothing here links an adapter to its SsHostAdapterPort
            /// entries.
            /// </summary>
            public uint m_portCnt;
        } // class SsHostAdapter
    } // End of SsMgmtAgent
}
