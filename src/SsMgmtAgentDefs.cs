namespace SsMgmtAgentNamespace
{
    // Agent wide definitions
    public class SsMgmtAgentDefs
    {
        // host adapter vendors: each gives its own WWN prefix (ssAdjustHostWwn)
        public enum SS_HOST_VENDOR_TYPE
        {
            /// <summary>
            /// Matched as ints in ssAdjustHostWwn; any other value leaves prefix bytes unchanged.
            /// </summary>
            SS_HOST_VENDOR_SUN = 0,
            SS_HOST_VENDOR_HP = 1,
            SS_HOST_VENDOR_IBM = 2,
        }
    }
}
