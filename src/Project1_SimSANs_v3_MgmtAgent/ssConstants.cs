using System.Windows.Forms;
using System.Net.Sockets;

namespace SsMgmtAgentNamespace
{
    public partial class SsMgmtAgent : Form
    {
    }
}
