using System.Windows.Forms;
using System.Net.Sockets;

namespace SsMgmtAgentNamespace
{
    public partial class SsMgmtAgent : Form
    {
        public const string gszNoneByte128 =
          "                                                                                                                                ";
        public const int SIZE_SOCK_BUFF = (1048576); // 1024x1024
        public const int SIZE_MGMT_RESP_SAVE_CONF = (136);
    }
}
