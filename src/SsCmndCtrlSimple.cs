using System; 
using System.Net.Sockets; 
using System.Runtime.Serialization.Formatters.Binary; 
using System.Text; 
using System.Windows.Forms;


namespace SsMgmtAgentNamespace
{ 
public class SsCmndCtrlSimple
  { 
  ////////////////////////////////////////////////////////////////
    /// <summary>
    ///  cmndCtrl packet comm codes
    /// </summary>
    public enum CmndCode : uint
      {
      getEngLiveData_SC2MA = 0x00000001, // GET_ENG_RUN_DATA_SC_MA 00
      getEngLiveData_MA2EG = 0x00000002, // GET_ENG_RUN_DATA_MA_EG 01
      getEngLiveData_EG2MA = 0x00000003, // GET_ENG_RUN_DATA_EG_MA 10
      getEngLiveData_MA2SC = 0x00000004, // GET_ENG_RUN_DATA_MA_SC 11

      getDevIoStatsData_SC2MA = 0x00000005, // GET_DEV_IO_STATS_DATA_SC_MA 00
      getDevIoStatsData_MA2EG = 0x00000006, // GET_DEV_IO_STATS_DATA_MA_EG 01
      getDevIoStatsData_EG2MA = 0x00000007, // GET_DEV_IO_STATS_DATA_EG_MA 10
      getDevIoStatsData_MA2SC = 0x00000008, // GET_DEV_IO_STATS_DATA_MA_SC 11
      }

  ////////////////////////////////////////////////////////////////
    /// <summary>
    ///  cmndCtrl header description
    /// </summary>
    public class Packet 
      { 
    // misc constants .........................................
      public const UInt32  // hdr signature "SmCC"
        gdwSignature = 0x53A35A43; 
      public const UInt32  // protocol revision number
        gdwRevNum = 0x10000; 
      public const int   // hdr size............................
        SIZE_PACKET = 64;  

    // message packet elements ................................
      public UInt32  m_sigature; 
      public UInt32  m_revNum; 
      public UInt32  m_cmndCode; 
      public UInt32  m_relState;
      public UInt32  m_status; 
      public UInt32  m_padding; 
      public UInt32  m_engClientId;
      public UInt32  m_conClientId;
      public UInt32[] m_auxData; 
      public String m_szEngineName; 

    // CmndCtrl packet generation and parsing methods ..........
      public void m_initDefault()
        { 
        m_sigature = gdwSignature; 
        m_revNum = gdwRevNum; 
        m_cmndCode = 0; 
        m_relState = 0;
        m_status = 0; 
        m_engClientId = 0;
        m_conClientId = 0;
        m_auxData = new uint [4]; 
        for (int j=0; j<4; j++) 
	      { m_auxData[j] = 0; } 
        m_szEngineName = "<unknown>"; 
        } 
      
      public void m_getData( byte[] misgBuff, int indx )
        { 
        int   idx = indx + 0;   

        m_sigature = BitConverter.ToUInt32( misgBuff, idx); idx += 4;       
        m_revNum =BitConverter.ToUInt32( misgBuff, idx); idx += 4;       
        m_cmndCode = BitConverter.ToUInt32( misgBuff, idx); idx += 4;       
        m_relState = BitConverter.ToUInt32( misgBuff, idx); idx += 4;       
        m_status = BitConverter.ToUInt32( misgBuff, idx); idx += 4;       
        m_padding = BitConverter.ToUInt32( misgBuff, idx); idx += 4;       

        m_engClientId = BitConverter.ToUInt32( misgBuff, idx); idx += 4;       
        m_conClientId = BitConverter.ToUInt32( misgBuff, idx); idx += 4;       
        for (int j=0; j<4; j++) 
	      { m_auxData[j] = BitConverter.ToUInt32( misgBuff, idx); idx += 4;       } 
        StringBuilder strBld = new StringBuilder( 16 ); 
        for (int j=0; j < 16; j++) 
	      { char ch = (char) misgBuff[idx]; 
            if (ch == ' ') { break; } 
            strBld.Append( ch );
            idx += 1;       
	      } 
        m_szEngineName = strBld.ToString(); 
        } 

      public void m_setXmitBuff( byte[] misgBuff, int indx, int buffSize )
        { 
        int   idx = indx + 0;   

        byte[] cmndCodeByte =  BitConverter.GetBytes (m_cmndCode);
        for (int count = 0; count < 4; count++) {
          misgBuff[idx] = cmndCodeByte [count];
          idx += 1;
        }
        byte[] relStateByte =  BitConverter.GetBytes (m_relState);
        for (int count = 0; count < 4; count++) {
          misgBuff[idx] = relStateByte [count];
          idx += 1;
        }
        byte[] statusByte =  BitConverter.GetBytes (m_status);
        for (int count = 0; count < 4; count++) {
          misgBuff[idx] = statusByte [count];
          idx += 1;
        }

        byte[] paddingByte =  BitConverter.GetBytes (m_padding);
        for (int count = 0; count < 4; count++) {
          misgBuff[idx] = paddingByte [count];
          idx += 1;
        }

        byte[] engClientIdByte =  BitConverter.GetBytes (m_engClientId);
        for (int count = 0; count < 4; count++) {
          misgBuff[idx] = engClientIdByte [count];
          idx += 1;
        }
        byte[] conClientIdByte =  BitConverter.GetBytes (m_conClientId);
        for (int count = 0; count < 4; count++) {
          misgBuff[idx] = conClientIdByte [count];
          idx += 1;
        }
        for (int j=0; j<4; j++) 
	      { 
          byte[] auxByte =  BitConverter.GetBytes (m_auxData[j]);
          for (int count = 0; count < 4; count++) {
            misgBuff[idx] = auxByte [count];
            idx += 1;
          }
           } 
        Byte[] retVal= ASCIIEncoding.ASCII.GetBytes( m_szEngineName ); 
        for (int count = 0; count < 16; count++) {
          misgBuff[idx] = retVal[count];
          idx += 1;
        }
        } 

	} // end of Packet class...
  } // end of SsCmndCtrl child class ...
} // end of SsMgmtAgentNamespace namespace...
