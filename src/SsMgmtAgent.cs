/*
 * Runs a Windows Forms management agent that accepts TCP clients, relays command-control packets
 * between console clients and engine clients, and keeps lists of engines and engine templates
 * built from folders under the working directory. Start Listening binds a listening socket,
 * OnClientConnect registers each accepted socket as a numbered SocketClientEntry and arms an
 * asynchronous receive through WaitForData, and ssParseCmndCtrlHdr reads a received 64-byte header
 * and routes the buffer to a forward or return handler. The client, engine and template lists are
 * shared between the UI thread and socket callbacks, and each is guarded by its own mutex. The
 * engine and template lists reuse existing entries and track their live length in separate
 * counters. All folder paths are relative, so the working directory decides which engines and
 * templates are found.
 */
using System; 
using System.Collections; 
using System.ComponentModel; 
using System.Drawing; 
using System.IO; 
using System.Net; 
using System.Net.Sockets; 
using System.Runtime.Serialization.Formatters.Binary; 
using System.Text; 
using System.Threading; 
using System.Windows.Forms;

namespace SsMgmtAgentNamespace
{
      public partial class SsMgmtAgent: System.Windows.Forms.Form
    {
          /// <summary>
          /// Controls created and laid out by InitializeComponent; the two list and text views show
          /// connected clients and received messages.
          /// </summary>
          private System.Windows.Forms.Label label2;
          private System.Windows.Forms.RichTextBox richTextBoxReceivedMsg;
          private System.Windows.Forms.TextBox textBoxPort;
          private System.Windows.Forms.Label label5;
          private System.Windows.Forms.Button buttonStopListen;
          private System.Windows.Forms.Label label1;
          private System.Windows.Forms.TextBox textBoxIP;
          private System.Windows.Forms.Button buttonStartListen;
          private System.Windows.Forms.GroupBox groupBoxMessages;
          private System.Windows.Forms.RichTextBox richTextBoxMessages;
          private System.Windows.Forms.ListBox listBoxClientList;
          private System.Windows.Forms.Label label6;


          /// <summary>
          /// Padded to 16 characters; the return handlers compare a client's engine name against
          /// this exact string, so a client counts as a console only if its stored name matches it
          /// including the trailing spaces.
          /// </summary>
          public const string gszConsoleName = "Console         ";
          /// <summary>
          /// Engine states stored in SS_ENGINE_ENTRY.m_engineState; this file only ever assigns
          /// NONE or ONLINE.
          /// </summary>
          private const uint ENGINE_STATE_NONE = 0x00000000;
          private const uint ENGINE_STATE_ONLINE = 0x00000001;
          private const uint ENGINE_STATE_PENDING = 0x00000002;
          private const uint ENGINE_STATE_CONFIG = 0x00000003;
          /// <summary>
          /// Not referenced by the methods here; engine folders are built from a literal path in
          /// ssAddNewEngineToList.
          /// </summary>
          private const string gszEngineDirPrefix = "SS_ENGINE_";
          /// <summary>
          /// Management message tokens, each space-padded to the fixed byte width given in its
          /// trailing comment so it fills a fixed-size header field.
          /// </summary>
          public const string gszHeaderStart = "SimSANs_v3      "; // 16B
          public const string gszRequestLogin = "LOGIN           "; // 16B
          public const string gszRequestTest = "TEST            "; // 16B   
          public const string gszReportEngines = "REPORT_ENGINES  "; // 16B   
          public const string gszRemoveEngine = "REMOVE_ENGINE   "; // 16B   
          public const string gszGetTemplates = "GET_TEMPLATES   "; // 16B   
          public const string gszReportTemplates = "RPT_TEMPLATES   "; // 16B   
          public const string gszAddNewEngine = "ADD_NEW_ENGINE  "; // 16B   
          public const string gszRunEngine = "RUN_ENGINE      "; // 16B   
          public const string gszTermEngine = "TERM_ENGINE     "; // 16B   
          public const string gszGetSanFarms = "GET_SAN_FARMS   "; // 16B
          public const string gszRtnSanFarms = "RTN_SAN_FARMS   "; // 16B
          public const string gszGetSanData = "GET_SAN_DATA    "; // 16B
          public const string gszRtnSanData = "RTN_SAN_DATA    "; // 16B
          public const string gszGetConfData = "GET_CONF_DATA   "; // 16B   
          public const string gszDoneConfData = "DONE_CONF_DATA  "; // 16B   
          public const string gszSaveConfData = "SAVE_CONF_DATA  "; // 16B   
          public const string gszRespSaveData = "RESP_SAVE_DATA  "; // 16B   
          /// <summary>
          /// Space-filled fillers for blank fixed-width fields of 128, 32 and 16 bytes.
          /// </summary>
          public const string gszNoneByte128 = "                                                                                                                                "; // 128 B
          public const string gszNoneByte32 = "                                "; // 32 B
          public const string gszNoneEngineName = "                "; // 16 B
          public const string gszHeaderEnd = "SS_END  "; // 8B

          /// <summary>
          /// Socket buffer size of 1048576 bytes, which is 1 MiB.
          /// </summary>
          public const int SIZE_SOCK_BUFF = 1048576;
          public const int SIZE_BYTE_128 = 128;
          public const int SIZE_BYTE_32 = 32;
          public const int SIZE_BYTE_16 = 16;
          public const int SIZE_BYTE_8 = 8;
          /// <summary>
          /// Management header length; ssParseCmndCtrlHdr ignores any buffer shorter than this, and
          /// the forward handlers rewrite exactly this many leading bytes.
          /// </summary>
          public const int SIZE_MGMT_HEADER = 64;
          /// <summary>
          /// Message body sizes expressed in 8-byte units, for example 3 * 8 = 24 bytes for an
          /// engine report and 17 * 8 = 136 bytes for a save-config response.
          /// </summary>
          public const int SIZE_MGMT_RPT_ENGS = (SIZE_BYTE_8 * 3);
          public const int SIZE_MGMT_RPT_TEMP = (SIZE_BYTE_8 * 5);
          public const int SIZE_MGMT_ADD_NEW_ENG = (SIZE_BYTE_8 * 5);
          public const int SIZE_MGMT_RESP_SAVE_CONF = (SIZE_BYTE_8 * 17);

