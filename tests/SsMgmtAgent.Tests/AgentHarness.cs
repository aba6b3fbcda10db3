/*
 * Drives the management agent's real window from xUnit tests. Agent makes a temporary working
 * folder, starts the form on its own STA thread, points it at a free loopback port and starts
 * listening. It then reads the form's private controls through reflection, always on the UI
 * thread. AgentClient is the peer side: a plain TCP connection that writes raw packets and reads
 * fixed-length or header-sized replies. The static builders lay out the management and
 * command-control bytes that tests send. Each Agent changes the process working folder until
 * Dispose, which is why tests run one after another.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SsMgmtAgentNamespace;
using Xunit;

// the agent reads and writes relative to the working folder, which is one per process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SsMgmtAgentTests
{
    // The agent's window on its own thread, in a temporary working folder that holds
    // the shipped Templates/ and a SimSANs_Engines/ folder, listening on a free port.
    sealed class Agent : IDisposable
    {
        /// <summary>
        /// Temporary working folder, made unique by a GUID and deleted again by Dispose.
        /// </summary>
        public readonly string Dir;
        /// <summary>
        /// Working folder at construction time; Dispose restores it so the next test starts from
        /// the test host's folder.
        /// </summary>
        readonly string m_oldDir = Environment.CurrentDirectory;
        readonly Thread m_uiThread;
        readonly int m_port;
        /// <summary>
        /// Assigned on the UI thread; the constructor waits for Shown before any other code uses
        /// it.
        /// </summary>
        SsMgmtAgent m_form;

        public int Port { get { return m_port; } }
        public SsMgmtAgent Form { get { return m_form; } }

        public Agent(Action<string> prepare = null)
        {
            Dir = Path.Combine(Path.GetTempPath(), "ssagent-" + Guid.NewGuid().ToString("N"));
            CopyDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates"), Path.Combine(Dir, "Templates"));
            Directory.CreateDirectory(Path.Combine(Dir, "SimSANs_Engines"));
            // Prepare runs before the working folder is switched, so it gets the absolute Dir and
            // can add folders that the agent will find at start.
            if (prepare != null)
                prepare(Dir);
            // Switched before the form is created, because the agent reads and writes relative
            // paths from then on.
            Environment.CurrentDirectory = Dir;

            // Binding to port 0 lets the OS pick a free port; the probe is stopped at once so the
            // agent can listen on that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            m_port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The constructor blocks until the form is shown, so the window handle that Invoke
            // needs exists before anyone calls OnUi.
            ManualResetEvent shown = new ManualResetEvent(false);
            m_uiThread = new Thread(() =>
            {
                m_form = new SsMgmtAgent();
                m_form.Shown += (s, e) => shown.Set();
                Application.Run(m_form);
            });
            // WinForms needs a single-threaded apartment; a background thread cannot keep the test
            // process alive if the form hangs.
            m_uiThread.SetApartmentState(ApartmentState.STA);
            m_uiThread.IsBackground = true;
            m_uiThread.Start();
            Assert.True(shown.WaitOne(30000), "the agent's window did not show");

            // The port box and start button belong to the UI thread. Returning true only fits
            // OnUi's Func shape.
            OnUi(() =>
            {
                Field<TextBox>("textBoxPort").Text = m_port.ToString();
                Field<Button>("buttonStartListen").PerformClick();
                return true;
            });
        }

        /// <summary>
        /// Runs f on the form's thread and waits for it. Invoke returns object, hence the cast; an
        /// exception thrown in f is rethrown here.
        /// </summary>
        public T OnUi<T>(Func<T> f)
        {
            return (T)m_form.Invoke(f);
        }

        /// <summary>
        /// Reads a private instance field of the form by name. With a wrong name, GetField returns
        /// null and the call throws. Controls fetched this way should only be touched inside OnUi.
        /// </summary>
        public T Field<T>(string name)
        {
            return (T)typeof(SsMgmtAgent)
                .GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_form);
        }

        public string ClientList()
        {
            // One line per list entry, joined with \n, so an empty list gives an empty string.
            return OnUi(() => string.Join("\n", Field<ListBox>("listBoxClientList").Items.Cast<object>()));
        }

        public string Messages()
        {
            return OnUi(() => Field<RichTextBox>("richTextBoxMessages").Text);
        }

        public bool MessageBoxShown()
        {
            // Any open form besides the agent's own window is taken as a message box that it
            // raised.
            return OnUi(() => Application.OpenForms.Count) > 1;
        }

        // closes the agent's message boxes, each on its own thread, and counts them
        public int CloseMessageBoxes()
        {
            // The snapshot is taken on the UI thread, so the count covers the boxes open at that
            // moment.
            Form[] boxes = OnUi(() => Application.OpenForms.Cast<Form>().Where(f => f != m_form).ToArray());
            foreach (Form box in boxes)
                box.Invoke((Action)box.Close);
            return boxes.Length;
        }

        public void ClickStopListening()
        {
            OnUi(() => { Field<Button>("buttonStopListen").PerformClick(); return true; });
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            // Polls every 50 ms and fails the test after 10 seconds. The condition runs on the
            // test thread, so conditions that read controls must go through OnUi themselves.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        // connects, logs in and waits to be listed
        public AgentClient Connect(string loginName)
        {
            // Counts list lines ending in a space and the login name. Counting rather than testing
            // for presence lets a second client with the same name, such as two Consoles, be told
            // apart from the first.
            Func<int> listed = () => ClientList().Split('\n').Count(l => l.EndsWith(" " + loginName));
            int before = listed();
            AgentClient client = new AgentClient(m_port);
            // LOGIN carries the login name in the header's engine-name slot and has no payload.
            client.Send(Mgmt("LOGIN", loginName));
            WaitFor(() => listed() > before, "login of " + loginName);
            return client;
        }

        public string EnginePath(string name, string file = "")
        {
            // With the default empty file, Path.Combine gives the engine's folder itself.
            return Path.Combine(Dir, "SimSANs_Engines", name, file);
        }

        public void Dispose()
        {
            // Stops listening, as the button does, then closes the form, which ends
            // Application.Run and lets the UI thread finish.
            OnUi(() =>
            {
                Field<Button>("buttonStopListen").PerformClick();
                m_form.Close();
                return true;
            });
            // Waits at most 10 seconds; a thread that has not ended by then is a background thread
            // and is left behind.
            m_uiThread.Join(10000);
            Environment.CurrentDirectory = m_oldDir;
            // Delete throws IOException while a file in the folder is still in use; the folder is
            // then left in the temp path.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Recursive copy. File.Copy without overwrite is enough because every dst folder is
        /// freshly created.
        /// </summary>
        static void CopyDirectory(string src, string dst)
        {
            Directory.CreateDirectory(dst);
            foreach (string f in Directory.GetFiles(src))
                File.Copy(f, Path.Combine(dst, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(src))
                CopyDirectory(d, Path.Combine(dst, Path.GetFileName(d)));
        }

        // management packet: 64-byte header, then the payload
        public static byte[] Mgmt(string command, string engineName, params byte[][] payload)
        {
            // Payload pieces are joined in order, so several records fit in one packet. With no
            // pieces, the length is 0 and the packet is just the header.
            byte[] body = payload.SelectMany(p => p).ToArray();
            SS_MGMT_PACKET_HEADER header = new SS_MGMT_PACKET_HEADER();
            // Command and engine name are space-padded to 16 bytes; only the first 16 bytes are
            // copied, so longer strings are cut.
            Array.Copy(Encoding.ASCII.GetBytes(command.PadRight(16)), header.szCommandCode, 16);
            Array.Copy(Encoding.ASCII.GetBytes(engineName.PadRight(16)), header.szEngineName, 16);
            header.uiPayloadLen = (uint)body.Length;
            // ssGetBytes fills the first 64 bytes with the header, and the payload follows at
            // offset 64.
            byte[] packet = new byte[64 + body.Length];
            header.ssGetBytes(packet);
            body.CopyTo(packet, 64);
            return packet;
        }

        // SS_MGMT_REPORT_ENGINE: name (16), engine id, state
        public static byte[] EngineRecord(string name, uint engineId, uint state)
        {
            // 24 bytes in machine byte order. For example, ("Eng3", 0, 1) gives "Eng3" plus 12
            // spaces, then 00 00 00 00, then 01 00 00 00.
            return Encoding.ASCII.GetBytes(name.PadRight(16))
                .Concat(BitConverter.GetBytes(engineId)).Concat(BitConverter.GetBytes(state)).ToArray();
        }

        // SS_MGMT_ADD_NEW_ENGINE: template name (32), valid flag, name length
        public static byte[] TemplateChoice(string name)
        {
            // 40 bytes. The valid flag is always 1, and the length is taken before padding, so
            // "SimpleSAN" gives 9.
            return Encoding.ASCII.GetBytes(name.PadRight(32))
                .Concat(BitConverter.GetBytes(1u)).Concat(BitConverter.GetBytes((uint)name.Length)).ToArray();
        }

        // command-control packet: 64-byte header, then the payload
        public static byte[] CmndCtrl(uint signature, uint code, uint conClientId, uint engClientId, string engineName, string payload)
        {
            // The header fields are set directly on the packet type, and m_setXmitBuff writes them
            // into the first 64 bytes. The payload is ASCII, so its byte count equals
            // payload.Length.
            SsCmndCtrlSimple.Packet pkt = new SsCmndCtrlSimple.Packet();
            pkt.m_sigature = signature;
            pkt.m_cmndCode = code;
            pkt.m_conClientId = conClientId;
            pkt.m_engClientId = engClientId;
            pkt.m_byEngineName = Encoding.ASCII.GetBytes(engineName.PadRight(16));
            byte[] packet = new byte[64 + payload.Length];
            pkt.m_setXmitBuff(packet, 0, 64);
            Encoding.ASCII.GetBytes(payload).CopyTo(packet, 64);
            return packet;
        }
    }

    /// <summary>
    /// Plain TCP peer used for both consoles and engines. Each read waits at most 10 seconds and
    /// then throws an IOException.
    /// </summary>
    sealed class AgentClient : IDisposable
    {
        readonly TcpClient m_tcp;
        readonly NetworkStream m_stream;

        public AgentClient(int port)
        {
            m_tcp = new TcpClient("127.0.0.1", port);
            m_stream = m_tcp.GetStream();
            m_stream.ReadTimeout = 10000;
        }

        public void Send(byte[] data)
        {
            m_stream.Write(data, 0, data.Length);
        }

        // exactly n bytes; fewer only when the agent closed the connection
        public byte[] Read(int n)
        {
            byte[] buff = new byte[n];
            int got = 0;
            while (got < n)
            {
                // Read can return fewer bytes than asked for, hence the loop; 0 means the agent
                // closed the connection.
                int r = m_stream.Read(buff, got, n - got);
                if (r == 0)
                    return buff.Take(got).ToArray();
                got += r;
            }
            return buff;
        }

        // one management packet: the command and the payload its header announces
        public byte[] ReadMgmt(string expectedCommand)
        {
            // The payload length comes from the header, so a packet with no payload gives an empty
            // array.
            SS_MGMT_PACKET_HEADER header = new SS_MGMT_PACKET_HEADER(Read(64), 64);
            Assert.Equal(expectedCommand.PadRight(16), Encoding.ASCII.GetString(header.szCommandCode));
            return Read((int)header.uiPayloadLen);
        }

        // nothing arrives within half a second
        public bool IsQuiet()
        {
            // The wait is given in microseconds. A closed connection also counts as readable, so a
            // close is not quiet.
            return !m_tcp.Client.Poll(500000, SelectMode.SelectRead);
        }

        public void Dispose()
        {
            m_tcp.Close();
        }
    }
}
