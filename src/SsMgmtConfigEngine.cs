/*
 * Decodes the records of a CONFIG command response from a byte buffer into a tree of objects, and
 * deep-copies those objects. Each record's m_getData opens a BinaryReader over a slice of the
 * shared buffer, reads its fixed little-endian fields and returns a fixed size constant. Records
 * with children then walk their counts. Each child gets the rest of the slice after the bytes used
 * so far, and its returned size is added to the running total. Every record passes the window and
 * engine name from its constructor down to its children. BaseObject.Clone copies public fields by
 * reflection and clones list and dictionary entries too.
 */
namespace SsMgmtAgentNamespace
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Base of every record type here, supplying a reflective Clone; each derived type needs a
    /// public parameterless constructor because Clone builds the copy with
    /// Activator.CreateInstance.
    /// </summary>
    public abstract class BaseObject :
          ICloneable
    {
        /// <summary>
        /// Builds a new instance of the runtime type, then copies each public field, cloning it
        /// when the field type is ICloneable. GetFields() with no flags returns only public fields,
        /// so private m_mainWindow stays null in the copy. ArrayList, Byte[] and String all take
        /// the ICloneable path. Example: a host header with two hosts first gets a new ArrayList
        /// holding the same two references; the IEnumerable pass then swaps each for its own Clone,
        /// which recurses through BaseObject, so the whole tree is copied.
        /// </summary>
        public Object Clone()
        {
            // CreateInstance runs the parameterless constructor, so field initializers run first
            // and every public field is then overwritten below.
            Object objNew = System.Activator.CreateInstance(this.GetType());
            // Both arrays are read from the same runtime type, and index i pairs the source field
            // F with the target fi[i] by position.
            System.Reflection.FieldInfo[] fi = objNew.GetType().GetFields();
            Int32 i = 0;

            foreach (System.Reflection.FieldInfo F in
            this.GetType().GetFields())
            {
                // Tests the declared field type, not the value's runtime type; the second argument
                // makes the interface name match case-insensitively.
                Type ftype = F.FieldType.GetInterface("ICloneable", true);
                if (ftype != null)
                {
                    ICloneable clone = (ICloneable)F.GetValue(this);
                    // For an ArrayList this is a shallow copy: a new list holding the same element
                    // references, which the IEnumerable pass below replaces one by one.
                    fi[i].SetValue(objNew, clone.Clone());
                }
                else
                {
                    // The UInt32 members land here and are copied by value.
                    fi[i].SetValue(objNew, F.GetValue(this));
                }

                // Runs after the copy above, so it works on the field already set in objNew;
                // String is IEnumerable but neither IList nor IDictionary, so strings go no
                // further.
                ftype = F.FieldType.GetInterface("IEnumerable", true);
                if (ftype != null)
                {
                    IEnumerable contents = (IEnumerable)F.GetValue(this);
                    // Byte[] also implements IList, but its boxed Byte elements are not
                    // ICloneable, so arrays stay as the Clone above made them.
                    Type contentsType = fi[i].FieldType.GetInterface("IList", true);
                    Type keyValueType = fi[i].FieldType.GetInterface("IDictionary", true);
                    Int32 j = 0;

                    if (contentsType != null)
                    {/* This is a List */
                        // Reads the list already placed in the clone, so writing octetList[j]
                        // changes the copy and leaves the source list untouched; position j
                        // matches the source because the shallow clone kept the order.
                        IList octetList = (IList)fi[i].GetValue(objNew);
                        foreach (Object obj in contents)
                        {
                            // Uses each element's runtime type; an element that is not ICloneable
                            // keeps the shared reference, and j still advances so later indexes
                            // stay aligned.
                            ftype = obj.GetType().GetInterface("ICloneable", true);
                            if (ftype != null)
                            {
                                ICloneable clone = (ICloneable)obj;
                                octetList[j] = clone.Clone();
                            }
                            j++;
                        }
                    }
                    else if (keyValueType != null)
                    {/* This is a Dictionary */
                        // Entries are replaced by key in the dictionary already set on the clone,
                        // so the source dictionary keeps its own values.
                        IDictionary octetDict = (IDictionary)fi[i].GetValue(objNew);
                        j = 0;
                        foreach (DictionaryEntry Item in contents)
                        {
                            ftype = Item.Value.GetType().GetInterface("ICloneable", true);
                            if (ftype != null)
                            {
                                ICloneable clone = (ICloneable)Item.Value;
                                octetDict[Item.Key] = clone.Clone();
                            }
                            j++;
                        }
                    }
                }

                i++;
            }

            // Returned as Object, so a caller must cast it back to the record type to reach its
            // fields.
            return objNew;
        }
    }

    /// <summary>
    /// One matrix-link record of six 32-bit values, 24 bytes read; it has no children, so its size
    /// is a fixed constant.
    /// </summary>
    public class SsMgmtConfigEngineOneMatrixLink : BaseObject
    {
        /* from the CONFIG cmd rsp packet */
        public UInt32 m_index;
        public UInt32 m_linkType;
        public UInt32 m_nxMxPort;
        public UInt32 m_fxMxPort;
        /// <summary>
        /// The reserved words are read so the reader moves past them; their values are kept but
        /// given no meaning here.
        /// </summary>
        public UInt32 m_reserved;
        public UInt32 m_reserved_1;

        /* below is only for console */
        private SsConsoleMainWindow m_mainWindow;
        /// <summary>
        /// Starts as an empty string so a record made with the parameterless constructor, as Clone
        /// does, never has a null name.
        /// </summary>
        public String m_szEngineName = "";

        /// <summary>
        /// Used by BaseObject.Clone through Activator.CreateInstance; the window stays null.
        /// </summary>
        public SsMgmtConfigEngineOneMatrixLink()
        {
            return;
        }
        /// <summary>
        /// The constructor parent records call, so each child carries the same window and engine
        /// name as its parent.
        /// </summary>
        public SsMgmtConfigEngineOneMatrixLink(SsConsoleMainWindow mainWindow, String szEngineName)
        {
            this.m_mainWindow = mainWindow;
            this.m_szEngineName = szEngineName;
            return;
        }
        /// <summary>
        /// The MemoryStream wraps only the nBytes starting at buffIndex, so a read past that slice
        /// throws EndOfStreamException rather than running into the next record. The return value
        /// is SIZE_MGMT_CONFIG_ENGINE_ONE_MATRIX_LINK, not a count of bytes read, and the parent
        /// adds it to find the next link.
        /// </summary>
        public UInt32 m_getData(Byte[] byBuffer, Int32 buffIndex, Int32 nBytes)
        {
            UInt32 tot_opcode_data_size = 0;

            /* using .Net Binary I/O */
            MemoryStream byMem = new MemoryStream(byBuffer, buffIndex, nBytes);
            // BinaryReader reads Int32 in little-endian order on any host, so the bytes 01 00 00
            // 00 give 1.
            BinaryReader sr = new BinaryReader(byMem);
            // The signed value is cast to UInt32; in an unchecked context the bits are kept, so FF
            // FF FF FF becomes 4294967295.
            this.m_index = (UInt32)sr.ReadInt32();
            this.m_linkType = (UInt32)sr.ReadInt32();
            this.m_nxMxPort = (UInt32)sr.ReadInt32();
            this.m_fxMxPort = (UInt32)sr.ReadInt32();
            this.m_reserved = (UInt32)sr.ReadInt32();
            this.m_reserved_1 = (UInt32)sr.ReadInt32();

            // The parent moves its offset by this constant, so the next link lands in the right
            // place only when it matches the 24 bytes read above.
            tot_opcode_data_size = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_MATRIX_LINK;
            return tot_opcode_data_size;
        }
    }

    /// <summary>
    /// Header of the general properties: a link count and a reserved word, followed in the buffer
    /// by that many matrix-link records, which m_getData decodes into m_mxLinkList.
    /// </summary>
    public class SsMgmtConfigEngineGeneralPropHeader : BaseObject
    {
        /* from the CONFIG cmd rsp packet */
        public UInt32 m_numMxLinks;
        public UInt32 m_reserved;

        /* below is only for console */
        private SsConsoleMainWindow m_mainWindow;
        public String m_szEngineName = "";
        /// <summary>
        /// Filled in buffer order by m_getData with one SsMgmtConfigEngineOneMatrixLink per counted
        /// link, including any that could not be read.
        /// </summary>
        public ArrayList m_mxLinkList = new ArrayList();

        public SsMgmtConfigEngineGeneralPropHeader()
        {
            return;
        }
        public SsMgmtConfigEngineGeneralPropHeader(SsConsoleMainWindow mainWindow, String szEngineName)
        {
            this.m_mainWindow = mainWindow;
            this.m_szEngineName = szEngineName;
            return;
        }
        /// <summary>
        /// Returns the header constant plus the size of every link. Example: if the header constant
        /// is 8 and each link is 24, two links are read at buffIndex+8 with nBytes-8 and at
        /// buffIndex+32 with nBytes-32, and 56 is returned.
        /// </summary>
        public UInt32 m_getData(Byte[] byBuffer, Int32 buffIndex, Int32 nBytes)
        {
            UInt32 tot_opcode_data_size = 0;

            /* using .Net Binary I/O */
            MemoryStream byMem = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader sr = new BinaryReader(byMem);
            this.m_numMxLinks = (UInt32)sr.ReadInt32();
            this.m_reserved = (UInt32)sr.ReadInt32();
            tot_opcode_data_size = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_GENERAL_PROP_HEADER;

            // A zero count returns only the header size and leaves the list empty.
            if (this.m_numMxLinks == 0) return tot_opcode_data_size;
            else
            {
                // i is Int32 and m_numMxLinks is UInt32, so both are compared as Int64 and a count
                // above Int32.MaxValue does not turn negative.
                for (int i = 0; i < this.m_numMxLinks; i++)
                {
                    SsMgmtConfigEngineOneMatrixLink one = new
                    SsMgmtConfigEngineOneMatrixLink(this.m_mainWindow, this.m_szEngineName);

                    // Each link starts right after the header and every link read so far; the
                    // remaining count shrinks by the same amount, so the child's stream stays
                    // inside this record's slice.
                    Int32 startByteIndex = buffIndex + (Int32)tot_opcode_data_size;
                    Int32 bytesToRead = nBytes - (Int32)tot_opcode_data_size;

                    // Negative only when the sizes added up exceed nBytes; a remaining count of
                    // exactly zero still goes to the child, whose first ReadInt32 then throws
                    // EndOfStreamException.
                    if (bytesToRead < 0)
                    {
                        // MessageBox.Show waits until the user closes it; the offset is not
                        // advanced, so every later link in this loop gets the same negative count
                        // and shows the message again.
                        MessageBox.Show("[CONFIG_GENERAL_PROP] MX_LINK: " +
                        "Bad size to read (" + bytesToRead + ")");
                    }
                    else
                    {
                        UInt32 oneSize = one.m_getData(byBuffer, startByteIndex, bytesToRead);
                        tot_opcode_data_size += oneSize;
                    }
                    // Added even after the message, so the list always holds m_numMxLinks entries,
                    // with unread ones keeping default values.
                    this.m_mxLinkList.Add(one);
                }
            }

            return tot_opcode_data_size;
        }
    }

    /// <summary>
    /// One host adapter port: twelve 32-bit values, then an 8-byte WWPN and an 8-byte WWNN, 64
    /// bytes read in all, plus colon-separated hex strings of both addresses for display.
    /// </summary>
    public class SsMgmtConfigEngineOneHostAdapterPort : BaseObject
    {
        /* from the CONFIG cmd rsp packet */
        public UInt32 m_index;
        public UInt32 m_portType;
        public UInt32 m_rxBufCnt;
        public UInt32 m_exchCnt;
        public UInt32 m_execution;
        public UInt32 m_connMode;
        public UInt32 m_dataRate;
        public UInt32 m_frameSize;
        public UInt32 m_tgtLuns;
        public UInt32 m_function;
        public UInt32 m_reserved;
        public UInt32 m_reserved_1;
        /// <summary>
        /// This initial array is replaced by the one ReadBytes returns in m_getData.
        /// </summary>
        public Byte[] m_wwpn = new Byte[8];
        public Byte[] m_wwnn = new Byte[8];

        /* below is only for console */
        private SsConsoleMainWindow m_mainWindow;
        public String m_szEngineName = "";
        /// <summary>
        /// Built by appending in m_getData, so it holds a single address only if m_getData runs
        /// once on this object; the parents make a new object for each record.
        /// </summary>
        public String m_szWwpn = "";
        public String m_szWwnn = "";

        public SsMgmtConfigEngineOneHostAdapterPort()
        {
            return;
        }
        public SsMgmtConfigEngineOneHostAdapterPort(SsConsoleMainWindow mainWindow, String szEngineName)
        {
            this.m_mainWindow = mainWindow;
            this.m_szEngineName = szEngineName;
            return;
        }
        /// <summary>
        /// Reads the fixed fields, formats the two addresses and returns
        /// SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_ADAPTER_PORT, which SsMgmtConfigEngineOneHostAdapter
        /// adds to find the next port.
        /// </summary>
        public UInt32 m_getData(Byte[] byBuffer, Int32 buffIndex, Int32 nBytes)
        {
            UInt32 tot_opcode_data_size = 0;
            Int32 i;

            /* using .Net Binary I/O */
            MemoryStream byMem = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader sr = new BinaryReader(byMem);
            this.m_index = (UInt32)sr.ReadInt32();
            this.m_portType = (UInt32)sr.ReadInt32();
            this.m_rxBufCnt = (UInt32)sr.ReadInt32();
            this.m_exchCnt = (UInt32)sr.ReadInt32();
            this.m_execution = (UInt32)sr.ReadInt32();
            this.m_connMode = (UInt32)sr.ReadInt32();
            this.m_dataRate = (UInt32)sr.ReadInt32();
            this.m_frameSize = (UInt32)sr.ReadInt32();
            this.m_tgtLuns = (UInt32)sr.ReadInt32();
            this.m_function = (UInt32)sr.ReadInt32();
            this.m_reserved = (UInt32)sr.ReadInt32();
            this.m_reserved_1 = (UInt32)sr.ReadInt32();
            // ReadBytes returns a new array of up to 8 bytes; fewer come back only when the slice
            // ends early, and the loop below then throws IndexOutOfRangeException.
            this.m_wwpn = sr.ReadBytes(8);
            this.m_wwnn = sr.ReadBytes(8);

            // Each byte becomes two uppercase hex digits, with a colon after every byte but the
            // last; the bytes 01 02 0A 0B 0C 0D 0E FF give "01:02:0A:0B:0C:0D:0E:FF".
            for (i = 0; i <= 7; i++)
            {
                if (i == 7)
                {
                    this.m_szWwpn = this.m_szWwpn + this.m_wwpn[i].ToString("X2");
                    this.m_szWwnn = this.m_szWwnn + this.m_wwnn[i].ToString("X2");
                }
                else
                {
                    this.m_szWwpn = this.m_szWwpn + this.m_wwpn[i].ToString("X2") + ":";
                    this.m_szWwnn = this.m_szWwnn + this.m_wwnn[i].ToString("X2") + ":";
                }
            }

            // Returned as a constant, however many bytes the reader used.
            tot_opcode_data_size = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_ADAPTER_PORT;
            return tot_opcode_data_size;
        }
    }

    /// <summary>
    /// An adapter record: index and port count, followed directly in the buffer by that many port
    /// records.
    /// </summary>
    public class SsMgmtConfigEngineOneHostAdapter : BaseObject
    {
        /* from the CONFIG cmd rsp packet */
        public UInt32 m_index;
        public UInt32 m_portCnt;

        /* below is only for console */
        private SsConsoleMainWindow m_mainWindow;
        public String m_szEngineName = "";
        public ArrayList m_portList = new ArrayList();

        public SsMgmtConfigEngineOneHostAdapter()
        {
            return;
        }
        public SsMgmtConfigEngineOneHostAdapter(SsConsoleMainWindow mainWindow, String szEngineName)
        {
            this.m_mainWindow = mainWindow;
            this.m_szEngineName = szEngineName;
            return;
        }
        /// <summary>
        /// Returns the adapter constant plus each port's size, so SsMgmtConfigEngineOneHost can
        /// place the next adapter or group right after the last port.
        /// </summary>
        public UInt32 m_getData(Byte[] byBuffer, Int32 buffIndex, Int32 nBytes)
        {
            UInt32 tot_opcode_data_size = 0;

            /* using .Net Binary I/O */
            MemoryStream byMem = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader sr = new BinaryReader(byMem);
            this.m_index = (UInt32)sr.ReadInt32();
            this.m_portCnt = (UInt32)sr.ReadInt32();
            tot_opcode_data_size = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_ADAPTER;

            // With no ports, only the adapter's own size is returned and m_portList stays empty.
            if (this.m_portCnt == 0) return tot_opcode_data_size;
            else
            {
                // The count is cast to Int32, so a value with the top bit set turns negative and
                // no ports are read; the matrix-link loop compares as Int64 instead.
                for (int i = 0; i < (Int32)this.m_portCnt; i++)
                {
                    SsMgmtConfigEngineOneHostAdapterPort one = new
                    SsMgmtConfigEngineOneHostAdapterPort(this.m_mainWindow, this.m_szEngineName);

                    // Ports follow the adapter's two words and the ports read so far; bytesToRead
                    // shrinks in step so each port sees only what is left of the adapter's slice.
                    Int32 startByteIndex = buffIndex + (Int32)tot_opcode_data_size;
                    Int32 bytesToRead = nBytes - (Int32)tot_opcode_data_size;

                    if (bytesToRead < 0)
                    {
                        // The dialog blocks until closed; tot_opcode_data_size is not advanced, so
                        // every later port in this loop repeats the message.
                        MessageBox.Show("[CONFIG_ONE_HOST_ADAPT] " +
                        "Bad size to read (" + bytesToRead + ")");
                    }
                    else
                    {
                        UInt32 oneSize = one.m_getData(byBuffer,
                        startByteIndex, bytesToRead);
                        tot_opcode_data_size += oneSize;
                    }
                    // Added whether or not it was read, keeping the list length equal to
                    // m_portCnt.
                    this.m_portList.Add(one);
                }
            }

            return tot_opcode_data_size;
        }
    }

    /// <summary>
    /// One I/O generator entry: twelve 32-bit values and an 8-byte WWN, 56 bytes read, with the WWN
    /// formatted like the port addresses.
    /// </summary>
    public class SsMgmtConfigEngineOneHostIoGen : BaseObject
    {
        /* from the CONFIG cmd rsp packet */
        public UInt32 m_index;
        public UInt32 m_maxSec;
        public UInt32 m_startSec;
        public UInt32 m_numOutstd;
        public UInt32 m_size;
        public UInt32 m_sizeUnit;
        public UInt32 m_seqRatio;
        public UInt32 m_rdRatio;
        public UInt32 m_burstLen;
        public UInt32 m_burstDelay;
        public UInt32 m_reserved;
        public UInt32 m_reserved_1;
        public Byte[] m_wwn = new Byte[8];

        /* below is only for console */
        private SsConsoleMainWindow m_mainWindow;
        public String m_szEngineName = "";
        /// <summary>
        /// Appended to in m_getData, so it holds one address only when decoding runs once per
        /// object.
        /// </summary>
        public String m_szWwn = "";

        public SsMgmtConfigEngineOneHostIoGen()
        {
            return;
        }
        public SsMgmtConfigEngineOneHostIoGen(SsConsoleMainWindow mainWindow, String szEngineName)
        {
            this.m_mainWindow = mainWindow;
            this.m_szEngineName = szEngineName;
            return;
        }
        /// <summary>
        /// Reads the fixed fields, formats m_wwn into m_szWwn and returns
        /// SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_IOGEN for the host to add to its offset.
        /// </summary>
        public UInt32 m_getData(Byte[] byBuffer, Int32 buffIndex, Int32 nBytes)
        {
            UInt32 tot_opcode_data_size = 0;
            Int32 i;

            /* using .Net Binary I/O */
            MemoryStream byMem = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader sr = new BinaryReader(byMem);
            this.m_index = (UInt32)sr.ReadInt32();
            this.m_maxSec = (UInt32)sr.ReadInt32();
            this.m_startSec = (UInt32)sr.ReadInt32();
            this.m_numOutstd = (UInt32)sr.ReadInt32();
            this.m_size = (UInt32)sr.ReadInt32();
            this.m_sizeUnit = (UInt32)sr.ReadInt32();
            this.m_seqRatio = (UInt32)sr.ReadInt32();
            this.m_rdRatio = (UInt32)sr.ReadInt32();
            this.m_burstLen = (UInt32)sr.ReadInt32();
            this.m_burstDelay = (UInt32)sr.ReadInt32();
            this.m_reserved = (UInt32)sr.ReadInt32();
            this.m_reserved_1 = (UInt32)sr.ReadInt32();
            this.m_wwn = sr.ReadBytes(8);

            // Same formatting as the port addresses: two uppercase hex digits per byte, colons
            // between them, 23 characters for the 8 bytes.
            for (i = 0; i <= 7; i++)
            {
                if (i == 7)
                {
                    this.m_szWwn = this.m_szWwn + this.m_wwn[i].ToString("X2");
                }
                else
                {
                    this.m_szWwn = this.m_szWwn + this.m_wwn[i].ToString("X2") + ":";
                }
            }

            tot_opcode_data_size = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_IOGEN;
            return tot_opcode_data_size;
        }
    }

    /// <summary>
    /// One CPU option: twelve 32-bit values, then a 32-byte name and a 128-byte description, 208
    /// bytes read.
    /// </summary>
    public class SsMgmtConfigEngineOneHostCpuOpt : BaseObject
    {
        /* from the CONFIG cmd rsp packet */
        public UInt32 m_index;
        public UInt32 m_cpuClock;
        public UInt32 m_cpuNumCore;
        public UInt32 m_cpuCycleInstr;
        public UInt32 m_scsiScheOne;
        public UInt32 m_drvQueueCmd;
        public UInt32 m_drvStartCmd;
        public UInt32 m_drvCheckSts;
        public UInt32 m_drvDoneCmd;
        public UInt32 m_scsiCompOne;
        public UInt32 m_reserved;
        public UInt32 m_reserved_1;
        public Byte[] m_byOptName = new Byte[32];
        public Byte[] m_byCpuDescr = new Byte[128];

        /* below is only for console */
        private SsConsoleMainWindow m_mainWindow;
        public String m_szEngineName = "";
        public String m_szOptName = "";
        public String m_szCpuDescr = "";

        public SsMgmtConfigEngineOneHostCpuOpt()
        {
            return;
        }
        public SsMgmtConfigEngineOneHostCpuOpt(SsConsoleMainWindow mainWindow, String szEngineName)
        {
            this.m_mainWindow = mainWindow;
            this.m_szEngineName = szEngineName;
            return;
        }
        /// <summary>
        /// Reads the fixed fields, decodes the two byte fields as UTF-8 text and returns
        /// SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_CPUOPT.
        /// </summary>
        public UInt32 m_getData(Byte[] byBuffer, Int32 buffIndex, Int32 nBytes)
        {
            UInt32 tot_opcode_data_size = 0;

            /* using .Net Binary I/O */
            MemoryStream byMem = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader sr = new BinaryReader(byMem);
            this.m_index = (UInt32)sr.ReadInt32();
            this.m_cpuClock = (UInt32)sr.ReadInt32();
            this.m_cpuNumCore = (UInt32)sr.ReadInt32();
            this.m_cpuCycleInstr = (UInt32)sr.ReadInt32();
            this.m_scsiScheOne = (UInt32)sr.ReadInt32();
            this.m_drvQueueCmd = (UInt32)sr.ReadInt32();
            this.m_drvStartCmd = (UInt32)sr.ReadInt32();
            this.m_drvCheckSts = (UInt32)sr.ReadInt32();
            this.m_drvDoneCmd = (UInt32)sr.ReadInt32();
            this.m_scsiCompOne = (UInt32)sr.ReadInt32();
            this.m_reserved = (UInt32)sr.ReadInt32();
            this.m_reserved_1 = (UInt32)sr.ReadInt32();
            this.m_byOptName = sr.ReadBytes(32);
            this.m_byCpuDescr = sr.ReadBytes(128);

            // One char slot per byte is enough, because UTF-8 never yields more UTF-16 chars than
            // input bytes; slots left over stay '\0', and new String keeps them, so m_szOptName is
            // always 32 chars long with any zero padding kept.
            char[] dataChar = new char[32];
            System.Text.Decoder D = System.Text.Encoding.UTF8.GetDecoder();
            D.GetChars(m_byOptName, 0, 32, dataChar, 0);
            this.m_szOptName = new String(dataChar);

            dataChar = new char[128];
            // A fresh decoder is used so that no partial byte sequence left from the name carries
            // into the description.
            D = System.Text.Encoding.UTF8.GetDecoder();
            D.GetChars(m_byCpuDescr, 0, 128, dataChar, 0);
            // Like the name, this string is always 128 chars long, with trailing '\0' chars where
            // the text is shorter.
            this.m_szCpuDescr = new String(dataChar);

            tot_opcode_data_size = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_CPUOPT;
            return tot_opcode_data_size;
        }
    }

    /// <summary>
    /// One host: a fixed part of sixteen 32-bit values and two 32-byte names, 128 bytes read,
    /// followed by its adapter, I/O generator and CPU option records, in that order.
    /// </summary>
    public class SsMgmtConfigEngineOneHost : BaseObject
    {
        /* from the CONFIG cmd rsp packet */
        public UInt32 m_index;
        public UInt32 m_reserved;
        public UInt32 m_adaptCnt;
        /// <summary>
        /// m_getData does not use this to read ports; each adapter's own m_portCnt sets how many
        /// port records follow it.
        /// </summary>
        public UInt32 m_adaptPortCnt;
        public UInt32 m_adaptVendor;
        public UInt32 m_reserved_2;
        public UInt32 m_scsiQueDepth;
        public UInt32 m_scsiCmdTov;
        public UInt32 m_reserved_3;
        public UInt32 m_reserved_4;
        public UInt32 m_ioGenCnt;
        public UInt32 m_reserved_5;
        public UInt32 m_cpuOptCnt;
        public UInt32 m_cpuIndex;
        public UInt32 m_cpuNum;
        public UInt32 m_reserved_6;
        public Byte[] m_byCpuName = new Byte[32];
        public Byte[] m_byAliasName = new Byte[32];

        /* below is only for console */
        private SsConsoleMainWindow m_mainWindow;
        public String m_szEngineName = "";
        public String m_szAliasName = "";
        public String m_szCpuName = "";
        /// <summary>
        /// Holds SsMgmtConfigEngineOneHostAdapter objects; m_ioGenList and m_cpuOptList below hold
        /// the I/O generator and CPU option records.
        /// </summary>
        public ArrayList m_adapterList = new ArrayList();
        public ArrayList m_ioGenList = new ArrayList();
        public ArrayList m_cpuOptList = new ArrayList();

        public SsMgmtConfigEngineOneHost()
        {
            return;
        }
        public SsMgmtConfigEngineOneHost(SsConsoleMainWindow mainWindow, String szEngineName)
        {
            this.m_mainWindow = mainWindow;
            this.m_szEngineName = szEngineName;
            return;
        }
        /// <summary>
        /// The three child groups run back to back: each group starts where the one before ended,
        /// so the order of the loops must match the order in the buffer. Example: with host
        /// constant H, two adapters of sizes A1 and A2 (ports included) and one I/O generator of
        /// size G, the adapters are read at buffIndex+H and buffIndex+H+A1, the generator at
        /// buffIndex+H+A1+A2, and H+A1+A2+G is returned.
        /// </summary>
        public UInt32 m_getData(Byte[] byBuffer, Int32 buffIndex, Int32 nBytes)
        {
            UInt32 tot_opcode_data_size = 0;
            Int32 i;

            /* using .Net Binary I/O */
            MemoryStream byMem = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader sr = new BinaryReader(byMem);
            this.m_index = (UInt32)sr.ReadInt32();
            this.m_reserved = (UInt32)sr.ReadInt32();
            this.m_adaptCnt = (UInt32)sr.ReadInt32();
            this.m_adaptPortCnt = (UInt32)sr.ReadInt32();
            this.m_adaptVendor = (UInt32)sr.ReadInt32();
            this.m_reserved_2 = (UInt32)sr.ReadInt32();
            this.m_scsiQueDepth = (UInt32)sr.ReadInt32();
            this.m_scsiCmdTov = (UInt32)sr.ReadInt32();
            this.m_reserved_3 = (UInt32)sr.ReadInt32();
            this.m_reserved_4 = (UInt32)sr.ReadInt32();
            this.m_ioGenCnt = (UInt32)sr.ReadInt32();
            this.m_reserved_5 = (UInt32)sr.ReadInt32();
            this.m_cpuOptCnt = (UInt32)sr.ReadInt32();
            this.m_cpuIndex = (UInt32)sr.ReadInt32();
            this.m_cpuNum = (UInt32)sr.ReadInt32();
            this.m_reserved_6 = (UInt32)sr.ReadInt32();
            this.m_byCpuName = sr.ReadBytes(32);
            this.m_byAliasName = sr.ReadBytes(32);

            // Both names are decoded into 32-char arrays, so each string is always 32 chars long
            // and keeps any '\0' padding.
            char[] dataChar = new char[32];
            System.Text.Decoder D = System.Text.Encoding.UTF8.GetDecoder();
            D.GetChars(m_byCpuName, 0, 32, dataChar, 0);
            this.m_szCpuName = new String(dataChar);

            dataChar = new char[32];
            D = System.Text.Encoding.UTF8.GetDecoder();
            D.GetChars(m_byAliasName, 0, 32, dataChar, 0);
            this.m_szAliasName = new String(dataChar);

            // The size grows from here through all three loops, so it serves both as the return
            // value and as the offset of the next child.
            tot_opcode_data_size = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_HOST;

            // The three groups are checked separately, so a host can have I/O generators or CPU
            // options with no adapters.
            if (this.m_adaptCnt > 0)
            {
                for (i = 0; i < this.m_adaptCnt; i++)
                {
                    SsMgmtConfigEngineOneHostAdapter one = new
                    SsMgmtConfigEngineOneHostAdapter(this.m_mainWindow, this.m_szEngineName);

                    // An adapter's returned size includes its ports, so the next adapter starts
                    // after them.
                    Int32 startByteIndex = buffIndex + (Int32)tot_opcode_data_size;
                    Int32 bytesToRead = nBytes - (Int32)tot_opcode_data_size;

                    if (bytesToRead < 0)
                    {
                        // Shown once per remaining adapter, because the offset stays where it was.
                        MessageBox.Show("[CONFIG_ONE_HOST] ADAPT: " +
                        "Bad size to read (" + bytesToRead + ")");
                    }
                    else
                    {
                        UInt32 oneSize = one.m_getData(byBuffer,
                        startByteIndex, bytesToRead);
                        tot_opcode_data_size += oneSize;
                    }
                    // Kept even when unread, so m_adapterList always has m_adaptCnt entries.
                    this.m_adapterList.Add(one);
                }
            }

            if (this.m_ioGenCnt > 0)
            {
                // The I/O generators begin only after the last adapter and its ports, because the
                // offset carries on from the adapter loop.
                for (i = 0; i < this.m_ioGenCnt; i++)
                {
                    SsMgmtConfigEngineOneHostIoGen one = new
                    SsMgmtConfigEngineOneHostIoGen(this.m_mainWindow, this.m_szEngineName);

                    Int32 startByteIndex = buffIndex + (Int32)tot_opcode_data_size;
                    // Each generator has a fixed size, so the remaining count drops by the same
                    // step for each one.
                    Int32 bytesToRead = nBytes - (Int32)tot_opcode_data_size;

                    if (bytesToRead < 0)
                    {
                        MessageBox.Show("[CONFIG_ONE_HOST] IO_GEN: " +
                        "Bad size to read (" + bytesToRead + ")");
                    }
                    else
                    {
                        UInt32 oneSize = one.m_getData(byBuffer,
                        startByteIndex, bytesToRead);
                        tot_opcode_data_size += oneSize;
                    }
                    // Added in buffer order, whether or not it was read.
                    this.m_ioGenList.Add(one);
                }
            }

            if (this.m_cpuOptCnt > 0)
            {
                // CPU options come last; their offsets follow the final I/O generator.
                for (i = 0; i < this.m_cpuOptCnt; i++)
                {
                    SsMgmtConfigEngineOneHostCpuOpt one = new
                    SsMgmtConfigEngineOneHostCpuOpt(this.m_mainWindow, this.m_szEngineName);

                    Int32 startByteIndex = buffIndex + (Int32)tot_opcode_data_size;
                    Int32 bytesToRead = nBytes - (Int32)tot_opcode_data_size;

                    if (bytesToRead < 0)
                    {
                        MessageBox.Show("[CONFIG_ONE_HOST] CPU_OPT: " +
                        "Bad size to read (" + bytesToRead + ")");
                    }
                    else
                    {
                        UInt32 oneSize = one.m_getData(byBuffer,
                        startByteIndex, bytesToRead);
                        tot_opcode_data_size += oneSize;
                    }
                    // An unread option keeps empty strings and zero fields.
                    this.m_cpuOptList.Add(one);
                }
            }

            // This total tells SsMgmtConfigEngineHostPropHeader where the next host begins.
            return tot_opcode_data_size;
        }
    }

    /// <summary>
    /// Root of the host tree: a host count and a reserved word, then that many host records, each
    /// of a different length because of its nested groups.
    /// </summary>
    public class SsMgmtConfigEngineHostPropHeader : BaseObject
    {
        /* from the CONFIG cmd rsp packet */
        public UInt32 m_numHosts;
        public UInt32 m_reserved;

        /* below is only for console */
        private SsConsoleMainWindow m_mainWindow;
        public String m_szEngineName = "";
        /// <summary>
        /// Holds one SsMgmtConfigEngineOneHost per counted host, in buffer order.
        /// </summary>
        public ArrayList m_hostList = new ArrayList();

        public SsMgmtConfigEngineHostPropHeader()
        {
            return;
        }
        public SsMgmtConfigEngineHostPropHeader(SsConsoleMainWindow mainWindow, String szEngineName)
        {
            this.m_mainWindow = mainWindow;
            this.m_szEngineName = szEngineName;
            return;
        }
        /// <summary>
        /// Reads the count, then each host in turn, and returns the header constant plus every
        /// host's size, nested records included.
        /// </summary>
        public UInt32 m_getData(Byte[] byBuffer, Int32 buffIndex, Int32 nBytes)
        {
            UInt32 tot_opcode_data_size = 0;

            /* using .Net Binary I/O */
            MemoryStream byMem = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader sr = new BinaryReader(byMem);
            this.m_numHosts = (UInt32)sr.ReadInt32();
            this.m_reserved = (UInt32)sr.ReadInt32();
            tot_opcode_data_size = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_HOST_PROP_HEADER;

            // m_numHosts is unsigned, so <= 0 is true only for zero.
            if (this.m_numHosts <= 0) return tot_opcode_data_size;
            else
            {
                for (int i = 0; i < this.m_numHosts; i++)
                {
                    SsMgmtConfigEngineOneHost one = new
                    SsMgmtConfigEngineOneHost(this.m_mainWindow, this.m_szEngineName);

                    // Host records differ in length, so each host's returned size, not a constant,
                    // sets where the next host starts.
                    Int32 startByteIndex = buffIndex + (Int32)tot_opcode_data_size;
                    Int32 bytesToRead = nBytes - (Int32)tot_opcode_data_size;

                    if (bytesToRead < 0)
                    {
                        // The dialog blocks until closed, and the hosts after it get the same
                        // negative count.
                        MessageBox.Show("[CONFIG_HOST_PROP] " +
                        "Bad size to read (" + bytesToRead + ")");
                    }
                    else
                    {
                        UInt32 oneSize = one.m_getData(byBuffer,
                        startByteIndex, bytesToRead);
                        tot_opcode_data_size += oneSize;
                    }
                    // Kept in the list whether or not it was read, so the list length always
                    // equals m_numHosts.
                    this.m_hostList.Add(one);
                }
            }

            return tot_opcode_data_size;
        }
    }

    /// <summary>
    /// A device chip port with the same 64-byte layout and address formatting as the host adapter
    /// port.
    /// </summary>
    public class SsMgmtConfigEngineOneDeviceChipPort : BaseObject
    {
        /* from the CONFIG cmd rsp packet */
        public UInt32 m_index;
        public UInt32 m_portType;
        public UInt32 m_rxBufCnt;
        public UInt32 m_exchCnt;
        public UInt32 m_execution;
        public UInt32 m_connMode;
        public UInt32 m_dataRate;
        public UInt32 m_frameSize;
        public UInt32 m_tgtLuns;
        public UInt32 m_function;
        public UInt32 m_reserved;
        public UInt32 m_reserved_1;
        public Byte[] m_wwpn = new Byte[8];
        public Byte[] m_wwnn = new Byte[8];

        /* below is only for console */
        private SsConsoleMainWindow m_mainWindow;
        public String m_szEngineName = "";
        public String m_szWwpn = "";
        public String m_szWwnn = "";

        public SsMgmtConfigEngineOneDeviceChipPort()
        {
            return;
        }
        public SsMgmtConfigEngineOneDeviceChipPort(SsConsoleMainWindow mainWindow, String szEngineName)
        {
            this.m_mainWindow = mainWindow;
            this.m_szEngineName = szEngineName;
            return;
        }
        /// <summary>
        /// Reads twelve 32-bit values and two 8-byte addresses, builds m_szWwpn and m_szWwnn by
        /// appending, and returns SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CHIP_PORT.
        /// </summary>
        public UInt32 m_getData(Byte[] byBuffer, Int32 buffIndex, Int32 nBytes)
        {
            UInt32 tot_opcode_data_size = 0;
            Int32 i;

            /* using .Net Binary I/O */
            MemoryStream byMem = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader sr = new BinaryReader(byMem);
            this.m_index = (UInt32)sr.ReadInt32();
            this.m_portType = (UInt32)sr.ReadInt32();
            this.m_rxBufCnt = (UInt32)sr.ReadInt32();
            this.m_exchCnt = (UInt32)sr.ReadInt32();
            this.m_execution = (UInt32)sr.ReadInt32();
            this.m_connMode = (UInt32)sr.ReadInt32();
            this.m_dataRate = (UInt32)sr.ReadInt32();
            this.m_frameSize = (UInt32)sr.ReadInt32();
            this.m_tgtLuns = (UInt32)sr.ReadInt32();
            this.m_function = (UInt32)sr.ReadInt32();
            this.m_reserved = (UInt32)sr.ReadInt32();
            this.m_reserved_1 = (UInt32)sr.ReadInt32();
            this.m_wwpn = sr.ReadBytes(8);
            this.m_wwnn = sr.ReadBytes(8);

            // Formats both addresses in one pass: two hex digits per byte and a colon after all
            // but byte 7.
            for (i = 0; i <= 7; i++)
            {
                if (i == 7)
                {
                    this.m_szWwpn = this.m_szWwpn + this.m_wwpn[i].ToString("X2");
                    this.m_szWwnn = this.m_szWwnn + this.m_wwnn[i].ToString("X2");
                }
                else
                {
                    this.m_szWwpn = this.m_szWwpn + this.m_wwpn[i].ToString("X2") + ":";
                    this.m_szWwnn = this.m_szWwnn + this.m_wwnn[i].ToString("X2") + ":";
                }
            }

            tot_opcode_data_size = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CHIP_PORT;
            return tot_opcode_data_size;
        }
    }

    /// <summary>
    /// A device chip header: index and port count, then that many device chip port records.
    /// </summary>
    public class SsMgmtConfigEngineOneDeviceChip : BaseObject
    {
        /* from the CONFIG cmd rsp packet */
        public UInt32 m_index;
        public UInt32 m_portCnt;

        /* below is only for console */
        private SsConsoleMainWindow m_mainWindow;
        public String m_szEngineName = "";
        public ArrayList m_portList = new ArrayList();

        public SsMgmtConfigEngineOneDeviceChip()
        {
            return;
        }
        public SsMgmtConfigEngineOneDeviceChip(SsConsoleMainWindow mainWindow, String szEngineName)
        {
            this.m_mainWindow = mainWindow;
            this.m_szEngineName = szEngineName;
            return;
        }
        /// <summary>
        /// Returns the chip constant plus the size of each port, each port being read at the offset
        /// where the previous one ended.
        /// </summary>
        public UInt32 m_getData(Byte[] byBuffer, Int32 buffIndex, Int32 nBytes)
        {
            UInt32 tot_opcode_data_size = 0;

            /* using .Net Binary I/O */
            MemoryStream byMem = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader sr = new BinaryReader(byMem);
            this.m_index = (UInt32)sr.ReadInt32();
            this.m_portCnt = (UInt32)sr.ReadInt32();
            tot_opcode_data_size = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CHIP;

            if (this.m_portCnt == 0) return tot_opcode_data_size;
            else
            {
                // Like the host adapter, the count is cast to Int32, so a top-bit value reads no
                // ports.
                for (int i = 0; i < (Int32)this.m_portCnt; i++)
                {
                    SsMgmtConfigEngineOneDeviceChipPort one = new
                    SsMgmtConfigEngineOneDeviceChipPort(this.m_mainWindow, this.m_szEngineName);

                    Int32 startByteIndex = buffIndex + (Int32)tot_opcode_data_size;
                    Int32 bytesToRead = nBytes - (Int32)tot_opcode_data_size;

                    if (bytesToRead < 0)
                    {
                        // Shown for each remaining port once the sizes exceed nBytes; the unread
                        // port is still added.
                        MessageBox.Show("[CONFIG_ONE_DEVICE_CHIP] " +
                        "Bad size to read (" + bytesToRead + ")");
                    }
                    else
                    {
                        UInt32 oneSize = one.m_getData(byBuffer,
                        startByteIndex, bytesToRead);
                        tot_opcode_data_size += oneSize;
                    }
                    this.m_portList.Add(one);
                }
            }

            return tot_opcode_data_size;
        }
    }

    /// <summary>
    /// A client tied to a LUN: index, client id and two reserved words, 16 bytes read.
    /// </summary>
    public class SsMgmtConfigEngineOneDeviceLunAssClient : BaseObject
    {
        /* from the CONFIG cmd rsp packet */
        public UInt32 m_index;
        public UInt32 m_clientId;
        public UInt32 m_reserved;
        public UInt32 m_reserved_1;

        /* below is only for console */
        private SsConsoleMainWindow m_mainWindow;
        public String m_szEngineName = "";

        public SsMgmtConfigEngineOneDeviceLunAssClient()
        {
            return;
        }
        public SsMgmtConfigEngineOneDeviceLunAssClient(SsConsoleMainWindow mainWindow, String szEngineName)
        {
            this.m_mainWindow = mainWindow;
            this.m_szEngineName = szEngineName;
            return;
        }
        /// <summary>
        /// Reads the four values and returns SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_LUN_ASS_CLIENT,
        /// which SsMgmtConfigEngineOneDeviceLun adds to find the next client.
        /// </summary>
        public UInt32 m_getData(Byte[] byBuffer, Int32 buffIndex, Int32 nBytes)
        {
            UInt32 tot_opcode_data_size = 0;

            /* using .Net Binary I/O */
            MemoryStream byMem = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader sr = new BinaryReader(byMem);
            this.m_index = (UInt32)sr.ReadInt32();
            this.m_clientId = (UInt32)sr.ReadInt32();
            this.m_reserved = (UInt32)sr.ReadInt32();
            this.m_reserved_1 = (UInt32)sr.ReadInt32();

            tot_opcode_data_size = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_LUN_ASS_CLIENT;
            return tot_opcode_data_size;
        }
    }

    /// <summary>
    /// A LUN: sixteen 32-bit values, a 32-byte inquiry string and an 8-byte WWN (104 bytes read),
    /// followed by m_assClientCnt client records.
    /// </summary>
    public class SsMgmtConfigEngineOneDeviceLun : BaseObject
    {
        /* from the CONFIG cmd rsp packet */
        public UInt32 m_index;
        public UInt32 m_deviceId;
        public UInt32 m_secSize;
        public UInt32 m_capacity;
        public UInt32 m_stdInq_0;
        public UInt32 m_stdInq_1;
        public UInt32 m_stdInq_2;
        public UInt32 m_stdInq_3;
        public UInt32 m_stdInq_4;
        public UInt32 m_stdInq_5;
        public UInt32 m_stdInq_6;
        public UInt32 m_stdInq_7;
        /// <summary>
        /// The 4 lasts only until m_getData overwrites it; an object that is built but never
        /// decoded keeps 4 while its client list stays empty.
        /// </summary>
        public UInt32 m_assClientCnt = 4;
        public UInt32 m_reserved;
        public UInt32 m_reserved_1;
        public UInt32 m_reserved_2;
        public Byte[] m_byStdInqString = new Byte[32];
        public Byte[] m_byWwn = new Byte[8];

        /* below is only for console */
        private SsConsoleMainWindow m_mainWindow;
        public String m_szEngineName = "";
        public String m_szStdInqString = "";
        public String m_szWwn = "";
        public ArrayList m_assClientList = new ArrayList();

        public SsMgmtConfigEngineOneDeviceLun()
        {
            return;
        }
        public SsMgmtConfigEngineOneDeviceLun(SsConsoleMainWindow mainWindow, String szEngineName)
        {
            this.m_mainWindow = mainWindow;
            this.m_szEngineName = szEngineName;
            return;
        }
        /// <summary>
        /// Reads the fixed part, decodes the inquiry text, formats the WWN, then reads the client
        /// records that follow and returns the LUN constant plus their sizes.
        /// </summary>
        public UInt32 m_getData(Byte[] byBuffer, Int32 buffIndex, Int32 nBytes)
        {
            UInt32 tot_opcode_data_size = 0;
            Int32 i;

            /* using .Net Binary I/O */
            MemoryStream byMem = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader sr = new BinaryReader(byMem);
            this.m_index = (UInt32)sr.ReadInt32();
            this.m_deviceId = (UInt32)sr.ReadInt32();
            this.m_secSize = (UInt32)sr.ReadInt32();
            this.m_capacity = (UInt32)sr.ReadInt32();
            this.m_stdInq_0 = (UInt32)sr.ReadInt32();
            this.m_stdInq_1 = (UInt32)sr.ReadInt32();
            this.m_stdInq_2 = (UInt32)sr.ReadInt32();
            this.m_stdInq_3 = (UInt32)sr.ReadInt32();
            this.m_stdInq_4 = (UInt32)sr.ReadInt32();
            this.m_stdInq_5 = (UInt32)sr.ReadInt32();
            this.m_stdInq_6 = (UInt32)sr.ReadInt32();
            this.m_stdInq_7 = (UInt32)sr.ReadInt32();
            this.m_assClientCnt = (UInt32)sr.ReadInt32();
            this.m_reserved = (UInt32)sr.ReadInt32();
            this.m_reserved_1 = (UInt32)sr.ReadInt32();
            this.m_reserved_2 = (UInt32)sr.ReadInt32();
            this.m_byStdInqString = sr.ReadBytes(32);
            this.m_byWwn = sr.ReadBytes(8);

            char[] dataChar = new char[32];
            System.Text.Decoder D = System.Text.Encoding.UTF8.GetDecoder();
            // Only the first 28 of the 32 bytes are decoded, so the last four bytes of the field
            // never reach the string; chars 28 to 31 stay '\0' and the string is still 32 chars
            // long.
            D.GetChars(m_byStdInqString, 0, 28, dataChar, 0);
            this.m_szStdInqString = new String(dataChar);

            // The WWN is formatted like the port addresses, so 8 bytes give 23 characters.
            for (i = 0; i <= 7; i++)
            {
                if (i == 7)
                {
                    this.m_szWwn = this.m_szWwn + this.m_byWwn[i].ToString("X2");
                }
                else
                {
                    this.m_szWwn = this.m_szWwn + this.m_byWwn[i].ToString("X2") + ":";
                }
            }

            // Clients start right after the fixed part, so this constant is also the offset of the
            // first client.
            tot_opcode_data_size = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_LUN;

            if (this.m_assClientCnt > 0)
            {
                // The count is cast to Int32, so a top-bit value reads no clients.
                for (i = 0; i < (Int32)this.m_assClientCnt; i++)
                {
                    SsMgmtConfigEngineOneDeviceLunAssClient one = new
                    SsMgmtConfigEngineOneDeviceLunAssClient(this.m_mainWindow, this.m_szEngineName);

                    // Each client begins after the fixed part and the clients before it; with a
                    // 16-byte client and a LUN constant C, client k starts at buffIndex+C+16k.
                    Int32 startByteIndex = buffIndex + (Int32)tot_opcode_data_size;
                    Int32 bytesToRead = nBytes - (Int32)tot_opcode_data_size;

                    if (bytesToRead < 0)
                    {
                        // The dialog blocks until closed; later clients see the same negative
                        // count.
                        MessageBox.Show("[CONFIG_ONE_DEVICE_LUN] ASS_CLIENT: " +
                        "Bad size to read (" + bytesToRead + ")");
                    }
                    else
                    {
                        UInt32 oneSize = one.m_getData(byBuffer,
                        startByteIndex, bytesToRead);
                        tot_opcode_data_size += oneSize;
                    }
                    // Added whether or not it was read, so the list length matches m_assClientCnt.
                    this.m_assClientList.Add(one);
                }
            }

            return tot_opcode_data_size;
        }
    }

    /// <summary>
    /// A WWPN entry: index, reserved word, an 8-byte WWPN and 8 reserved bytes, 24 bytes read.
    /// </summary>
    public class SsMgmtConfigEngineOneDeviceClientAssWwpn : BaseObject
    {
        /* from the CONFIG cmd rsp packet */
        public UInt32 m_index;
        public UInt32 m_reserved;
        public Byte[] m_wwpn = new Byte[8];
        public Byte[] m_reserved_1 = new Byte[8];

        /* below is only for console */
        private SsConsoleMainWindow m_mainWindow;
        public String m_szEngineName = "";
        public String m_szWwpn = "";

        public SsMgmtConfigEngineOneDeviceClientAssWwpn()
        {
            return;
        }
        public SsMgmtConfigEngineOneDeviceClientAssWwpn(SsConsoleMainWindow mainWindow, String szEngineName)
        {
            this.m_mainWindow = mainWindow;
            this.m_szEngineName = szEngineName;
            return;
        }
        /// <summary>
        /// Reads the four fields, formats m_wwpn into m_szWwpn and returns
        /// SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CLIENT_ASS_WWPN; it has no children.
        /// </summary>
        public UInt32 m_getData(Byte[] byBuffer, Int32 buffIndex, Int32 nBytes)
        {
            UInt32 tot_opcode_data_size = 0;
            Int32 i;

            /* using .Net Binary I/O */
            MemoryStream byMem = new MemoryStream(byBuffer, buffIndex, nBytes);
            BinaryReader sr = new BinaryReader(byMem);
            this.m_index = (UInt32)sr.ReadInt32();
            this.m_reserved = (UInt32)sr.ReadInt32();
            this.m_wwpn = sr.ReadBytes(8);
            // The reserved bytes are kept as a raw array and not formatted.
            this.m_reserved_1 = sr.ReadBytes(8);

            // Appends to m_szWwpn in the same colon-separated hex form, so it holds one address
            // only after a single decode.
            for (i = 0; i <= 7; i++)
            {
                if (i == 7)
                {
                    this.m_szWwpn = this.m_szWwpn + this.m_wwpn[i].ToString("X2");
                }
                else
                {
                    this.m_szWwpn = this.m_szWwpn + this.m_wwpn[i].ToString("X2") + ":";
                }
            }

            // The size is a constant, like the other records that have no children.
            tot_opcode_data_size = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CLIENT_ASS_WWPN;
            return tot_opcode_data_size;
        }
    }
}
