/*
 * Covers the agent's listening controls. A logged-in console shows in the client list and is
 * dropped when listening stops. A port that is not a number is reported in a message box and
 * leaves Start enabled. Accepting goes on after a connection that was reset before its accept.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SsMgmtAgentTests
{
    public class ListeningTests
    {
        [Fact]
        public void ConsoleIsListedWhileListeningAndDisconnectedByStopListening()
        {
            using (Agent agent = new Agent())
            using (AgentClient console = agent.Connect("Console"))
            {
                // An entry reads client number, then address and port, then the login name.
                Assert.Matches(@"^1: 127\.0\.0\.1:\d+ Console$", agent.ClientList());

                agent.ClickStopListening();

                // Zero bytes read means the agent closed the connection.
                Assert.Empty(console.Read(1));
                Agent.WaitFor(() => agent.ClientList() == "", "an empty client list");
            }
        }

        [Fact]
        public void PortThatIsNoNumberIsShownAndStartStaysPossible()
        {
            using (Agent agent = new Agent())
            {
                agent.ClickStopListening();
                // BeginInvoke rather than OnUi: the click opens a modal message box, which would
                // block an Invoke until the box closed.
                IAsyncResult click = agent.Form.BeginInvoke((Action)(() =>
                {
                    agent.Field<TextBox>("textBoxPort").Text = "abc";
                    agent.Field<Button>("buttonStartListen").PerformClick();
                }));
                Agent.WaitFor(() => click.IsCompleted || agent.MessageBoxShown(), "the click");

                Assert.Equal(1, agent.CloseMessageBoxes());
                // Ended only after the box is closed, because the click returns only then.
                agent.Form.EndInvoke(click);
                Assert.True(agent.OnUi(() => agent.Field<Button>("buttonStartListen").Enabled));
            }
        }

        [Fact]
        public void AcceptGoesOnAfterAConnectionIsResetBeforeItsAccept()
        {
            using (Agent agent = new Agent())
            {
                // connections reset at once, until the agent's accept of one fails and shows why
                for (int i = 0; !agent.MessageBoxShown(); i++)
                {
                    Assert.True(i < 20, "no accept failed");
                    using (Socket reset = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                    {
                        // Linger on with zero time makes disposing the socket send a reset instead
                        // of a normal close.
                        reset.LingerState = new LingerOption(true, 0);
                        reset.Connect(IPAddress.Loopback, agent.Port);
                    }
                    // Gives the agent up to a second to fail on that connection.
                    for (int wait = 0; wait < 20 && !agent.MessageBoxShown(); wait++)
                        Thread.Sleep(50);
                }

                // A normal login still succeeds after the failed accept.
                agent.Connect("Console").Dispose();
                Assert.Equal(1, agent.CloseMessageBoxes());
            }
        }
    }
}
