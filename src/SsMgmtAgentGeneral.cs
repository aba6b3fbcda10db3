/*
 * Defines the 64-byte common header that frames management messages, a status reply sent over a
 * socket, and shared string and size constants for the wire format. SS_MGMT_PACKET_HEADER encodes,
 * in order, a start marker, command code, engine name, payload length, destination engine id and
 * end marker. SsStatusMessage keeps the first error text it is given, and m_sendStatusPacket
 * writes that header plus a 264-byte status payload in one Send call. The fixed-width string
 * constants are padded to fill the header's 16-byte and 8-byte fields exactly.
 */
using System;
using System.Data;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace SsMgmtAgentNamespace
{
	public class SS_MGMT_PACKET_HEADER
	{
		/// <summary>
		/// Each array must be exactly its declared length: ssGetBytes writes whole arrays back to
		/// back, and the 16+16+16+4+4+8 = 64-byte layout depends on those lengths.
		/// </summary>
		public byte[]    szHeaderStart   = new Byte[16];
		public byte[]    szCommandCode   = new Byte[16];
		public byte[]    szEngineName    = new Byte[16];
		public uint      uiPayloadLen;
		public uint      uiDestEngineId;
		public byte[]    szHeaderEnd     = new Byte[8];
        
		/// <summary>
		/// Fills the start marker, a blank engine name and the end marker; szCommandCode stays all
		/// zero bytes until the caller copies a command string into it.
		/// </summary>
		public SS_MGMT_PACKET_HEADER()
		{
			Array.Copy( Encoding.ASCII.GetBytes("SimSANs_v3      "), szHeaderStart, 16 );
			Array.Copy( Encoding.ASCII.GetBytes("                "), szEngineName, 16 );
			Array.Copy( Encoding.ASCII.GetBytes("SS_END  "), szHeaderEnd, 8 );
			uiPayloadLen = 0;
			uiDestEngineId = 0;
		}

		/// <summary>
		/// Parses a header from offset 0. nReceived must be at least 64: on a short stream
		/// ReadBytes returns short arrays and ReadInt32 throws EndOfStreamException.
		/// </summary>
		public SS_MGMT_PACKET_HEADER( byte []byBuffer, int nReceived )
		{
			// read from buffer
			MemoryStream stream = new MemoryStream( byBuffer, 0, nReceived );
			BinaryReader reader = new BinaryReader( stream );

			szHeaderStart   = reader.ReadBytes(16);
			szCommandCode   = reader.ReadBytes(16);
			szEngineName    = reader.ReadBytes(16);
			uiPayloadLen    = (uint)reader.ReadInt32();
			uiDestEngineId  = (uint)reader.ReadInt32();
			szHeaderEnd     = reader.ReadBytes(8);
		}
        /// <summary>
        /// Writes the header to the start of byData, which must be at least 64 bytes because the
        /// stream over it cannot grow; bytes past 64 are left for the payload.
        /// </summary>
        public void ssGetBytes( byte []byData )
        { 
			MemoryStream stream = new MemoryStream( byData, true );
			BinaryWriter writer = new BinaryWriter( stream );

			writer.Write( szHeaderStart );
			writer.Write( szCommandCode );
			writer.Write( szEngineName );
			writer.Write( uiPayloadLen );
			writer.Write( uiDestEngineId );
			writer.Write( szHeaderEnd );

        }
    }

#region general structure
	public class SsStatusMessage
	{
		public uint		m_statusCode = 0;			// 0: success
		                                            // 1: fail
		// status info
		public uint		m_expStrLen = 0;
		/// <summary>
		/// The constructor fills all 256 bytes with spaces, so unused tail bytes go out as blanks;
		/// m_expStrLen gives the count of meaningful bytes.
		/// </summary>
		public byte[]	m_byExplain = new byte[ SsMgmtConst.SIZE_BYTE_256 ];

		public SsStatusMessage()
		{
			for( int i=0; i<SsMgmtConst.SIZE_BYTE_256; i++ )
			{
				m_byExplain[i] = 0x20;
			}
		}

		/// <summary>
		/// Copies at most 256 bytes of the text and marks the message failed; an empty string
		/// changes nothing, and null throws on Length. For example, "timeout" sets m_expStrLen to 7
		/// and leaves bytes 7 to 255 as they were.
		/// </summary>
		public void m_setExplainCode( String szExp )
		{
			int copyLen = (szExp.Length >= SsMgmtConst.SIZE_BYTE_256) ? SsMgmtConst.SIZE_BYTE_256 : szExp.Length;
			if( copyLen > 0 )
			{
				// assume char <-> byte using ASCII mode
				Array.Copy( Encoding.ASCII.GetBytes( szExp ), m_byExplain, copyLen );
				m_expStrLen = (uint)copyLen;
				// set status
                m_statusCode = 1;
            }
		}

        /// <summary>
        /// Records an error only while the status is still success, so the first error text is kept
        /// and later ones are dropped.
        /// </summary>
        public void m_catchError( String szSysErr )
        {
            if( m_statusCode == 0 )
            {
                m_setExplainCode( szSysErr );
            }
        }

        /// <summary>
        /// Builds and sends one 328-byte message. It holds the 64-byte header with the agent status
        /// command, the given engine name and destination id uint.MaxValue, then the status code,
        /// the text length and all 256 explain bytes. byEngineName must have at least 16 bytes.
        /// </summary>
        public void m_sendStatusPacket( System.Net.Sockets.Socket sock, byte []byEngineName )
        {
			if( m_statusCode == 0 )
			{
				// On success the length goes out as zero, so no explain text is counted for a
				// success reply.
				m_expStrLen = 0;	// nothing
			}

			SS_MGMT_PACKET_HEADER st_msgHeader = new SS_MGMT_PACKET_HEADER();
			Array.Copy( Encoding.ASCII.GetBytes( SsMgmtConst.FSTR_STS_MSG_AGENT ), st_msgHeader.szCommandCode, 16 );
			Array.Copy( byEngineName, st_msgHeader.szEngineName, 16 );
			st_msgHeader.uiDestEngineId  = uint.MaxValue;
			uint reqLen = (uint)(SsMgmtConst.SIZE_MGMT_STS_PKT);
			st_msgHeader.uiPayloadLen = reqLen;

			int sendLen = (int)(reqLen + SsMgmtConst.SIZE_MGMT_HEADER);
			byte []byXmitBuffer = new byte[sendLen];
			// put common header
            st_msgHeader.ssGetBytes( byXmitBuffer );
			// now, fill actual data
			MemoryStream stream = new MemoryStream( byXmitBuffer, SsMgmtConst.SIZE_MGMT_HEADER, (int)reqLen );
			BinaryWriter writer = new BinaryWriter( stream );

			writer.Write( m_statusCode );
			writer.Write( m_expStrLen );
			writer.Write( m_byExplain, 0, SsMgmtConst.SIZE_BYTE_256 );

			sock.Send( byXmitBuffer, sendLen, SocketFlags.None );
        }
    }
    public class SsMgmtConst
    {
        // for common header
        public const string FSTR_HEADER_START   = "SimSANs_v3      ";
        public const string FSTR_CONSOLE_NAME   = "Console         ";
        public const string FSTR_HEADER_END     = "SS_END  ";
        public const string FSTR_EMPTY_ENG_NAME = "                ";


        // for command code
        public const string FSTR_LOGIN         = "LOGIN           ";
        public const string FSTR_REPORT_ENG    = "REPORT_ENGINES  ";
        public const string FSTR_REMOVE_ENG    = "REMOVE_ENGINE   ";
        public const string FSTR_GET_TEMPLATE  = "GET_TEMPLATES   ";
        public const string FSTR_REPORT_TEMPLATE = "RPT_TEMPLATES   ";
        public const string FSTR_ADD_NEW_ENG   = "ADD_NEW_ENGINE  ";
        public const string FSTR_RUN_ENG       = "RUN_ENGINE      ";
        public const string FSTR_GET_SAN_FARM  = "GET_SAN_FARMS   ";
        public const string FSTR_RTN_SAN_FARM  = "RTN_SAN_FARMS   ";
        public const string FSTR_GET_SAN_DATA  = "GET_SAN_DATA    ";
        public const string FSTR_GET_CONF_DATA = "GET_CONF_DATA   ";
        public const string FSTR_DONE_CONF_DATA = "DONE_CONF_DATA  ";
        public const string FSTR_SAVE_CONF_DATA = "SAVE_CONF_DATA  ";
        public const string FSTR_RESP_SAVE_DATA = "RESP_SAVE_DATA  ";

        // for status message command code
        public const string FSTR_STS_MSG_AGENT  = "STS_MSG_AGENT   ";
        public const string FSTR_STS_MSG_CLIENT = "STS_MSG_CLIENT  ";

        // for size
        public const int SIZE_BYTE_256  = 256;
        public const int SIZE_BYTE_128  = 128;
        public const int SIZE_BYTE_64   = 64;
        public const int SIZE_BYTE_32   = 32;
        public const int SIZE_BYTE_28   = 28;
        public const int SIZE_BYTE_16   = 16;
        public const int SIZE_BYTE_8    = 8;
        /// <summary>
        /// Must match the layout SS_MGMT_PACKET_HEADER writes: three 16-byte fields, two 4-byte
        /// words and the 8-byte end marker.
        /// </summary>
        public const int SIZE_MGMT_HEADER = ( SIZE_BYTE_16*3 + 4*2 + SIZE_BYTE_8 ); // 64
        public const int SIZE_STD_INQ_DATA            = 40;
        public const int SIZE_STS_MSG                 = SIZE_BYTE_256;                       // 256

        public const int SIZE_MGMT_CONFIG_ENGINE_HEADER = (4*6 + SIZE_BYTE_16);                        // 40
        public const int SIZE_MGMT_CONFIG_ENGINE_HOST_PROP_HEADER = (4*2);                             // 8
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_HOST = (SIZE_BYTE_64*2);                          // 128
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_ADAPTER = (4*2);                             // 8
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_ADAPTER_PORT = 64;
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_IOGEN = 56;
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_CPUOPT = 208;

        public const int SIZE_MGMT_CONFIG_ENGINE_DEVICE_PROP_HEADER = (4*4);                           // 16
        public const int SIZE_MGMT_CONFIG_ENGINE_DEVICE_CPUOPT = 224;
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE = 144;
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CHIP = (4*2);                              // 8
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CHIP_PORT = (16+4*5+SIZE_BYTE_28);         // 64
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_LUN = 104;
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_LUN_ASS_CLIENT = (4*4);                    // 16
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CLIENT = (4*2+SIZE_BYTE_16);               // 24
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CLIENT_ASS_WWPN = (16+4*2);                // 24
        public const int DEVICE_LUN_MAX_ASS_CLIENT_CNT   = 4;
        public const int DEVICE_CLIENT_MAX_INIT_CNT      = 4;
        public const int DEVICE_CLIENT_MAX_TGT_CNT       = 4;

        public const int SIZE_MGMT_RESP_SAVE_CONF = 136;
        /// <summary>
        /// Status payload as m_sendStatusPacket writes it: status code, text length and the
        /// 256-byte explain text.
        /// </summary>
        public const int SIZE_MGMT_STS_PKT = (4+4+SIZE_BYTE_256);                                      // 264

        public const int SIZE_MGMT_CONFIG_ENGINE_FABRIC_PROP_HEADER = (4*4);                           // 16
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH = 168;
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_LINECARD = 8;
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_LINECARD_PORT = 64;
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_ZONE_SET = 48;
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_ZONE = 80;
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_ZONE_MEM = 24;

        public const int SIZE_MGMT_CONFIG_ENGINE_GENERAL_PROP_HEADER = (4*2);                          // 8
        public const int SIZE_MGMT_CONFIG_ENGINE_ONE_MATRIX_LINK = (4*4+SIZE_BYTE_8);                  // 24
    }

#endregion generic data

}
