/*
 * Parses the binary configuration block an engine reports, and defines the fixed 64-byte
 * command-control packet. SsMgmtConfigEngineHeader.m_getData reads a 40-byte header that holds
 * four section lengths and a 16-byte name. It then hands each non-empty section, in the fixed
 * order general, host, fabric, device, to that section's own parser at the running offset. The
 * fabric parser reads a 16-byte header and one record per switch, adding up the bytes each switch
 * parser reports. The main window and the engine name decoded from the buffer are passed down to
 * every section and switch object. BinaryReader and BinaryWriter read and write all integers
 * little-endian.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace SsMgmtAgentNamespace
{
    //
    //	CONFIG_FABRIC_PROP
    //		(FC_SWITCH[]
    //		(FC_LINECARD[]
    //			(PORT[]))
    //		(FC_ZONE_SETS[]
    //			(FC_ZONE[]
    //				(FC_MEMBER[]))))
    //		(SW_CPU_OPT[])
    //		(LC_CPU_OPT[])
    //
#region SS_MGMT config structure

    public class SsMgmtConfigEngineFabricPropHeader : BaseObject
    {
        /// <summary>
        /// Set by the two-argument constructor and handed to each switch record; the default
        /// constructor leaves it empty and m_mainWindow null.
        /// </summary>
        public String       m_szEngineName = "";
        /// <summary>
        /// The four counts come from the first four 32-bit words of the section; each signed value
        /// is cast to uint, so a negative word becomes a very large count.
        /// </summary>
        public uint         m_numSwitches = 0;
        public uint         m_switchCpuOptCnt = 0;
        public uint         m_lineCardCpuOptCnt = 0;
        public uint         m_reserved = 0;
        /// <summary>
        /// m_getData adds one SsMgmtConfigEngineOneSwitch per counted switch and nothing here
        /// clears the list, so parsing twice into one object appends a second set.
        /// </summary>
        public ArrayList    m_switchList = new ArrayList();
        public ArrayList    m_switchCpuOptList = new ArrayList();
        public ArrayList    m_lineCardCpuOptList = new ArrayList();

        private SsConsoleMainWindow m_mainWindow;
        public SsMgmtConfigEngineFabricPropHeader()
        {
        }
        public SsMgmtConfigEngineFabricPropHeader( SsConsoleMainWindow mainWindow, String szEngineName )
        {
            m_mainWindow    = mainWindow;
            m_szEngineName  = szEngineName;
        }
        /// <summary>
        /// Parses one fabric section starting at buffIndex, with nBytes available, and returns the
        /// bytes it consumed: the 16-byte header plus whatever each switch parser reports. For
        /// example, two switches reporting 168 bytes each give 16 + 168 + 168 = 352.
        /// </summary>
        public uint m_getData( byte []byBuffer, int buffIndex, int nBytes )
        {

			// read from buffer
			MemoryStream stream = new MemoryStream( byBuffer, buffIndex, nBytes );
			BinaryReader reader = new BinaryReader( stream );

			m_numSwitches = (uint)reader.ReadInt32();
			m_switchCpuOptCnt = (uint)reader.ReadInt32();
			m_lineCardCpuOptCnt = (uint)reader.ReadInt32();
			m_reserved = (uint)reader.ReadInt32();

            // The running offset starts just after the four header words, so this constant must
            // stay equal to those 16 bytes.
            uint putBuff = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_FABRIC_PROP_HEADER;

            if( m_numSwitches > 0 )
            {
                for( int i=0; i<m_numSwitches; i++ )
                {
                    SsMgmtConfigEngineOneSwitch oneSwitch = new SsMgmtConfigEngineOneSwitch( m_mainWindow, m_szEngineName );
                    // Switch records are packed back to back: each starts where the previous one
                    // ended, and remain shrinks as putBuff grows. For example, with nBytes 400 and
                    // 16 + 168 already consumed, the next switch gets 216 bytes.
                    int iOffset = buffIndex + (int)putBuff;
                    int remain = nBytes - (int)putBuff;
                    // When earlier records overran nBytes, the switch parser is skipped and
                    // putBuff stops growing. The unparsed switch is still added below, so
                    // m_switchList.Count always equals m_numSwitches.
                    if( remain < 0 )
                    {
                        MessageBox.Show( "[CONFIG_FABRIC_PROP] SW_LIST: Bad size to read ("+remain+")");
                    }
                    else
                    {
		                uint getBuff = oneSwitch.m_getData( byBuffer, iOffset, remain );
                        putBuff += getBuff;
                    }
	                m_switchList.Add( oneSwitch );
                }
            }
            // CPU option records are only reported, never parsed, and their bytes are not part of
            // the returned total.
            if( m_switchCpuOptCnt > 0 )
            {
                MessageBox.Show( "[CONFIG_FABRIC_PROP] SW_CPU_OPT: not support" );
            }
            if( m_lineCardCpuOptCnt > 0 )
            {
                MessageBox.Show( "[CONFIG_FABRIC_PROP] LC_CPU_OPT: not support" );
            }

            return putBuff;
        }
    }

    /// <summary>
    /// Top-level parser for one engine's configuration block. A section object is created only when
    /// its declared length is nonzero, so fields for absent sections stay null.
    /// </summary>
    public class SsMgmtConfigEngineHeader
    {
        public uint             m_generalPropLength = 0;
        public uint             m_hostPropLength = 0;
        public uint             m_fabricPropLength = 0;
        public uint             m_devicePropLength = 0;
        public uint             m_reserved = 0;
        public uint             m_reserved_1 = 0;
        public byte[]           m_byEngineName = new byte[ SsMgmtConst.SIZE_BYTE_16 ];
        public String           m_szEngineName = "";
        public SsMgmtConfigEngineGeneralPropHeader   m_generalData;
        public SsMgmtConfigEngineHostPropHeader      m_hostData;
        public SsMgmtConfigEngineFabricPropHeader    m_fabricData;
        public SsMgmtConfigEngineDevicePropHeader    m_deviceData;

        private SsConsoleMainWindow             m_mainWindow;
        public SsMgmtConfigEngineHeader( SsConsoleMainWindow mainWindow, String szEngineName )
        {
            m_mainWindow   = mainWindow;
            m_szEngineName = szEngineName;
        }
        /// <summary>
        /// Reads the header, then each present section, and returns the offset just past the last
        /// one, advancing by the declared lengths. For example, general 32, host 0, fabric 200 and
        /// device 0 put general at 40 and fabric at 72, and return 272.
        /// </summary>
        public uint m_getData( byte []byBuffer, int buffIndex, int nBytes )
        {
			// read from buffer
			MemoryStream stream = new MemoryStream( byBuffer, buffIndex, nBytes );
			BinaryReader reader = new BinaryReader( stream );

			m_generalPropLength = (uint)reader.ReadInt32();
			m_hostPropLength = (uint)reader.ReadInt32();
			m_fabricPropLength = (uint)reader.ReadInt32();
			m_devicePropLength = (uint)reader.ReadInt32();
			m_reserved = (uint)reader.ReadInt32();
			m_reserved_1 = (uint)reader.ReadInt32();
			// The name fills bytes 24 to 39, after the six length and reserved words.
			m_byEngineName = reader.ReadBytes( SsMgmtConst.SIZE_BYTE_16 );
			
            // Decoding fills a 16-char array, so m_szEngineName is always 16 chars long, padding
            // included; any chars the decoder does not produce stay '\0'. This decoded name
            // replaces the constructor's value and is the name every section receives.
            char[] c = new char[SsMgmtConst.SIZE_BYTE_16];
            Decoder d = Encoding.UTF8.GetDecoder();
            d.GetChars( m_byEngineName, 0, SsMgmtConst.SIZE_BYTE_16, c, 0);
            m_szEngineName = new String(c);

            // SIZE_MGMT_CONFIG_ENGINE_HEADER is 40, matching the six 4-byte words and the 16-byte
            // name read above.
            uint putBuff = SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_HEADER;

            if( m_generalPropLength > 0 )
            {
                m_generalData = new SsMgmtConfigEngineGeneralPropHeader( m_mainWindow, m_szEngineName );
                int iOffset = buffIndex + (int)putBuff;
                // A negative remain means earlier sections claimed more bytes than nBytes. The
                // section object is then left unparsed and putBuff does not advance.
                int remain = nBytes - (int)putBuff;
                if( remain < 0 )
                {
                    MessageBox.Show( "[CONFIG_GEN_PROP] Bad size to read ("+remain+")");
                }
                else
                {
	                uint getBuff = m_generalData.m_getData( byBuffer, iOffset, remain );
                    // A size mismatch is only reported; parsing goes on.
                    if( getBuff != m_generalPropLength )
                    {
                        MessageBox.Show( "Bad CONFIG_GEN_PROP data size ("+getBuff+")" );
                    }
	                // The offset moves by the declared length, not by getBuff, so the next section
	                // is found through the header even when a parser reads more or fewer bytes.
	                putBuff += m_generalPropLength;
                }
            }

            if( m_hostPropLength > 0 )
            {
                m_hostData = new SsMgmtConfigEngineHostPropHeader( m_mainWindow, m_szEngineName );
                int iOffset = buffIndex + (int)putBuff;
                int remain = nBytes - (int)putBuff;
                if( remain < 0 )
                {
                    MessageBox.Show( "[CONFIG_HOST_PROP] Bad size to read ("+remain+")");
                }
                else
                {
	                uint getBuff = m_hostData.m_getData( byBuffer, iOffset, remain );
                    if( getBuff != m_hostPropLength )
                    {
                        MessageBox.Show( "Bad CONFIG_HOST_PROP data size ("+getBuff+")" );
                    }
	                putBuff += m_hostPropLength;
                }
            }

            if( m_fabricPropLength > 0 )
            {
                m_fabricData = new SsMgmtConfigEngineFabricPropHeader( m_mainWindow, m_szEngineName );
                int iOffset = buffIndex + (int)putBuff;
                int remain = nBytes - (int)putBuff;
                if( remain < 0 )
                {
                    MessageBox.Show( "[CONFIG_FABRIC_PROP] Bad size to read ("+remain+")");
                }
                else
                {
	                uint getBuff = m_fabricData.m_getData( byBuffer, iOffset, remain );
                    if( getBuff != m_fabricPropLength )
                    {
                        MessageBox.Show( "Bad CONFIG_FABRIC_PROP data size ("+getBuff+")" );
                    }
	                putBuff += m_fabricPropLength;
                }
            }

            if( m_devicePropLength > 0 )
            {
                m_deviceData = new SsMgmtConfigEngineDevicePropHeader( m_mainWindow, m_szEngineName );
                int iOffset = buffIndex + (int)putBuff;
                int remain = nBytes - (int)putBuff;
                if( remain < 0 )
                {
                    MessageBox.Show( "[CONFIG_DEVICE_PROP] Bad size to read ("+remain+")");
                }
                else
                {
	                uint getBuff = m_deviceData.m_getData( byBuffer, iOffset, remain );
                    if( getBuff != m_devicePropLength )
                    {
                        MessageBox.Show( "Bad CONFIG_DEVICE_PROP data size ("+getBuff+")" );
                    }
	                putBuff += m_devicePropLength;
                }
            }

            return putBuff;
        }
    }

#endregion
    public partial class SsCmndCtrlSimple
    {
		public const int	SS_CMND_CTRL_PKT_SIZE		= 64;			// forced, if changed update all related

		////////////////////////////////////////
		// defines for SS_CMND_CTRL_SIG

        public const uint   SS_CMND_CTRL_SIG            = 0x5185A003;

		// defines for m_cmndId
        public const uint   SS_CMND_CTRL_NOID           = 0xffffffff;

		// defines for m_status
        public const uint   SS_CMND_CTRL_STS_GOOD       = 0x00000000;
        public const uint   SS_CMND_CTRL_STS_FAIL       = 0x00000001;

		// defines for m_reason
        // use reason class 2 for cmnd control
        public const uint   SS_CMND_CTRL_STS_REASON_ENGINE_OFFLINE	  = 0xffff0001;
        public const uint   SS_CMND_CTRL_STS_REASON_UNKNOW_DATA_TYPE  = 0xffff0002;
        public const uint   SS_CMND_CTRL_STS_REASON_NEED_MORE_BUFF	  = 0xffff0003;
        public const uint   SS_CMND_CTRL_STS_REASON_UNKNOW            = 0xffff0000;

	// defines for m_cmndCode
        public const uint   SS_CMND_CTRL_CODE_NONE                     = 0xffffffff;
        /// <summary>
        /// Request codes are odd, and each _RTN code is its request code plus one.
        /// </summary>
        public const uint   SS_CMND_CTRL_CODE_GET_ENG_LIVE_DATA        = 0x00000001;
        public const uint   SS_CMND_CTRL_CODE_GET_ENG_LIVE_DATA_RTN    = 0x00000002;
        public const uint   SS_CMND_CTRL_CODE_GET_INIT_DEV_IOSTATS      = 0x00000003;
        public const uint   SS_CMND_CTRL_CODE_GET_INIT_DEV_IOSTATS_RTN = 0x00000004;
        public const uint   SS_CMND_CTRL_CODE_GET_TGT_DEV_IOSTATS       = 0x00000005;
        public const uint   SS_CMND_CTRL_CODE_GET_TGT_DEV_IOSTATS_RTN  = 0x00000006;

        #region INNER class Packet
        //
        // Packet
        //
        //-----------------------------------
        // 64 bytes data
        public partial class Packet
        {
			public uint   m_allBuffLen;		// all command buffer length inluding this header = always >= 64;
						                    // before any command put into buffer, set this
			public uint   m_reserved;		// must be zero
			public uint   m_reserved_1;
			public uint   m_reserved_2;
			public uint   m_reserved_3;
			public uint   m_conClientId;	// console client id = who to send back a reply
			public uint   m_engClientId;	// engine client id for a response
			public uint   m_status;			// for response = engine says good or fail
			// reason class 
			public uint   m_reason;			// detail failure explain

            // below parameters in need
			public uint         m_sigature      = SS_CMND_CTRL_SIG;
			/// <summary>
			/// These defaults mean no command id and no command code until the caller sets them.
			/// </summary>
			public uint         m_cmndId        = SS_CMND_CTRL_NOID;	// command id it executed
			public uint         m_cmndCode      = SS_CMND_CTRL_CODE_NONE;
			/// <summary>
			/// Must hold at least 16 bytes, because m_setXmitBuff writes exactly the first 16.
			/// </summary>
			public byte[]       m_byEngineName  = new byte[ SsMgmtConst.SIZE_BYTE_16 ];
            public String       m_szEngineName  = "";
			
			public Packet() { }

            /// <summary>
            /// Decodes a packet from offset 0 of byBuffer. The wire order is not the declaration
            /// order: signature, command id and command code, then m_allBuffLen, four reserved
            /// words, both client ids, status, reason and the 16-byte name, 64 bytes in all. If
            /// nBytes does not cover those 64 bytes, a read or the name decoding throws.
            /// </summary>
            public void m_getData( byte []byBuffer, int nBytes )
            {
               // read into buffer
			   MemoryStream stream = new MemoryStream( byBuffer, 0, nBytes );

                BinaryReader reader = new BinaryReader( stream );

				m_sigature   = (uint)reader.ReadInt32();
				m_cmndId     = (uint)reader.ReadInt32();
				m_cmndCode   = (uint)reader.ReadInt32();

				m_allBuffLen = (uint)reader.ReadInt32();
				m_reserved   = (uint)reader.ReadInt32();
				m_reserved_1 = (uint)reader.ReadInt32();
				m_reserved_2 = (uint)reader.ReadInt32();
				m_reserved_3 = (uint)reader.ReadInt32();
				m_conClientId = (uint)reader.ReadInt32();
				m_engClientId = (uint)reader.ReadInt32();
				m_status = (uint)reader.ReadInt32();
				m_reason = (uint)reader.ReadInt32();

				m_byEngineName = reader.ReadBytes( SsMgmtConst.SIZE_BYTE_16 );
    			
                // As in the engine header, the decoded name is always 16 chars long, padding
                // included.
                char[] c = new char[SsMgmtConst.SIZE_BYTE_16];
                Decoder d = Encoding.UTF8.GetDecoder();
                d.GetChars( m_byEngineName, 0, SsMgmtConst.SIZE_BYTE_16, c, 0);
                m_szEngineName = new String(c);
            }
			
			/// <summary>
			/// Encodes the packet at buffOffset in the same order m_getData reads it. maxLen must
			/// be at least 64, because a MemoryStream over a caller's array cannot grow, so a
			/// shorter window makes a write throw.
			/// </summary>
			public int m_setXmitBuff( byte[] byXmitBuffer, int buffOffset, int maxLen )
			{
				int putLen = 0;

				// write into buff
				MemoryStream stream = new MemoryStream( byXmitBuffer, buffOffset, maxLen );
				BinaryWriter writer = new BinaryWriter( stream );

				writer.Write( m_sigature );
				writer.Write( m_cmndId );
				writer.Write( m_cmndCode );

				writer.Write( m_allBuffLen );
				// Reserved words go out as zero whatever the fields hold.
				writer.Write( (uint)0 );	// m_reserved
				writer.Write( (uint)0 );	// m_reserved_1
				writer.Write( (uint)0 );	// m_reserved_2
				writer.Write( (uint)0 );	// m_reserved_3

				writer.Write( m_conClientId );
				writer.Write( m_engClientId );
				writer.Write( m_status );
				writer.Write( m_reason );
				writer.Write( m_byEngineName, 0, SsMgmtConst.SIZE_BYTE_16 );
				
				// Returns the fixed packet size rather than a count of bytes written; the writes
				// above total 12 words of 4 bytes plus 16 name bytes, which is 64.
				putLen += SS_CMND_CTRL_PKT_SIZE;
				return putLen;
			}

        };
        #endregion
	}
}
