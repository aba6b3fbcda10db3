/*
 * Checks the agent's engine catalogue: templates listed from the Templates folder, engines created
 * from a template by ADD_NEW_ENGINE, engines found at start or reported online by an engine
 * client, and the REPORT_ENGINES records that consoles receive. Several tests use the Agent
 * constructor's prepare hook to add folders before the agent starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace SsMgmtAgentTests
{
    public class EngineListTests
    {
        /// <summary>
        /// 40 zero bytes: a template choice with valid flag 0 and an empty name.
        /// </summary>
        static readonly byte[] NoTemplate = new byte[40];

        [Fact]
        public void GetTemplatesListsEveryTemplateFolder()
        {
            using (Agent agent = new Agent(dir => Directory.CreateDirectory(Path.Combine(dir, "Templates", "Big"))))
            using (AgentClient console = agent.Connect("Console"))
            {
                console.Send(Agent.Mgmt("GET_TEMPLATES", ""));
                byte[] records = console.ReadMgmt("RPT_TEMPLATES");

                // Two 40-byte records: the shipped SimpleSAN and the empty Big folder added here.
                Assert.Equal(80, records.Length);
                string[] names = { Encoding.ASCII.GetString(records, 0, 32), Encoding.ASCII.GetString(records, 40, 32) };
                // Record order is not part of the check, so the names are sorted before comparing.
                Assert.Equal(new[] { "Big".PadRight(32), "SimpleSAN".PadRight(32) }, names.OrderBy(n => n, StringComparer.Ordinal));
                foreach (int at in new[] { 0, 40 })
                {
                    Assert.Equal(1u, BitConverter.ToUInt32(records, at + 32));
                    // The length field is the unpadded name length, for example 3 for Big.
                    Assert.Equal((uint)Encoding.ASCII.GetString(records, at, 32).Trim().Length, BitConverter.ToUInt32(records, at + 36));
                }
            }
        }

        [Fact]
        public void AddNewEngineCopiesTemplateAndReportsItToEveryConsole()
        {
            using (Agent agent = new Agent())
            using (AgentClient console1 = agent.Connect("Console"))
            using (AgentClient console2 = agent.Connect("Console"))
            {
                console1.Send(Agent.Mgmt("ADD_NEW_ENGINE", "Eng1", Agent.TemplateChoice("SimpleSAN")));

                // A new engine that no client runs is reported with id 0 and state 0, to both
                // consoles alike.
                Assert.Equal(Agent.EngineRecord("Eng1", 0, 0), console1.ReadMgmt("REPORT_ENGINES"));
                Assert.Equal(Agent.EngineRecord("Eng1", 0, 0), console2.ReadMgmt("REPORT_ENGINES"));
                string template = Path.Combine(agent.Dir, "Templates", "SimpleSAN");
                foreach (string file in Directory.GetFiles(template, "*", SearchOption.AllDirectories))
                {
                    // Each template file must be copied byte for byte to the same relative path.
                    Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(agent.EnginePath("Eng1", file.Substring(template.Length + 1))));
                }
                Assert.Contains("SimSANs_v3.exe", File.ReadAllText(Path.Combine(agent.Dir, "Start_Eng1.bat")));
            }
        }

        [Fact]
        public void AddNewEngineWithoutUsableTemplateCreatesOnlyTheFolder()
        {
            using (Agent agent = new Agent(dir => Directory.CreateDirectory(Path.Combine(dir, "Outside", "etc"))))
            using (AgentClient console = agent.Connect("Console"))
            {
                console.Send(Agent.Mgmt("ADD_NEW_ENGINE", "NoTmpl", NoTemplate));
                Assert.Equal(Agent.EngineRecord("NoTmpl", 0, 0), console.ReadMgmt("REPORT_ENGINES"));
                // "../Outside" points outside Templates. The engine folder is still made, but
                // nothing is copied and no start batch file is written.
                console.Send(Agent.Mgmt("ADD_NEW_ENGINE", "Escape", Agent.TemplateChoice("../Outside")));
                Assert.Equal(Agent.EngineRecord("Escape", 0, 0), console.ReadMgmt("REPORT_ENGINES"));

                foreach (string name in new[] { "NoTmpl", "Escape" })
                {
                    Assert.Empty(Directory.GetFileSystemEntries(agent.EnginePath(name)));
                    Assert.False(File.Exists(Path.Combine(agent.Dir, "Start_" + name + ".bat")));
                }
            }
        }

        [Fact]
        public void ReportEnginesListsFoldersFoundAtStartAndAddedSince()
        {
            // Old exists before the agent starts, so it is listed from the start.
            using (Agent agent = new Agent(dir => Directory.CreateDirectory(Path.Combine(dir, "SimSANs_Engines", "Old"))))
            using (AgentClient console = agent.Connect("Console"))
            using (AgentClient engine = agent.Connect("Old"))
            {
                console.Send(Agent.Mgmt("ADD_NEW_ENGINE", "New1", NoTemplate));
                console.ReadMgmt("REPORT_ENGINES");

                console.Send(Agent.Mgmt("REPORT_ENGINES", ""));

                // Old carries 2, the client number of the engine logged in as Old, while New1 has
                // no client. Old comes first because it was found at start.
                Assert.Equal(Agent.EngineRecord("Old", 2, 0).Concat(Agent.EngineRecord("New1", 0, 0)),
                    console.ReadMgmt("REPORT_ENGINES"));
            }
        }

        [Fact]
        public void EngineReportingOnlineIsAddedAndReportedWithItsClientNumber()
        {
            using (Agent agent = new Agent())
            using (AgentClient console = agent.Connect("Console"))
            using (AgentClient engine = agent.Connect("Eng2"))
            {
                engine.Send(Agent.Mgmt("REPORT_ENGINES", "Eng2", Agent.EngineRecord("Eng2", 0, 1)));

                // The id becomes 2, the engine's client number, instead of the 0 it sent; state 1
                // is passed on, and the folder is created.
                Assert.Equal(Agent.EngineRecord("Eng2", 2, 1), console.ReadMgmt("REPORT_ENGINES"));
                Assert.True(Directory.Exists(agent.EnginePath("Eng2")));
                // The report goes to consoles only; the reporting engine gets nothing back.
                Assert.True(engine.IsQuiet());
            }
        }
    }
}
