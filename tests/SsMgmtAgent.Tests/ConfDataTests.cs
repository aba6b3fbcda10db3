/*
 * Exercises the configuration exchange for an engine built from the SimpleSAN template.
 * GET_CONF_DATA returns the engine's conf files as one binary payload, which the project's own
 * parser must read back exactly. The engine stays held by the console until DONE_CONF_DATA.
 * SAVE_CONF_DATA writes an edited payload back to the files, and the next get returns it. The last
 * test covers refused requests, each answered with its reason.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SsMgmtAgentNamespace;
using Xunit;

namespace SsMgmtAgentTests
{
    public class ConfDataTests
    {
        /// <summary>
        /// The port names that the template configuration yields for the host adapter and the array
        /// chip. The first is also written into the switch port in the first test.
        /// </summary>
        const string HostWwpn = "21:00:51:85:A0:00:00:03";
        const string ChipWwpn = "51:00:51:85:A0:00:00:03";

        static byte[] GetRequest(string engine)
        {
            // A get needs a 40-byte body, here all zeros; a bare header is refused for its size.
            return Agent.Mgmt("GET_CONF_DATA", engine, new byte[40]);
        }

        static AgentClient ConsoleWithEngine(Agent agent, string engine)
        {
            AgentClient console = agent.Connect("Console");
            console.Send(Agent.Mgmt("ADD_NEW_ENGINE", engine, Agent.TemplateChoice("SimpleSAN")));
            // Reading the REPORT_ENGINES reply here keeps it from sitting in front of later
            // replies on the socket.
            console.ReadMgmt("REPORT_ENGINES");
            return console;
        }

        static void Done(Agent agent, AgentClient console, string engine)
        {
            // No reply is read for DONE_CONF_DATA; the log line is what shows the agent handled
            // it.
            console.Send(Agent.Mgmt("DONE_CONF_DATA", engine));
            Agent.WaitFor(() => agent.Messages().Contains("Done config Engine(" + engine + ")"), "DONE_CONF_DATA");
        }

        // the project's own parser; it stops at a message box when a size is wrong
        static SsMgmtConfigEngineHeader Parse(byte[] payload)
        {
            SsMgmtConfigEngineHeader conf = new SsMgmtConfigEngineHeader(null, "");
            // Running the parser on a task turns a blocking message box into a timeout rather than
            // a hung test. The result must equal the payload length, so every byte was consumed.
            Task<uint> parse = Task.Run(() => conf.m_getData(payload, 0, payload.Length));
            Assert.True(parse.Wait(5000), "the parser found a wrong size");
            Assert.Equal((uint)payload.Length, parse.Result);
            return conf;
        }

        // STS_MSG_AGENT payload: status, text length, text
        static string StatusText(byte[] payload)
        {
            // Status must be 1. The length at offset 4 says how many text bytes follow from offset
            // 8.
            Assert.Equal(1u, BitConverter.ToUInt32(payload, 0));
            return Encoding.ASCII.GetString(payload, 8, (int)BitConverter.ToUInt32(payload, 4));
        }

        [Fact]
        public void GetConfDataReplyHoldsTheTemplateConfiguration()
        {
            using (Agent agent = new Agent())
            using (AgentClient console = ConsoleWithEngine(agent, "Eng1"))
            {
                // the switch port's connected WWN
                string switch0 = agent.EnginePath("Eng1", "etc/switch_0.conf");
                // If the template no longer holds this text, Replace changes nothing and the
                // lcPort check below fails.
                File.WriteAllText(switch0, File.ReadAllText(switch0).Replace("01:03][]", "01:03][" + HostWwpn + "]"));
                console.Send(GetRequest("Eng1"));
                byte[] payload = console.ReadMgmt("GET_CONF_DATA");

                // The first four uint fields of the 40-byte header are section sizes, so the
                // payload is exactly 40 plus their sum.
                Assert.Equal(40 + Enumerable.Range(0, 4).Sum(i => (int)BitConverter.ToUInt32(payload, 4 * i)), payload.Length);
                SsMgmtConfigEngineHeader conf = Parse(payload);

                // Single() also checks that the template yields exactly one item of each kind.
                SsMgmtConfigEngineOneMatrixLink link = (SsMgmtConfigEngineOneMatrixLink)conf.m_generalData.m_mxLinkList.Cast<object>().Single();
                // Link type 1 is SS_MGMT_CONN_NLINK_TYPE_HOST_FAB.
                Assert.Equal(new uint[] { 1, 0, 1 }, new[] { link.m_linkType, link.m_nxMxPort, link.m_fxMxPort });

                SsMgmtConfigEngineOneHost host = (SsMgmtConfigEngineOneHost)conf.m_hostData.m_hostList.Cast<object>().Single();
                Assert.Equal("host0", host.m_szAliasName.TrimEnd());
                Assert.Equal("Xeon", host.m_szCpuName.TrimEnd());
                Assert.Equal(new uint[] { 1, 1, 32, 30 }, new[] { host.m_adaptCnt, host.m_adaptPortCnt, host.m_scsiQueDepth, host.m_scsiCmdTov });
                SsMgmtConfigEngineOneHostAdapterPort hostPort = (SsMgmtConfigEngineOneHostAdapterPort)
                    ((SsMgmtConfigEngineOneHostAdapter)host.m_adapterList[0]).m_portList.Cast<object>().Single();
                Assert.Equal(HostWwpn, hostPort.m_szWwpn);
                Assert.Equal("20:00:51:85:A0:00:00:03", hostPort.m_szWwnn);
                Assert.Equal(new uint[] { 1, 9 }, new[] { hostPort.m_portType, hostPort.m_function });
                SsMgmtConfigEngineOneHostIoGen ioGen = (SsMgmtConfigEngineOneHostIoGen)host.m_ioGenList.Cast<object>().Single();
                Assert.Equal("90:00:51:85:A0:00:01:03", ioGen.m_szWwn);
                Assert.Equal(new uint[] { 1000, 10 }, new[] { ioGen.m_maxSec, ioGen.m_burstDelay });
                SsMgmtConfigEngineOneHostCpuOpt hostCpu = (SsMgmtConfigEngineOneHostCpuOpt)host.m_cpuOptList.Cast<object>().Single();
                Assert.Equal("Xeon", hostCpu.m_szOptName.TrimEnd());
                Assert.Equal("Host CPU", hostCpu.m_szCpuDescr.TrimEnd());
                Assert.Equal(new uint[] { 2000, 60 }, new[] { hostCpu.m_cpuClock, hostCpu.m_scsiCompOne });

                SsMgmtConfigEngineOneDevice device = (SsMgmtConfigEngineOneDevice)conf.m_deviceData.m_deviceList.Cast<object>().Single();
                Assert.Equal("array0", device.m_szAliasName.TrimEnd());
                SsMgmtConfigEngineOneDeviceChipPort chipPort = (SsMgmtConfigEngineOneDeviceChipPort)
                    ((SsMgmtConfigEngineOneDeviceChip)device.m_chipList[0]).m_portList.Cast<object>().Single();
                Assert.Equal(ChipWwpn, chipPort.m_szWwpn);
                Assert.Equal(9u, chipPort.m_function);
                SsMgmtConfigEngineOneDeviceLun lun = (SsMgmtConfigEngineOneDeviceLun)device.m_lunList.Cast<object>().Single();
                // The inquiry string may be padded with spaces or zeros, so both are trimmed.
                Assert.Equal("SimSANsDisk", lun.m_szStdInqString.TrimEnd(' ', '\0'));
                Assert.Equal(new uint[] { 512, 1024, 8 }, new[] { lun.m_secSize, lun.m_capacity, lun.m_stdInq_7 });
                Assert.Equal(1u, ((SsMgmtConfigEngineOneDeviceLunAssClient)lun.m_assClientList.Cast<object>().Single()).m_clientId);
                SsMgmtConfigEngineOneDeviceClient client = (SsMgmtConfigEngineOneDeviceClient)device.m_clientList.Cast<object>().Single();
                Assert.Equal(1u, client.m_clientId);
                Assert.Equal(HostWwpn, ((SsMgmtConfigEngineOneDeviceClientAssWwpn)client.m_initList.Cast<object>().Single()).m_szWwpn);
                Assert.Equal(ChipWwpn, ((SsMgmtConfigEngineOneDeviceClientAssWwpn)client.m_tgtList.Cast<object>().Single()).m_szWwpn);
                SsMgmtConfigEngineDeviceCpuOpt deviceCpu = (SsMgmtConfigEngineDeviceCpuOpt)conf.m_deviceData.m_deviceCpuOptList.Cast<object>().Single();
                Assert.Equal("ArrayCpu", deviceCpu.m_szOptName.TrimEnd());
                Assert.Equal(17u, deviceCpu.m_drvTgtAccRsp);

                SsMgmtConfigEngineOneSwitch sw = (SsMgmtConfigEngineOneSwitch)conf.m_fabricData.m_switchList.Cast<object>().Single();
                Assert.Equal("switch0", sw.m_szAliasName.TrimEnd());
                Assert.Equal("60:00:51:85:A0:00:01:03", sw.m_szWwn);
                Assert.Equal(new uint[] { 1, 10000, 2000 }, new[] { sw.m_domainId, sw.m_ratov, sw.m_edtov });
                // Port index 1 is the port edited above; its connected WWN comes back in m_szWwnn.
                SsMgmtConfigEngineOneSwitchLineCardPort lcPort = (SsMgmtConfigEngineOneSwitchLineCardPort)
                    ((SsMgmtConfigEngineOneSwitchLineCard)sw.m_lineCardList.Cast<object>().Single()).m_portList[1];
                Assert.Equal("10:00:51:85:A0:00:01:03", lcPort.m_szWwpn);
                Assert.Equal(HostWwpn, lcPort.m_szWwnn);
                Assert.Equal(2048u, lcPort.m_frameSize);
                SsMgmtConfigEngineOneSwitchZoneSet zoneSet = (SsMgmtConfigEngineOneSwitchZoneSet)sw.m_zoneSetList.Cast<object>().Single();
                Assert.Equal("zoneset0", zoneSet.m_szZoneSetName.TrimEnd());
                SsMgmtConfigEngineOneSwitchZone zone = (SsMgmtConfigEngineOneSwitchZone)zoneSet.m_zoneList.Cast<object>().Single();
                Assert.Equal("zone0", zone.m_szZoneName.TrimEnd());
                SsMgmtConfigEngineOneSwitchZoneMem[] members = zone.m_zoneMemList.Cast<SsMgmtConfigEngineOneSwitchZoneMem>().ToArray();
                // Types 1 and 2 are SS_FC_ZNMT_PWWN and SS_FC_ZNMT_PID, so the first member is
                // given by WWN and the second by port id.
                Assert.Equal(new uint[] { 1, 2 }, members.Select(m => m.m_memType));
                Assert.Equal(HostWwpn, members[0].m_szWwn);
                Assert.Equal(0x010100u, members[1].m_portId);
            }
        }

        [Fact]
        public void DoneConfDataFreesTheEngineThatGetHolds()
        {
            using (Agent agent = new Agent())
            using (AgentClient console = ConsoleWithEngine(agent, "Eng1"))
            {
                console.Send(GetRequest("Eng1"));
                console.ReadMgmt("GET_CONF_DATA");
                // The first get holds the engine. A second get is refused even from the same
                // console.
                console.Send(GetRequest("Eng1"));
                Assert.Contains("Engine Eng1 is being configured by other console", StatusText(console.ReadMgmt("STS_MSG_AGENT")));

                Done(agent, console, "Eng1");

                // After DONE_CONF_DATA the engine is free, and a get succeeds again.
                console.Send(GetRequest("Eng1"));
                console.ReadMgmt("GET_CONF_DATA");
            }
        }

        [Fact]
        public void SaveConfDataWritesTheChangeThatTheNextGetReturns()
        {
            using (Agent agent = new Agent())
            using (AgentClient console = ConsoleWithEngine(agent, "Eng1"))
            {
                // the LUN's client id in its second slot
                string device0 = agent.EnginePath("Eng1", "etc/device_0.conf");
                // After the save and reread, the LUN must still list client 1 alone.
                File.WriteAllText(device0, File.ReadAllText(device0).Replace("[SimSANsDisk][1]", "[SimSANsDisk][][1]"));
                console.Send(GetRequest("Eng1"));
                byte[] payload = console.ReadMgmt("GET_CONF_DATA");
                // Released before saving, so the save below succeeds with no get holding the
                // engine.
                Done(agent, console, "Eng1");

                // the host record follows the 40-byte header, the general section and the 8-byte host header
                int hostAt = 40 + (int)BitConverter.ToUInt32(payload, 0) + 8;
                // Offset 96 in the host record holds the alias name. "hostX" overwrites its first
                // 5 bytes, and the rest of the padded field stays.
                Encoding.ASCII.GetBytes("hostX").CopyTo(payload, hostAt + 96);
                console.Send(Agent.Mgmt("SAVE_CONF_DATA", "Eng1", payload));

                byte[] response = console.ReadMgmt("RESP_SAVE_DATA");
                // Status 0 with text length 0 means the save succeeded.
                Assert.Equal(new uint[] { 0, 0 }, new[] { BitConverter.ToUInt32(response, 0), BitConverter.ToUInt32(response, 4) });
                // The file on disk is checked as well as the reread, so the change has reached the
                // conf file.
                Assert.Contains("host_name=hostX", File.ReadAllText(agent.EnginePath("Eng1", "etc/host_0.conf")));
                console.Send(GetRequest("Eng1"));
                SsMgmtConfigEngineHeader conf = Parse(console.ReadMgmt("GET_CONF_DATA"));
                Assert.Equal("hostX", ((SsMgmtConfigEngineOneHost)conf.m_hostData.m_hostList[0]).m_szAliasName.TrimEnd());
                SsMgmtConfigEngineOneDevice device = (SsMgmtConfigEngineOneDevice)conf.m_deviceData.m_deviceList[0];
                SsMgmtConfigEngineOneDeviceLun lun = (SsMgmtConfigEngineOneDeviceLun)device.m_lunList[0];
                Assert.Equal(new uint[] { 1 }, lun.m_assClientList.Cast<SsMgmtConfigEngineOneDeviceLunAssClient>().Select(c => c.m_clientId));
                SsMgmtConfigEngineOneDeviceClient client = (SsMgmtConfigEngineOneDeviceClient)device.m_clientList[0];
                Assert.Equal(new[] { HostWwpn }, client.m_initList.Cast<SsMgmtConfigEngineOneDeviceClientAssWwpn>().Select(w => w.m_szWwpn));
                Assert.Equal(new[] { ChipWwpn }, client.m_tgtList.Cast<SsMgmtConfigEngineOneDeviceClientAssWwpn>().Select(w => w.m_szWwpn));
            }
        }

        [Fact]
        public void RefusedRequestsAnswerWithTheReason()
        {
            using (Agent agent = new Agent())
            using (AgentClient console = agent.Connect("Console"))
            using (AgentClient engine = agent.Connect("Live"))
            {
                // The engine reports state 1, which marks it as running.
                engine.Send(Agent.Mgmt("REPORT_ENGINES", "Live", Agent.EngineRecord("Live", 0, 1)));
                console.ReadMgmt("REPORT_ENGINES");

                console.Send(Agent.Mgmt("GET_CONF_DATA", "Live"));
                // With no payload the request is 64 bytes in all and is refused for its size.
                Assert.Contains("wrong request size(64)", StatusText(console.ReadMgmt("STS_MSG_AGENT")));
                console.Send(GetRequest("Live"));
                // With a 40-byte body, the refusal is now because the engine is running.
                Assert.Contains("Engine Live is ON_LINE", StatusText(console.ReadMgmt("STS_MSG_AGENT")));

                // Ghost was never added, so it has no folder.
                console.Send(Agent.Mgmt("SAVE_CONF_DATA", "Ghost", new byte[40]));
                byte[] response = console.ReadMgmt("RESP_SAVE_DATA");
                // Status 2, then the text length and the text. The path uses backslashes and
                // starts at the working folder.
                string text = "Cannot find .\\SimSANs_Engines\\Ghost";
                Assert.Equal(new uint[] { 2, (uint)text.Length }, new[] { BitConverter.ToUInt32(response, 0), BitConverter.ToUInt32(response, 4) });
                Assert.Equal(text, Encoding.ASCII.GetString(response, 8, text.Length));
            }
        }
    }
}
