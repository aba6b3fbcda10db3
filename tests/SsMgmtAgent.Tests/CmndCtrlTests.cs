/*
 * Checks the agent's relay of command-control packets between a console and an engine. The engine
 * first reports itself online so the console learns its id. A console request then reaches the
 * engine with the console's client number filled in, and the engine's reply goes back to the
 * console unchanged. The second test sends packets that the agent refuses and expects a log line
 * for each, with no traffic on either socket, then normal relaying.
 */
using System;
using System.Text;
using SsMgmtAgentNamespace;
using Xunit;
using Code = SsMgmtAgentNamespace.SsCmndCtrlSimple.CmndCode;

namespace SsMgmtAgentTests
{
    public class CmndCtrlTests
    {
        const uint Sig = SsCmndCtrlSimple.SS_CMND_CTRL_SIG;

        [Theory]
        [InlineData(Code.getEngLiveData_SC2MA, Code.getEngLiveData_MA2EG)]
        [InlineData(Code.getDevIoStatsData_SC2MA, Code.getDevIoStatsData_MA2EG)]
        public void RequestReachesTheEngineAndItsReplyTheConsole(Code request, Code reply)
        {
            using (Agent agent = new Agent())
            using (AgentClient console = agent.Connect("Console"))
            using (AgentClient engine = agent.Connect("Eng3"))
            {
                engine.Send(Agent.Mgmt("REPORT_ENGINES", "Eng3", Agent.EngineRecord("Eng3", 0, 1)));
                // The engine id follows the 16-byte name in the reported record.
                uint engineId = BitConverter.ToUInt32(console.ReadMgmt("REPORT_ENGINES"), 16);

                // The console sends 0 as its own client id; the forwarded copy must carry 1, the
                // number of the first client to log in.
                console.Send(Agent.CmndCtrl(Sig, (uint)request, 0, engineId, "Eng3", "REQUEST-DATA"));
                // 64-byte header plus the 12 bytes of "REQUEST-DATA".
                byte[] forwarded = engine.Read(64 + 12);
                SsCmndCtrlSimple.Packet pkt = new SsCmndCtrlSimple.Packet();
                pkt.m_getData(forwarded, 64);
                Assert.Equal(new[] { (uint)request, 1u, engineId }, new[] { pkt.m_cmndCode, pkt.m_conClientId, pkt.m_engClientId });
                Assert.Equal("REQUEST-DATA", Encoding.ASCII.GetString(forwarded, 64, 12));

                byte[] answer = Agent.CmndCtrl(Sig, (uint)reply, pkt.m_conClientId, engineId, "Eng3", "REPLY-DATA");
                engine.Send(answer);
                Assert.Equal(answer, console.Read(answer.Length));
            }
        }

        [Fact]
        public void RefusedPacketsAreLoggedNotForwardedAndTheAgentGoesOn()
        {
            using (Agent agent = new Agent())
            using (AgentClient console = agent.Connect("Console"))
            using (AgentClient engine = agent.Connect("Eng3"))
            {
                // 7 is not the engine's client number, which is 2 after the console's 1.
                console.Send(Agent.CmndCtrl(Sig, (uint)Code.getEngLiveData_SC2MA, 0, 7, "Eng3", "WRONG-ENGINE-ID"));
                Agent.WaitFor(() => agent.Messages().Contains(") changed client id"), "the engine id refusal");
                // Sent from the engine and addressed to client 2, which is the engine itself
                // rather than the console.
                engine.Send(Agent.CmndCtrl(Sig, (uint)Code.getEngLiveData_MA2EG, 2, 2, "Eng3", "TO-AN-ENGINE"));
                Agent.WaitFor(() => agent.Messages().Contains("client (2) is not Console"), "the not-a-console refusal");
                // A signature other than SS_CMND_CTRL_SIG.
                console.Send(Agent.CmndCtrl(0x53A35A43, (uint)Code.getEngLiveData_SC2MA, 0, 2, "Eng3", "OTHER-SIGNATURE"));
                Agent.WaitFor(() => agent.Messages().Contains("non-CmndCtrl packet received"), "the signature refusal");
                Assert.True(engine.IsQuiet());
                Assert.True(console.IsQuiet());

                // Engine id 2 matches the engine's client number, so this one is relayed.
                console.Send(Agent.CmndCtrl(Sig, (uint)Code.getEngLiveData_SC2MA, 0, 2, "Eng3", "STILL-SERVED"));
                Assert.Equal("STILL-SERVED", Encoding.ASCII.GetString(engine.Read(64 + 12), 64, 12));
            }
        }
    }
}