          public const int SIZE_GET_SAN_DATA_REQUEST = (SIZE_BYTE_8 * 7);


          /// <summary>
          /// Template folder names must be shorter than this, so a name may have at most 31
          /// characters.
          /// </summary>
          public const int SIZE_ENGINE_TEMPLATE_NAME = 32;


          /// <summary>
          /// Engine configuration record sizes in 8-byte units; the CPU option record is 16 + 4 *
          /// (3 * 16) = 208 bytes.
          /// </summary>
          public const int SIZE_MGMT_CONFIG_ENGINE_HEADER = (SIZE_BYTE_8 * 5);
          public const int SIZE_MGMT_CONFIG_ENGINE_HOST_PROP_HEADER = (SIZE_BYTE_8 * 1);
          public const int SIZE_MGMT_CONFIG_ENGINE_ONE_HOST = (SIZE_BYTE_8 * 16);
          public const int SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_ADAPTER = (SIZE_BYTE_8 * 1);
          public const int SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_ADAPTER_PORT = (SIZE_BYTE_8 * 8);
          public const int SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_IOGEN = (SIZE_BYTE_8 * 7);
          public const int SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_CPUOPT = (SIZE_BYTE_16 + 4 * (3 * SIZE_BYTE_16));
          ////////////////////////////////////////////////////////////////
          /// <summary>
          ///  Engine configuration data type definitions
          /// </summary>
          public const int SS_MAX_HOST_CNT = 256;        // arbitrary
          public const int SS_MAX_HOST_ADAPT_CNT = 16;        // depend on host type
          public const int SS_MAX_HOST_ADAPT_PORT_CNT = 4;         // depend on host type
          public const int SS_MAX_DEVICE_CNT = 64;         // device is a Fabric VE
          public const int SS_MAX_DEVICE_CHIP_CNT = 32;        // depend on device type (?)
          public const int SS_MAX_DEVICE_CHIP_PORT_CNT = 8;         // depend on device type (?)
          public const int SS_MAX_SWITCH_CNT = 128;
          public const int SS_MAX_SWITCH_LC_CNT = 8;       // depend on Switch type
          public const int SS_MAX_SWITCH_LC_PORT_CNT = 32;        // depend on Switch type
          public const int SS_MAX_ISL_CNT = 8;        // maximum ISL cout between two SW

		
          
	  /// <summary>
	  /// Recursively copies every file and subfolder of Src into Dst, overwriting existing files;
	  /// an empty Dst throws on the first index check.
	  /// </summary>
	  public static void copyDirectory(string Src,string Dst)
		{
			// Appends a separator so that Dst + file name forms a child path rather than gluing
			// the names together.
			if(Dst[Dst.Length-1]!=Path.DirectorySeparatorChar) 
			{
				Dst+=Path.DirectorySeparatorChar;
			}
			if(!Directory.Exists(Dst)) Directory.CreateDirectory(Dst);
			String[] Files = Directory.GetFileSystemEntries(Src);
			foreach(string Element in Files)
			{
				if (Directory.Exists(Element)) 
				{
					// Recursing with the child's own name rebuilds the same subfolder tree under
					// Dst.
					copyDirectory(Element,Dst+Path.GetFileName(Element));
				}
				else
				{
					System.IO.File.Copy(Element,Dst+Path.GetFileName(Element),true);
				}	
			}
		}
          /// <summary>
          /// Reports whether path resolves to a location strictly inside baseDir, comparing both in
          /// full form and ignoring case.
          /// </summary>
          private static bool ssIsPathUnderFolder(string baseDir, string path)
          {
              try
              {
                  // The trailing separator stops a sibling such as "Templates2" from passing as a
                  // child of "Templates".
                  string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                  // With its own trailing separator trimmed, the base folder itself fails the
                  // test; ".\Templates\..\x" resolves outside the base and also fails.
                  string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
                  return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
              }
              catch (Exception)
              {
                  // Any path that cannot be resolved counts as outside.
                  return false;
              }
          }
          private System.Net.Sockets.Socket m_mainSocket;

          /// <summary>
          /// Connected clients in accept order; a client's number is its index plus one, and
          /// ssParseCmndCtrlHdr relies on that when it indexes this list.
          /// </summary>
          private System.Collections.ArrayList m_socketClientList
 = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList());

