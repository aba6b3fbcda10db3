namespace SsLibrary
{
    // Management connection definitions shared with the SimSANs engine
    public class MgmtConn
    {
        // matrix link types, as SimSANs_v3.ned gives them
        public enum SsMcLinkType : uint
        {
            SS_MGMT_CONN_NLINK_TYPE_HOST_FAB = 1,   // hostFarm.to_fabric
            SS_MGMT_CONN_NLINK_TYPE_DEV_FAB = 2,    // deviceFarm.to_fabric
            SS_MGMT_CONN_NLINK_TYPE_DEV_LEG = 3,
        }
    }

    // Fibre Channel zoning definitions
    public class SsFcZoning
    {
        // zone member types
        public enum SsFcZnmType : uint
        {
            SS_FC_ZNMT_PWWN = 1,    // 23-character port WWN
            SS_FC_ZNMT_PID = 2,     // 6-digit hex port id
        }
    }
}
