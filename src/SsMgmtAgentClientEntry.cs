/*
 * Declares a per-client record inside the agent form that pairs a connected socket with its client
 * number and engine name, plus two callback delegate types: one taking no arguments and one taking
 * a text string.
 */
using System.Windows.Forms;
using System.Net.Sockets;

namespace SsMgmtAgentNamespace
{
    public partial class SsMgmtAgent : Form
    {
        // Server side structures

        // client socket list
        private class SocketClientEntry
        {
            public System.Net.Sockets.Socket m_currentSocket;
            public int m_clientNumber;
            public string m_clientEngineName;
            public string m_clientSocketName; // NN.NN.NN.NN:port

            public
            SocketClientEntry(Socket socket, int clientNumber, string clientEngineName)
            {
                m_currentSocket = socket;
                m_clientNumber = clientNumber;
                m_clientEngineName = clientEngineName;
                // The constructor takes no address, so the socket name starts as an empty string
                // rather than null.
                m_clientSocketName = "";
            } // constructor
        } // class SocketClientEntry ends

        // delegate 
        public delegate void UpdateClientListCallback();
        public delegate void UpdateRichEditCallback(string text);
    } // End of SsMgmtAgent
}