          /// <summary>
          /// Engine entries; only the first m_engineCount are live, and later slots are kept for
          /// reuse when the list is rebuilt.
          /// </summary>
          private System.Collections.ArrayList m_engineList
 = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList());

          /// <summary>
          /// Template entries, live up to m_engineTemplateCount and reused on rebuild in the same
          /// way as the engine list.
          /// </summary>
          private System.Collections.ArrayList m_engineTemplateList
 = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList());


          /// <summary>
          /// 32 spaces, matching SIZE_ENGINE_TEMPLATE_NAME.
          /// </summary>
          private string gszEmptyTemplate = "                                ";
          private int m_engineCount = 0;
          private int m_engineTemplateCount = 0;
          /// <summary>
          /// Last client number issued; it is incremented once per accepted connection, so the
          /// first client gets 1.
          /// </summary>
          private int m_clientCount;

          /// <summary>
          /// One shared receive callback, created on first use in WaitForData and reused for every
          /// client.
          /// </summary>
          public AsyncCallback pfnWorkerCallBack;

          /// <summary>
          /// Builds the template list before the engine list; both read folders relative to the
          /// current directory at startup.
          /// </summary>
          public SsMgmtAgent()
          {
              InitializeComponent();
              textBoxIP.Text = GetIP();
              ssBuildEngineTemplateList();

              ssBuildEngineList();
          }

          /// <summary>
          /// Windows Forms requires a single-threaded apartment on the UI thread.
          /// </summary>
          [STAThread]
          public static void Main(string[] args)
          {
              Application.Run(new SsMgmtAgent());
          }

          /// <summary>
          /// Designer-style construction of the form; Start and Stop Listening are wired to their
          /// click handlers here, and the port box defaults to 10028.
          /// </summary>
          private void InitializeComponent()
          {
              this.buttonStartListen = new System.Windows.Forms.Button();
              this.textBoxIP = new System.Windows.Forms.TextBox();
              this.label1 = new System.Windows.Forms.Label();
              this.buttonStopListen = new System.Windows.Forms.Button();
              this.label5 = new System.Windows.Forms.Label();
              this.textBoxPort = new System.Windows.Forms.TextBox();
              this.richTextBoxReceivedMsg = new System.Windows.Forms.RichTextBox();
              this.label2 = new System.Windows.Forms.Label();
              this.listBoxClientList = new System.Windows.Forms.ListBox();
              this.label6 = new System.Windows.Forms.Label();
              this.groupBoxMessages = new System.Windows.Forms.GroupBox();
              this.richTextBoxMessages = new System.Windows.Forms.RichTextBox();
              this.groupBoxMessages.SuspendLayout();
              this.SuspendLayout();
              // 
              // buttonStartListen
              // 
              this.buttonStartListen.BackColor = System.Drawing.SystemColors.Control;
              this.buttonStartListen.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
              this.buttonStartListen.ForeColor = System.Drawing.Color.Black;
              this.buttonStartListen.Location = new System.Drawing.Point(19, 75);
              this.buttonStartListen.Name = "buttonStartListen";
              this.buttonStartListen.Size = new System.Drawing.Size(91, 48);
              this.buttonStartListen.TabIndex = 4;
              this.buttonStartListen.Text = "Start Listening";
              this.buttonStartListen.UseVisualStyleBackColor = false;
              this.buttonStartListen.Click += new System.EventHandler(this.ButtonStartListenClick);
              // 
              // textBoxIP
              // 
              this.textBoxIP.Location = new System.Drawing.Point(88, 16);
              this.textBoxIP.Name = "textBoxIP";
              this.textBoxIP.ReadOnly = true;
              this.textBoxIP.Size = new System.Drawing.Size(120, 20);
              this.textBoxIP.TabIndex = 12;
              this.textBoxIP.Text = "127.0.0.1";
              // 
              // label1
              // 
              this.label1.Location = new System.Drawing.Point(16, 43);
              this.label1.Name = "label1";
              this.label1.Size = new System.Drawing.Size(48, 16);
              this.label1.TabIndex = 1;
              this.label1.Text = "Port";
              // 
              // buttonStopListen
              // 
              this.buttonStopListen.BackColor = System.Drawing.SystemColors.Control;
              this.buttonStopListen.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
              this.buttonStopListen.ForeColor = System.Drawing.Color.Black;
              this.buttonStopListen.Location = new System.Drawing.Point(121, 75);
              this.buttonStopListen.Name = "buttonStopListen";
              this.buttonStopListen.Size = new System.Drawing.Size(87, 48);
              this.buttonStopListen.TabIndex = 5;
              this.buttonStopListen.Text = "Stop Listening";
              this.buttonStopListen.UseVisualStyleBackColor = false;
              this.buttonStopListen.Click += new System.EventHandler(this.ButtonStopListenClick);
              // 
              // label5
              // 
              this.label5.Location = new System.Drawing.Point(444, 9);
              this.label5.Name = "label5";
              this.label5.Size = new System.Drawing.Size(192, 16);
              this.label5.TabIndex = 10;
              this.label5.Text = "Message Received From Clients";
              // 
              // textBoxPort
              // 
              this.textBoxPort.Location = new System.Drawing.Point(88, 40);
              this.textBoxPort.Name = "textBoxPort";
              this.textBoxPort.Size = new System.Drawing.Size(59, 20);
              this.textBoxPort.TabIndex = 0;
              this.textBoxPort.Text = "10028";
              // 
              // richTextBoxReceivedMsg
              // 
              this.richTextBoxReceivedMsg.BackColor = System.Drawing.SystemColors.InactiveCaptionText;
              this.richTextBoxReceivedMsg.Location = new System.Drawing.Point(447, 28);
              this.richTextBoxReceivedMsg.Name = "richTextBoxReceivedMsg";
              this.richTextBoxReceivedMsg.ReadOnly = true;
              this.richTextBoxReceivedMsg.Size = new System.Drawing.Size(192, 160);
              this.richTextBoxReceivedMsg.TabIndex = 9;
              this.richTextBoxReceivedMsg.Text = "";
              // 
              // label2
              // 
              this.label2.Location = new System.Drawing.Point(16, 16);
              this.label2.Name = "label2";
              this.label2.Size = new System.Drawing.Size(56, 16);
              this.label2.TabIndex = 2;
              this.label2.Text = "Server IP";
              // 
              // listBoxClientList
              // 
              this.listBoxClientList.BackColor = System.Drawing.SystemColors.Control;
              this.listBoxClientList.Location = new System.Drawing.Point(236, 28);
              this.listBoxClientList.Name = "listBoxClientList";
              this.listBoxClientList.Size = new System.Drawing.Size(192, 160);
              this.listBoxClientList.TabIndex = 15;
              // 
              // label6
              // 
              this.label6.Location = new System.Drawing.Point(233, 9);
              this.label6.Name = "label6";
              this.label6.Size = new System.Drawing.Size(184, 16);
              this.label6.TabIndex = 16;
              this.label6.Text = "Connected Clients";
              // 
              // groupBoxMessages
              // 
              this.groupBoxMessages.Controls.Add(this.richTextBoxMessages);
              this.groupBoxMessages.Location = new System.Drawing.Point(21, 206);
              this.groupBoxMessages.Name = "groupBoxMessages";
              this.groupBoxMessages.Size = new System.Drawing.Size(618, 305);
              this.groupBoxMessages.TabIndex = 21;
              this.groupBoxMessages.TabStop = false;
              this.groupBoxMessages.Text = "Messages";
              // 
              // richTextBoxMessages
              // 
              this.richTextBoxMessages.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular,
                  System.Drawing.GraphicsUnit.Point, ((byte)(0)));
              this.richTextBoxMessages.ForeColor = System.Drawing.Color.Navy;
              this.richTextBoxMessages.Location = new System.Drawing.Point(7, 19);
              this.richTextBoxMessages.Name = "richTextBoxMessages";
              this.richTextBoxMessages.Size = new System.Drawing.Size(605, 269);
              this.richTextBoxMessages.TabIndex = 0;
              this.richTextBoxMessages.Text = "";
              // 
              // SsMgmtAgent
              // 
              this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
              this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
              this.ClientSize = new System.Drawing.Size(657, 528);
              this.Controls.Add(this.groupBoxMessages);
              this.Controls.Add(this.label6);
              this.Controls.Add(this.listBoxClientList);
              this.Controls.Add(this.textBoxIP);
              this.Controls.Add(this.textBoxPort);
              this.Controls.Add(this.label5);
              this.Controls.Add(this.richTextBoxReceivedMsg);
              this.Controls.Add(this.buttonStopListen);
              this.Controls.Add(this.buttonStartListen);
              this.Controls.Add(this.label2);
              this.Controls.Add(this.label1);
              this.Name = "SsMgmtAgent";
              this.Text = "SimSANs_v3 Management Agent";
              this.groupBoxMessages.ResumeLayout(false);
              this.ResumeLayout(false);
              this.PerformLayout();
          }
          
	  
          /// <summary>
          /// Rebuilds the template list from the subfolders of .\Templates, one entry per folder
          /// name.
          /// </summary>
          private void ssBuildEngineTemplateList()
		{
           try
              {
                  m_engineTemplateAccessLock.WaitOne();
                  // Existing live entries are marked invalid first, so stale templates stay
                  // invalid if fewer folders are found this time.
                  for (int i = 0; i < m_engineTemplateCount; i++)
                  {
                      SS_ENGINE_TEMPLATE_ENTRY tmpEntry = (SS_ENGINE_TEMPLATE_ENTRY)m_engineTemplateList[i];
                      tmpEntry.m_bEntryValid = false;
                  }

                  // Resetting the count lets the loop below overwrite slots from index 0 before it
                  // appends new ones.
                  m_engineTemplateCount = 0;
                  m_engineTemplateAccessLock.ReleaseMutex();

                  DirectoryInfo gi_dirInfo = new DirectoryInfo(".\\Templates");
                  DirectoryInfo[] gia_dirInfo = gi_dirInfo.GetDirectories();

                  foreach (DirectoryInfo i_dir in gia_dirInfo)
                  {
                      // A 32-character name or longer would not fit the 32-byte template field, so
                      // it is skipped with a message.
                      if (i_dir.Name.Length >= SIZE_ENGINE_TEMPLATE_NAME)
                      {
                          MessageBox.Show("Tempalte name must < " + (SIZE_ENGINE_TEMPLATE_NAME - 1));
                          continue;
                      }


                      // The lock is taken per folder, so other threads can read the list between
                      // entries during a rebuild.
                      m_engineTemplateAccessLock.WaitOne();
                      // Reuses a previously allocated entry when one exists at this slot,
                      // otherwise appends a new one.
                      if (m_engineTemplateCount < m_engineTemplateList.Count)
                      {
                          SS_ENGINE_TEMPLATE_ENTRY tmpEntry = (SS_ENGINE_TEMPLATE_ENTRY)m_engineTemplateList[m_engineTemplateCount];

                          tmpEntry.m_szEngineName = i_dir.Name;
                          tmpEntry.m_bEntryValid = true;
                      }
                      else
                      {
                          SS_ENGINE_TEMPLATE_ENTRY tmpEntry = new SS_ENGINE_TEMPLATE_ENTRY(i_dir.Name);
                          tmpEntry.m_bEntryValid = true;
                          m_engineTemplateList.Add(tmpEntry);
                      }
                      m_engineTemplateCount++;
                      m_engineTemplateAccessLock.ReleaseMutex();
                  }
              }
              catch (Exception exception)
              {
                  MessageBox.Show(exception.Message);
              }
		}
          /// <summary>
          /// Registers an engine from a 16-byte space-padded name field, creates its folder and
          /// optional template copy, and announces it to consoles; a name that already exists only
          /// has its state updated.
          /// </summary>
          private void ssAddNewEngineToList(byte[] byEngineName, bool onlineFlag, int clientId, string template)
          {
              bool bLockFlag = false;
              try
              {
                  // A leading space would produce an empty name, so it is rejected before any
                  // parsing.
                  if (byEngineName[0] == 0x20)
                  {
                      MessageBox.Show("[ADD_ENGINE_LIST] Engine name cannot begin with space character!");
                      return;
                  }

                  // The name ends at the first space; with no space in all 16 bytes the length
                  // stays 15, so the last byte is dropped.
                  int eNameLen = SIZE_BYTE_16 - 1;
                  for (int i = 0; i < SIZE_BYTE_16; i++)
                  {
                      if (byEngineName[i] == 0x20)
                      {
                          eNameLen = i;
                          break;
                      }
                  }

                  // Example: "ENG1" followed by 12 spaces gives eNameLen 4 and the name "ENG1".
                  char[] cEngineName = new char[eNameLen];
                  System.Text.Decoder decoder1 = System.Text.Encoding.UTF8.GetDecoder();
                  decoder1.GetChars(byEngineName, 0, eNameLen, cEngineName, 0);

                  String engineName = new String(cEngineName);

                  // Rejects names made only of dots (such as "." or ".."), names with characters
                  // invalid in a file name, and names with any of the listed shell-special
                  // characters, since the name becomes a folder and batch file name.
                  if (engineName.Trim('.').Length == 0
                      || engineName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                      || engineName.IndexOfAny(new char[] { '&', '^', '%', '(', ')', '!' }) >= 0)
                  {
                      MessageBox.Show("[ADD_ENGINE_LIST] Invalid engine name!");
                      return;
                  }


                  // bLockFlag records ownership so the catch block releases the mutex only if this
                  // thread holds it.
                  m_engineListAccessLock.WaitOne();
                  bLockFlag = true;

                  bool notFound = true;
                  for (int i = 0; i < m_engineCount; i++)
                  {
                      SS_ENGINE_ENTRY tmpEngine = (SS_ENGINE_ENTRY)m_engineList[i];
                      
                      // Duplicate check ignores case, so "eng1" matches an existing "ENG1".
                      if (tmpEngine.m_szEngineName.ToUpper() == engineName.ToUpper())
                      {
                          MessageBox.Show("[AGENT] Engine[" + engineName + "] exists.");
                          notFound = false;

                          // For an existing engine only the state changes: no folder, template
                          // copy or console notice follows.
                          if( onlineFlag ) {
                              tmpEngine.m_engineState = ENGINE_STATE_ONLINE;
                          }
                          else {
                              tmpEngine.m_engineState = ENGINE_STATE_NONE;
                          }
                          break;
                      }
                  }
                  
                  if (notFound)
                  {
                      SS_ENGINE_ENTRY ssEntry = new SS_ENGINE_ENTRY(engineName);

                      if (onlineFlag)
                      {
                          ssEntry.m_engineState = ENGINE_STATE_ONLINE;
                      }
                      else
                      {
                          ssEntry.m_engineState = ENGINE_STATE_NONE;
                      }
                      m_engineList.Add(ssEntry);
                      m_engineCount++;

                      // After appending, the live count and the list length must be equal, because
                      // an add here never reuses a slot.
                      if (m_engineCount != m_engineList.Count)
                          MessageBox.Show("[AGENT] Found inconsistent Engine list count!");

                      // create the directory for the new Engine
                      String envPath = ".\\SimSANs_Engines\\" + engineName;
                      DirectoryInfo diEnv = new DirectoryInfo(envPath);

                      // The engine's working folder under .\SimSANs_Engines is created only if it
                      // is missing.
                      if (!diEnv.Exists)
                          diEnv.Create();

                      // copy the template
                      if ((template != null)) {
                          String templatePath = ".\\Templates\\" + template;
                          // The template is copied only when it resolves inside .\Templates and
                          // exists, so a name containing ".." cannot point the copy elsewhere.
                          if (ssIsPathUnderFolder(".\\Templates", templatePath) && Directory.Exists(templatePath)) {
                              DirectoryInfo  diTplt = new DirectoryInfo(templatePath);
                              copyDirectory( diTplt.FullName , diEnv.FullName ); 

                              // The start script is written only once; an existing
                              // Start_<name>.bat is kept unchanged.
                              String fileName = ".\\Start_" + engineName + ".bat";
                              FileInfo fi = new FileInfo( fileName ); 
                              if( !fi.Exists ) {
                                  StreamWriter  w = File.CreateText( fileName ); 
                                  w.WriteLine( "cd " + envPath ); 
                                  w.Write( w.NewLine ); 
                                  w.WriteLine( "SimSANs_v3.exe" ); 
                                  w.Close();
                              }
                          }
                      }

                      // Consoles receive the raw name bytes; an online engine is sent with the
                      // requesting client's id, an offline one with id 0.
                      if (onlineFlag) {
                          ssPopulateEngineToAllConsoles(byEngineName, (uint)clientId, ENGINE_STATE_ONLINE);
                      }
                      else {
                          ssPopulateEngineToAllConsoles(byEngineName, 0, ENGINE_STATE_NONE);
                      }
                  }


                  m_engineListAccessLock.ReleaseMutex();
                  bLockFlag = false;



              }
              catch (Exception exception)
              {
                  // Releases the mutex only if this thread acquired it before the failure.
                  if (bLockFlag == true)
                      m_engineListAccessLock.ReleaseMutex();

                  MessageBox.Show("Error on adding new engine to the list: " + exception.Message);
              }
          }
          /// <summary>
          /// Rebuilds the engine list from the subfolders of .\SimSANs_Engines, with every engine
          /// starting in state NONE.
          /// </summary>
          private void ssBuildEngineList()
          {
              
              try
              {
                  m_engineListAccessLock.WaitOne();
                  // Live entries are blanked and the count reset, so slots are overwritten from
                  // index 0 and stale entries beyond the new count stay empty.
                  for (int i = 0; i < m_engineCount; i++)
                  {
                      SS_ENGINE_ENTRY tmpEngine = (SS_ENGINE_ENTRY)m_engineList[i];

                      tmpEngine.m_engineState = ENGINE_STATE_NONE;
                      tmpEngine.m_szEngineName = "";
                  }

                  m_engineCount = 0;

                  m_engineListAccessLock.ReleaseMutex();

                  DirectoryInfo gi_dirInfo = new DirectoryInfo(".\\SimSANs_Engines");
                  DirectoryInfo[] gia_dirInfo = gi_dirInfo.GetDirectories();

                  foreach (DirectoryInfo i_dir in gia_dirInfo)
                  {
                      // Names of 16 characters or more would not fit the 16-byte engine name
                      // field, so they are skipped.
                      if (i_dir.Name.Length >= SIZE_BYTE_16)
                      {
                          MessageBox.Show("Tempalte name must < " + (SIZE_BYTE_16 - 1));
                          continue;
                      }


                      m_engineListAccessLock.WaitOne();
                      // Reuses an old entry at this slot when one exists, otherwise appends a new
                      // one; the mutex is held only for one folder at a time.
                      if (m_engineCount < m_engineList.Count)
                      {
                          SS_ENGINE_ENTRY tmpEntry = (SS_ENGINE_ENTRY)m_engineList[m_engineCount];

                          tmpEntry.m_szEngineName = i_dir.Name;
                          tmpEntry.m_engineState = ENGINE_STATE_NONE;
                      }
                      else
                      {
                          SS_ENGINE_ENTRY tmpEntry = new SS_ENGINE_ENTRY(i_dir.Name);
                          tmpEntry.m_engineState = ENGINE_STATE_NONE;
                          m_engineList.Add(tmpEntry);
                      }
                      m_engineCount++;
                      m_engineListAccessLock.ReleaseMutex();
                  }
              }
              catch (Exception exception)
              {
                  MessageBox.Show(exception.Message);
              }		
          }
          /// <summary>
          /// Starts listening: marks all engines offline, parses the port, binds to all local IPv4
          /// addresses and begins accepting clients.
          /// </summary>
          private void ButtonStartListenClick(object sender, System.EventArgs e)
          {
              try
              {
                  // reset the engine status
                  m_engineListAccessLock.WaitOne();
                  // Every engine is reset to NONE, so engines count as online only after they
                  // connect again.
                  for (int i = 0; i < m_engineCount; i++)
                  {
                      SS_ENGINE_ENTRY tmpEngine = (SS_ENGINE_ENTRY)m_engineList[i];

                      tmpEngine.m_engineState = ENGINE_STATE_NONE;
                  }

                  m_engineListAccessLock.ReleaseMutex();

                  //check the port value
                  if (textBoxPort.Text == "")
                  {
                      MessageBox.Show("Please enter a Port Number");
                      return;
                  }
                  string portStr = textBoxPort.Text;

                  // A non-numeric port throws here and is reported by the catch block before any
                  // socket is created.
                  int port = System.Convert.ToInt32(portStr);
                  //Create the listening socket...
                  m_mainSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork,
                                                               SocketType.Stream,
                                                               ProtocolType.Tcp);
                  IPEndPoint ipLocal = new IPEndPoint(IPAddress.Any, port);
                  //Bind to local IP Address...
                  m_mainSocket.Bind(ipLocal);
                  //Start listening...
                  m_mainSocket.Listen(4);
                  // Create the call back for any client connections...
                  m_mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
                  // Disables Start and enables Stop, but only once bind, listen and BeginAccept
                  // have all succeeded.
                  UpdateControls(true);
              }
              catch (Exception se)
              {
                  MessageBox.Show(se.Message);
              }
          }

          /// <summary>
          /// Keeps exactly one of the two buttons enabled, according to the listening state.
          /// </summary>
          private void UpdateControls(bool listening)
          {
              buttonStartListen.Enabled = !listening;
              buttonStopListen.Enabled = listening;
          }
          /// <summary>
          /// Accept callback: registers the new socket as a numbered client, starts receiving from
          /// it, then re-arms the accept so that later clients are taken too.
          /// </summary>
          public void OnClientConnect(IAsyncResult asyn)
          {
              try
              {
                  // Here we complete/end the BeginAccept() asynchronous call
                  // by calling EndAccept() - which returns the reference to
                  // a new Socket object
                  Socket workerSocket = m_mainSocket.EndAccept(asyn);

                  // The remote endpoint text becomes the client's display name.
                  string strValue = workerSocket.RemoteEndPoint.ToString();

                  // The number is issued and the entry appended under the same mutex, which keeps
                  // client number minus one equal to the entry's list index.
                  m_clientAccessLock.WaitOne();
                  // atomic operation
                  Interlocked.Increment(ref m_clientCount);
                  // The engine name starts empty and is filled in elsewhere.
                  SocketClientEntry   tmpEnt = new SocketClientEntry( workerSocket, m_clientCount, "" );
                  tmpEnt.m_clientSocketName = strValue; 
                  m_socketClientList.Add(tmpEnt);


                  UpdateClientListControl();
                  m_clientAccessLock.ReleaseMutex();

                  // Start receiving any data written by the connected client
                  // asynchronously
                  WaitForData(workerSocket, m_clientCount);
                  // Continue the waiting for connection...
                  m_mainSocket.BeginAccept(new System.AsyncCallback(OnClientConnect), null);
              }
              catch (ObjectDisposedException)
              {
                  // Once the listening socket is closed, EndAccept throws ObjectDisposedException;
                  // the accept loop then stops without re-arming.
                  System.Diagnostics.Debugger.Log(0, "1", "\n OnClientConnection: Socket has been closed\n");
              }
              catch (SocketException se)
              {
                  // a failed accept: keep waiting for the next connection
                  m_mainSocket.BeginAccept(new System.AsyncCallback(OnClientConnect), null);
                  // The message box is shown only after the next accept has already been armed.
                  MessageBox.Show(se.Message);
              }

          }


          /// <summary>
          /// Starts one asynchronous receive into a new SocketPacket, which carries both the buffer
          /// and the client number to the receive callback as its state object.
          /// </summary>
          public void WaitForData(System.Net.Sockets.Socket soc, int clientNumber)
          {
              try
              {
                  if (pfnWorkerCallBack == null)
                  {
                      // Specify the call back function which is to be
                      // invoked when there is any write activity by the
                      // connected client
                      pfnWorkerCallBack = new AsyncCallback(OnDataReceived);
                  }
                  // A fresh packet per receive means each callback gets its own buffer.
                  SocketPacket theSocPkt = new SocketPacket(soc, clientNumber);

                  // start listening to the data asynchronously
                  soc.BeginReceive(theSocPkt.dataBuffer, 0,
                                     theSocPkt.dataBuffer.Length,
                                     SocketFlags.None,
                                     pfnWorkerCallBack,
                                     theSocPkt);

              }
              catch (SocketException se)
              {
                  MessageBox.Show(se.Message);
              }

          }

          /// <summary>
          /// Forwards a console request to the engine named in the packet header, after writing the
          /// updated header back into the buffer.
          /// </summary>
          private void ssHandleGetDevIoStatsData(byte[] dataBuff, int buffLen, SsCmndCtrlSimple.Packet cmndCtrlPkt)
          {
              bool bLockFlag = false;
              try
              {
                  // The engine's registered client number must equal this id; otherwise the
                  // request is refused.
                  uint conClientId = cmndCtrlPkt.m_engClientId;

                  m_clientAccessLock.WaitOne();
                  bLockFlag = true;
                  // The lookup runs under the client mutex so the entry and its socket cannot
                  // change while the send is in progress.
                  SocketClientEntry pTmpMyEnt = ssGetSocketClientByEngineName(cmndCtrlPkt.m_szEngineName);

                  if (pTmpMyEnt != null)
                  {
                      if (pTmpMyEnt.m_clientNumber != conClientId)
                      {
                          // Thrown inside the try block, so the request is logged and dropped and
                          // the mutex is released.
                          throw new Exception("Engine (" + cmndCtrlPkt.m_szEngineName + ") changed client id");
                      }


                      // construct a packet with updated header
                      cmndCtrlPkt.m_setXmitBuff(dataBuff, 0, SIZE_MGMT_HEADER);
                      // Sends buffLen bytes: the rewritten 64-byte header plus the unchanged body.
                      // If no engine matches the name, nothing is sent.
                      pTmpMyEnt.m_currentSocket.Send(dataBuff, buffLen, SocketFlags.None);

                  }


                  m_clientAccessLock.ReleaseMutex();
                  bLockFlag = false;
              }
              // Handle the case where sending fails
              catch (Exception exception)
              {
                  if (bLockFlag == true)
                      m_clientAccessLock.ReleaseMutex();
                  // Failures are logged, never rethrown, so a bad packet or failed send never
                  // reaches the receive path.
                  ssLoggingMessages(exception.TargetSite.Name + " : " + exception.Message, 0);
              }
          }

          /// <summary>
          /// Returns an engine's reply to the console whose client number is in the header,
          /// forwarding the buffer exactly as received.
          /// </summary>
          private void ssHandleGetDevIoStatsDataRtn(byte[] dataBuff, int buffLen, uint conClientId)
          {
              bool bLockFlag = false;
              try
              {
                  m_clientAccessLock.WaitOne();
                  bLockFlag = true;

                  // The id is cast to int; an unknown id returns null and the reply is dropped
                  // silently.
                  SocketClientEntry pTmpMyEnt = ssGetSocketClientByClientId((int)conClientId);

                  ssLoggingMessages("console client_id (" + conClientId + ")", 0);
                  if (pTmpMyEnt != null )
                  {
                      // Only a client registered under the padded console name may receive the
                      // reply.
                      if (pTmpMyEnt.m_clientEngineName != gszConsoleName)
                      {
                          throw new Exception("client (" + conClientId + ") is not Console");
                      }


                      pTmpMyEnt.m_currentSocket.Send(dataBuff, buffLen, SocketFlags.None);
                  }


                  m_clientAccessLock.ReleaseMutex();
                  bLockFlag = false;
              }
              // Handle the case where sending fails
              catch (Exception exception)
              {
                  if (bLockFlag == true)
                      m_clientAccessLock.ReleaseMutex();
                  ssLoggingMessages(exception.TargetSite.Name + " : " + exception.Message, 0);
              }
          }

          /// <summary>
          /// Forwards a console live-data request to the named engine, following the same check,
          /// header rewrite and send steps as ssHandleGetDevIoStatsData.
          /// </summary>
          private void ssHandleGetEngLiveData(byte[] dataBuff, int buffLen, SsCmndCtrlSimple.Packet cmndCtrlPkt)
          {
              bool bLockFlag = false;
              try
              {
                  uint conClientId = cmndCtrlPkt.m_engClientId;

                  m_clientAccessLock.WaitOne();
                  bLockFlag = true;
                  // The engine is matched by the name field of the parsed header.
                  SocketClientEntry pTmpMyEnt = ssGetSocketClientByEngineName(cmndCtrlPkt.m_szEngineName);

                  if (pTmpMyEnt != null)
                  {
                      if (pTmpMyEnt.m_clientNumber != conClientId)
                      {
                          throw new Exception("Engine (" + cmndCtrlPkt.m_szEngineName + ") changed client id");
                      }


                      // construct a packet with updated header
                      cmndCtrlPkt.m_setXmitBuff(dataBuff, 0, SIZE_MGMT_HEADER);
                      // The header bytes were rewritten just above, so the engine receives the
                      // console id stamped by ssParseCmndCtrlHdr.
                      pTmpMyEnt.m_currentSocket.Send(dataBuff, buffLen, SocketFlags.None);

                  }


                  m_clientAccessLock.ReleaseMutex();
                  bLockFlag = false;
              }
              // Handle the case where sending fails
              catch (Exception exception)
              {
                  if (bLockFlag == true)
                      m_clientAccessLock.ReleaseMutex();
                  ssLoggingMessages(exception.TargetSite.Name + " : " + exception.Message, 0);
              }
          }

          /// <summary>
          /// Sends an engine's live-data reply back to the console identified in the header,
          /// unchanged, after confirming that client is a console.
          /// </summary>
          private void ssHandleGetEngLiveDataRtn(byte[] dataBuff, int buffLen, uint conClientId)
          {
              bool bLockFlag = false;
              try
              {
                  m_clientAccessLock.WaitOne();
                  bLockFlag = true;
                  // A null result, meaning no client has this number, skips the send.
                  SocketClientEntry pTmpMyEnt = ssGetSocketClientByClientId((int)conClientId);

                  ssLoggingMessages("console client_id (" + conClientId + ")", 0);
                  if (pTmpMyEnt != null)
                  {
                      if (pTmpMyEnt.m_clientEngineName != gszConsoleName)
                      {
                          throw new Exception("client (" + conClientId + ") is not Console");
                      }


                      pTmpMyEnt.m_currentSocket.Send(dataBuff, buffLen, SocketFlags.None);
                  }


                  m_clientAccessLock.ReleaseMutex();
                  bLockFlag = false;
              }
              // Handle the case where sending fails
              catch (Exception exception)
              {
                  if (bLockFlag == true)
                      m_clientAccessLock.ReleaseMutex();
                  ssLoggingMessages(exception.TargetSite.Name + " : " + exception.Message, 0);
              }
          }



          /// <summary>
          /// Parses the 64-byte command-control header of a received buffer and dispatches it by
          /// command code; returns true when the header was read and dispatched, and false for
          /// short buffers or any failure.
          /// </summary>
          private bool ssParseCmndCtrlHdr(SocketPacket socketData, int buffLen)
          {
              bool bHandleFlag = false;

              // A buffer shorter than the header is left unhandled and returns false.
              if (buffLen >= SIZE_MGMT_HEADER)
              {
                  // it might be a command control packet
                  Byte[] dataBuff = socketData.dataBuffer;
                  string szMsg;

                  try
                  {
                      // Client numbers start at 1, so 0 or a negative number cannot map to a list
                      // index.
                      if (socketData.m_clientNumber < 1)
                      {
                          throw new Exception("invalid client (" + socketData.m_clientNumber + ")");
                      }
                      // Example: client number 3 reads list index 2; a number past the end of the
                      // list throws and is caught below.
                      int clientIndx = socketData.m_clientNumber - 1;
                      SocketClientEntry pTmpMyEnt = (SocketClientEntry)m_socketClientList[clientIndx];

                      // A null slot means the client was removed but its position kept, so the
                      // numbers of later clients still match their indexes.
                      if (pTmpMyEnt == null)
                      {
                          throw new Exception("client (" + socketData.m_clientNumber + ") removed");
                      }
                      //* fetch cmnd packet header from message buffer
                      SsCmndCtrlSimple.Packet cmndCtrlPkt = new SsCmndCtrlSimple.Packet();

                      // Fills the packet fields from the first 64 bytes of the buffer.
                      cmndCtrlPkt.m_getData(dataBuff, SIZE_MGMT_HEADER);

                      // Buffers without the command-control signature are logged as failures, and
                      // false is returned.
                      if (cmndCtrlPkt.m_sigature != SsCmndCtrlSimple.SS_CMND_CTRL_SIG)
                      {
                          throw new Exception("non-CmndCtrl packet received");
                      }
                      uint cmndCode = cmndCtrlPkt.m_cmndCode;
                      switch (cmndCode)
                      {
                          // A request arriving from a console: the sender's own client number is
                          // stamped as the console id before forwarding, so the reply can be
                          // routed back.
                          case (uint)SsCmndCtrlSimple.CmndCode.getEngLiveData_SC2MA:   // GET_ENG_RUN_DATA_SC_MA 00 -> MA_EG
                              {
                                  cmndCtrlPkt.m_conClientId = (uint)pTmpMyEnt.m_clientNumber;
                                  ssLoggingMessages("console client id: " + cmndCtrlPkt.m_conClientId, 0);
                                  ssHandleGetEngLiveData(dataBuff, buffLen, cmndCtrlPkt);
                                  break;
                              }
                          // This code takes the return path: the buffer goes to the console whose
                          // id is in the header.
                          case (uint)SsCmndCtrlSimple.CmndCode.getEngLiveData_MA2EG:   // GET_ENG_RUN_DATA_MA_EG 01 -> MA_SC
                              {
                                  ssHandleGetEngLiveDataRtn(dataBuff, buffLen, cmndCtrlPkt.m_conClientId);
                                  break;
                              }


                          // Both codes stamp the sender as the console and use the device
                          // statistics forward handler.
                          case (uint)SsCmndCtrlSimple.CmndCode.getEngLiveData_EG2MA:
                          case (uint)SsCmndCtrlSimple.CmndCode.getDevIoStatsData_SC2MA:
                          {
                                  cmndCtrlPkt.m_conClientId = (uint)pTmpMyEnt.m_clientNumber;
                                  ssLoggingMessages("console client id: " + cmndCtrlPkt.m_conClientId, 0);
                                  ssHandleGetDevIoStatsData(dataBuff, buffLen, cmndCtrlPkt);
                                  break;
                              }
                          // Both codes use the device statistics return handler, keyed by the
                          // header's console id.
                          case (uint)SsCmndCtrlSimple.CmndCode.getEngLiveData_MA2SC:
                          case (uint)SsCmndCtrlSimple.CmndCode.getDevIoStatsData_MA2EG:
                              {
                                  ssHandleGetDevIoStatsDataRtn(dataBuff, buffLen, cmndCtrlPkt.m_conClientId);
                                  break;
                              }

                          // Any other code, including the remaining statistics codes, is only
                          // logged; the method still returns true.
                          default:
                              {
                                  ssLoggingMessages("Unknown cmnd [" + cmndCode + "]", 0);
                                  break;
                              }

                      }
                      // Reached even when a handler dropped the packet, because handlers log their
                      // own failures and never throw.
                      bHandleFlag = true;
                  }
                  catch (Exception exception)
                  {
                      // Failures before or during dispatch, such as a bad index or signature, are
                      // logged with the failing method's name.
                      szMsg = exception.TargetSite.Name + " : " + exception.Message;
                      ssLoggingMessages(szMsg, 0);
                      bHandleFlag = false;
                  }
              }

              return bHandleFlag;

          }
    
    }

}
