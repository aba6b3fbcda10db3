using System.Linq;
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
                Assert.Matches(@"^1: 127\.0\.0\.1:\d+ Console$", agent.ClientList());

                agent.ClickStopListening();

                Assert.Empty(console.Read(1));
                Agent.WaitFor(() => agent.ClientList() == "", "an empty client list");
            }
        }
    }
}
