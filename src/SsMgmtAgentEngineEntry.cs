/*
 * Defines records for engines and engine templates, each named after a directory, and a parser
 * that reads a 40-byte add-new-engine request out of a received buffer: a 32-byte template name
 * followed by two 32-bit values.
 */
using System.Windows.Forms;
using System.Net.Sockets;
using System.IO;
using System.Linq;

namespace SsMgmtAgentNamespace
{
    public partial class SsMgmtAgent : Form
    {
        // Engine list from "SimSANs_Engines" directory
        public class SS_ENGINE_ENTRY
        {
            /// <summary>
            /// The constructor does not set this, so it starts at 0.
            /// </summary>
            public uint m_engineState;
            public string m_szEngineName = "";

            public
           SS_ENGINE_ENTRY(string dirName)
            {
                m_szEngineName = dirName;
            }
        } // class SS_ENGINE_ENTRY ends

        // engine template list with valid flag
        public class SS_ENGINE_TEMPLATE_ENTRY
        {
            /// <summary>
            /// Starts false, because the constructor only records the name.
            /// </summary>
            public bool m_bEntryValid; // template exists or not
            public string m_szEngineName = "";

            public
           SS_ENGINE_TEMPLATE_ENTRY(string dirName)
            {
                m_szEngineName = dirName;
            }
        } // class SS_ENGINE_TEMPLATE_ENTRY ends

        public class SS_MGMT_ADD_NEW_ENGINE
        {
            public byte[] szTemplateName = new byte[32];
            public uint uiTemplateValid;
            public uint uiTemplateActualSize;

            // constructor to get data out of buffer
            public SS_MGMT_ADD_NEW_ENGINE
               (byte[] byBuffer, int buffIndex, int nReceived)
            {
                // Reads only the window from buffIndex for nReceived bytes; the stream constructor
                // throws if that window runs past the end of the array.
                MemoryStream memStr = new MemoryStream(byBuffer,
                            buffIndex, nReceived);

                BinaryReader binRdr = new BinaryReader(memStr);

                // ReadBytes replaces the preallocated array and returns fewer than 32 bytes if the
                // window is short, and the ReadInt32 calls below then throw EndOfStreamException.
                szTemplateName = binRdr.ReadBytes(32);
                // Read as little-endian signed ints and cast to uint, so raw bytes FF FF FF FF
                // become uint.MaxValue rather than -1.
                uiTemplateValid = (uint)binRdr.ReadInt32();
                uiTemplateActualSize = (uint)binRdr.ReadInt32();
            }
        } // class SS_MGMT_ADD_NEW_ENGINE
    }
}
