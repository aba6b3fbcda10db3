using System; 
using System.Net.Sockets; 
using System.Runtime.Serialization.Formatters.Binary; 
using System.Text; 
using System.Windows.Forms;


namespace SsMgmtAgentNamespace
{ 
public partial class SsCmndCtrlSimple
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
    public partial class Packet 
      { 
    // misc constants .........................................
      public const UInt32  // hdr signature "SmCC"
        gdwSignature = 0x53A35A43; 
      public const UInt32  // protocol revision number
        gdwRevNum = 0x10000; 
      public const int   // hdr size............................
        SIZE_PACKET = 64;  

    // message packet elements ................................
      public UInt32  m_revNum; 
      public UInt32  m_relState;
      public UInt32  m_padding; 
      public UInt32[] m_auxData; 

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
      
	} // end of Packet class...
  } // end of SsCmndCtrl child class ...
} // end of SsMgmtAgentNamespace namespace...
