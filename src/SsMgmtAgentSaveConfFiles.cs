/*
 * Writes a simulation engine's configuration files from an in-memory configuration header:
 * general.conf, main.ini, a rebuilt SimSANs_v3.ned, and one conf file per host, device and switch.
 * A single method runs the steps in a fixed order. main.ini is first created with fixed limits,
 * then reopened in append mode by the host, device and fabric sections, so its sections always
 * appear in that order. Each host, device and switch list is checked against its stored counts
 * before its files are written. Any exception ends the run, sets the status to 1 and passes the
 * message to the error-code helper.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using SsLibrary;

namespace SsMgmtAgentNamespace
{
	public partial class SsMgmtAgent : Form
    {
        /// <summary>
        /// Writes every file in the numbered order, sharing one main.ini FileInfo for the append
        /// steps. The ned writer and reader live outside the try so the catch can close them. On
        /// success, status, strLen and byExp are left as passed in. On failure, whatever files were
        /// already written stay on disk as they are, including partial ones.
        /// </summary>
        private void ssSaveEngineConfFiles(
			SsMgmtConfigEngineHeader confEngHdr, string engineDir, ref uint status,
			ref uint strLen, ref byte[] byExp)
		{
			// Each flag is set only while its stream is open and cleared right after Close, so the
			// catch never closes a stream twice.
			StreamWriter ned_sw = null;
			bool bNed_swOpened = false;
			StreamReader oldNed_sr = null;
			bool bOldNed_srOpened = false;
			try
			{
				// Paths are built with backslash separators, so the layout is etc under the engine
				// directory for the conf and ini files, and the engine directory itself for the
				// .ned file.
				string etcDir = engineDir + "\\etc";
				string general_conf_fn = etcDir + "\\general.conf";
				string main_ini_fn = etcDir + "\\main.ini";

				// 1. general.conf
				FileInfo fileInfo_gen = new FileInfo(general_conf_fn);
				// The existing file is deleted and recreated instead of appended to, so every run
				// starts from an empty file.
				if (fileInfo_gen.Exists)
				{
					fileInfo_gen.Delete();
				}
				// A count line is written only when its section is non-null, so a header carrying
				// only fabric data yields a general.conf holding just switch_cnt.
				StreamWriter gen_sw = fileInfo_gen.CreateText();
				if (confEngHdr.m_hostData != null)
				{
					gen_sw.WriteLine("host_cnt=" + confEngHdr.m_hostData.m_numHosts);
				}
				if (confEngHdr.m_deviceData != null)
				{
					gen_sw.WriteLine("device_cnt=" + confEngHdr.m_deviceData.m_numDevices);
				}
				if (confEngHdr.m_fabricData != null)
				{
					gen_sw.WriteLine("switch_cnt=" + confEngHdr.m_fabricData.m_numSwitches);
				}
				gen_sw.Close();

				// 2. main.ini
				FileInfo fileInfo_mini = new FileInfo(main_ini_fn);
				// main.ini is created fresh here and holds only the General block. Steps 4 to 6
				// then append to it through fileInfo_mini.
				if (fileInfo_mini.Exists)
				{
					fileInfo_mini.Delete();
				}
				StreamWriter main_sw = fileInfo_mini.CreateText();
				main_sw.WriteLine("[General]");
				main_sw.WriteLine();
				// The port is written straight from the text box with no check, so whatever text
				// the field holds ends up in main.ini.
				main_sw.WriteLine("SimSANs.mgmtComm.mgmtAgentPort=" + textBoxPort.Text);
				main_sw.WriteLine();
				// These maxima come from class constants, not from the header, so they are the
				// same on every save.
				main_sw.WriteLine("SimSANs.maxNumAdapters=" + SS_MAX_HOST_ADAPT_CNT);
				main_sw.WriteLine("SimSANs.maxNumPortsPerAdapter=" + SS_MAX_HOST_ADAPT_PORT_CNT);

				main_sw.WriteLine("SimSANs.maxNumHosts=" + SS_MAX_HOST_CNT);

				main_sw.WriteLine("SimSANs.maxNumChipModules=" + SS_MAX_DEVICE_CHIP_CNT);
				main_sw.WriteLine("SimSANs.maxNumPortsPerChip=" + SS_MAX_DEVICE_CHIP_PORT_CNT);
				main_sw.WriteLine("SimSANs.maxNumDevices=" + SS_MAX_DEVICE_CNT);
				main_sw.WriteLine("SimSANs.maxNumModules=" + SS_MAX_SWITCH_LC_CNT);
				main_sw.WriteLine("SimSANs.maxNumPortsPerModule=" + SS_MAX_SWITCH_LC_PORT_CNT);

				main_sw.WriteLine("SimSANs.maxNumSwitches=" + SS_MAX_SWITCH_CNT);
				main_sw.WriteLine("SimSANs.maxNumInterSwLinks=" + SS_MAX_ISL_CNT);
				main_sw.Close();

				// 3. SimSANs_v3.ned
				if (confEngHdr.m_generalData != null)
				{
					// Collects cloned host-fabric links first and then device-fabric links, so
					// that the host links are all written ahead of the device links.
					ArrayList fxNxLinkList = new ArrayList();
					string ned_fn = engineDir + "\\SimSANs_v3.ned";
					string oldNed_fn = ned_fn + "_bak";
					// The current .ned file is moved to a _bak name and read back as the template.
					// It needs an existing SimSANs_v3.ned: without one, the OpenText below finds
					// no backup, throws, and the catch reports it.
					if (File.Exists(oldNed_fn))
						File.Delete(oldNed_fn);
					if (File.Exists(ned_fn))
						File.Move(ned_fn, oldNed_fn);
					if (File.Exists(ned_fn))
						File.Delete(ned_fn);
					FileInfo fileInfo = new FileInfo(ned_fn);
					ned_sw = fileInfo.CreateText();
					bNed_swOpened = true;
					// The new .ned is written while the backup is read, line by line. Lines
					// outside the matrix block are copied unchanged, and the block body is
					// replaced by regenerated links.
					oldNed_sr = File.OpenText(oldNed_fn);
					bOldNed_srOpened = true;
					string line = null;
					bool bBeginMatrixBlock = false;
					// These are the exact marker lines written back, with eight spaces of
					// indentation, whatever spacing the old file used.
					string szBeginMatrixBlock =
						"        //DO NOT DELETE THIS LINE: Matrix Connectivity Start";
					string szEndMatrixBlock =
						"        //DO NOT DELETE THIS LINE: Matrix Connectivity End";
					while ((line = oldNed_sr.ReadLine()) != null)
					{
						string tmpLine;
						// The marker tests below compare against the marker text written without
						// any spaces, so the result used here must match that form.
						tmpLine = ssGetNonWhiteSpaceString(line, line.Length);
						// The start marker is rewritten and sets the flag. Every old line after it
						// is dropped until the end marker, which is what discards the previous
						// link list.
						if (tmpLine == "//DONOTDELETETHISLINE:MatrixConnectivityStart")
						{
							bBeginMatrixBlock = true;
							ned_sw.WriteLine(szBeginMatrixBlock);
						}
						else if (tmpLine == "//DONOTDELETETHISLINE:MatrixConnectivityEnd")
						{
							// create host-fabric links: first host and then device
							int i;
							// Two passes over m_mxLinkList keep each group in list order. For
							// example, links [dev A, host B, host C] come out as B, C, A. Links of
							// other types, such as DEV_LEG, are never collected.
							for (i = 0; i < confEngHdr.m_generalData.m_mxLinkList.Count; i++)
							{
								SsMgmtConfigEngineOneMatrixLink oneMxLink1 =
									(SsMgmtConfigEngineOneMatrixLink)
										confEngHdr.m_generalData.m_mxLinkList[i];
								if (oneMxLink1.m_linkType == (uint)MgmtConn.SsMcLinkType.SS_MGMT_CONN_NLINK_TYPE_HOST_FAB)
								{
									SsMgmtConfigEngineOneMatrixLink cloneMxLink1 =
										(SsMgmtConfigEngineOneMatrixLink)oneMxLink1.Clone();
									fxNxLinkList.Add(cloneMxLink1);
								}
							}
							for (i = 0; i < confEngHdr.m_generalData.m_mxLinkList.Count; i++)
							{
								SsMgmtConfigEngineOneMatrixLink oneMxLink2 =
									(SsMgmtConfigEngineOneMatrixLink)
										confEngHdr.m_generalData.m_mxLinkList[i];
								if (oneMxLink2.m_linkType == (uint)MgmtConn.SsMcLinkType.SS_MGMT_CONN_NLINK_TYPE_DEV_FAB)
								{
									SsMgmtConfigEngineOneMatrixLink cloneMxLink2 =
										(SsMgmtConfigEngineOneMatrixLink)oneMxLink2.Clone();
									fxNxLinkList.Add(cloneMxLink2);
								}
							}

							// write the collected links
							for (i = 0; i < fxNxLinkList.Count; i++)
							{
								// For a host-fabric link with m_nxMxPort 2 and m_fxMxPort 5, the
								// two lines are "hostFarm.from_fabric[2] <--
								// fabricFarm.to_fabric[5];" and "hostFarm.to_fabric[2] -->
								// fabricFarm.from_fabric[5];".
								SsMgmtConfigEngineOneMatrixLink oneMxLink =
									(SsMgmtConfigEngineOneMatrixLink)fxNxLinkList[i];
								uint linkType = oneMxLink.m_linkType;
								uint fx_port_id = oneMxLink.m_fxMxPort;
								uint nx_port_id = oneMxLink.m_nxMxPort;
								string line1 = "";
								string line2 = "";
								switch (linkType)
								{
									case (uint)
										MgmtConn.SsMcLinkType.SS_MGMT_CONN_NLINK_TYPE_HOST_FAB:
										line1 = "        hostFarm.from_fabric["
												+ nx_port_id + "] <-- fabricFarm.to_fabric["
												+ fx_port_id + "];";
										line2 = "        hostFarm.to_fabric["
												+ nx_port_id + "] --> fabricFarm.from_fabric["
												+ fx_port_id + "];";
										break;
									case (uint)
										MgmtConn.SsMcLinkType.SS_MGMT_CONN_NLINK_TYPE_DEV_FAB:
										line1 = "        deviceFarm.from_fabric["
												+ nx_port_id + "] <-- fabricFarm.to_fabric["
												+ fx_port_id + "];";
										line2 = "        deviceFarm.to_fabric["
												+ nx_port_id + "] --> fabricFarm.from_fabric["
												+ fx_port_id + "];";
										break;
									// A DEV_LEG link leaves both lines empty, so the empty-line
									// test below skips it and it writes nothing.
									case (uint)
										MgmtConn.SsMcLinkType.SS_MGMT_CONN_NLINK_TYPE_DEV_LEG:
										break;
								}
								if ((linkType == (uint)
									MgmtConn.SsMcLinkType.SS_MGMT_CONN_NLINK_TYPE_HOST_FAB)
									|| (linkType == (uint)
										MgmtConn.SsMcLinkType.SS_MGMT_CONN_NLINK_TYPE_DEV_FAB)
									|| (linkType == (uint)
										MgmtConn.SsMcLinkType.SS_MGMT_CONN_NLINK_TYPE_DEV_LEG))
								{
									// A link pair is written only when both directions were built,
									// which here means host-fabric or device-fabric links only.
									if ((line1 != "") && (line2 != ""))
									{
										ned_sw.WriteLine(line1);
										ned_sw.WriteLine(line2);
									}

								}
							}
							// link block end
							ned_sw.WriteLine(szEndMatrixBlock);
							// Clearing the flag resumes copying the old lines after the end
							// marker. An end marker with no start marker before it still gets the
							// links inserted.
							bBeginMatrixBlock = false;
						}
						else
						{
							// While inside the block, old link lines are dropped. If the old file
							// has a start marker but no end marker, everything after the start
							// marker is lost.
							if (!bBeginMatrixBlock)
							{
								ned_sw.WriteLine(line);
							}
						}
					}
					// The backup is removed only after both streams close normally. If an
					// exception occurs first, the _bak file stays next to a possibly partial .ned.
					ned_sw.Close();
					bNed_swOpened = false;
					oldNed_sr.Close();
					bOldNed_srOpened = false;
					if (File.Exists(oldNed_fn))
						File.Delete(oldNed_fn);
				}

				// 4. host info
				if (confEngHdr.m_hostData != null)
				{
					// The stored count must equal the list size before anything is appended, so a
					// mismatch leaves main.ini with only the General block from this run.
					if (confEngHdr.m_hostData.m_numHosts != confEngHdr.m_hostData.m_hostList.Count)
					{
						throw new Exception("Mismatch host count (" +
							confEngHdr.m_hostData.m_numHosts + "," +
							confEngHdr.m_hostData.m_hostList.Count + ")");
					}
					// Each append opens and closes its own writer, so main.ini is never held open
					// across the per-host file writes.
					main_sw = fileInfo_mini.AppendText();
					main_sw.WriteLine();
					main_sw.WriteLine("#----- Host count, adapter count, port count, and cpu count -----");
					main_sw.WriteLine("SimSANs.numHosts=" + confEngHdr.m_hostData.m_hostList.Count);
					main_sw.Close();
					for (int i = 0; i < confEngHdr.m_hostData.m_hostList.Count; i++)
					{
						SsMgmtConfigEngineOneHost host = (SsMgmtConfigEngineOneHost)
							confEngHdr.m_hostData.m_hostList[i];
						// Keys use the list position i, not host.m_index, while host_i.conf itself
						// records host.m_index.
						main_sw = fileInfo_mini.AppendText();
						main_sw.WriteLine("SimSANs.hostFarm.host[" + i + "].numAdapters=" +
							host.m_adaptCnt);
						main_sw.WriteLine("SimSANs.hostFarm.host[" + i + "].numPortsPerAdapter=" +
							host.m_adaptPortCnt);
						main_sw.WriteLine("SimSANs.hostFarm.host[" + i + "].cpuCnt=" +
							host.m_cpuNum);
						main_sw.Close();

						// host_i.conf
						string fileName = etcDir + "\\host_" + i + ".conf";
						// host_<i>.conf is named by list position, and any existing file with that
						// name is replaced.
						FileInfo fileInfo = new FileInfo(fileName);
						if (fileInfo.Exists)
						{
							fileInfo.Delete();
						}
						StreamWriter sw = fileInfo.CreateText();
						// Names are passed through the helper with 32 as the length argument
						// before being written as values.
						string szAliasName = ssGetNonWhiteSpaceString(host.m_szAliasName, 32);
						string szCpu = ssGetNonWhiteSpaceString(host.m_szCpuName, 32);
						sw.WriteLine("host_index=" + host.m_index);
						sw.WriteLine("host_name=" + szAliasName);
						sw.WriteLine("host_datactr=");
						sw.WriteLine("host_cpu=" + szCpu);
						sw.WriteLine("host_cpu_cnt=" + host.m_cpuNum);
						sw.WriteLine("adapter_cnt=" + host.m_adaptCnt);
						sw.WriteLine("adapter_port_cnt=" + host.m_adaptPortCnt);
						sw.WriteLine("iogen_cnt=" + host.m_ioGenCnt);
						sw.WriteLine();
						sw.WriteLine("adapter_vendor=" + host.m_adaptVendor);
						sw.WriteLine();
						sw.WriteLine("scsi_queue_depth=" + host.m_scsiQueDepth);
						sw.WriteLine("scsi_cmnd_tov=" + host.m_scsiCmdTov);
						sw.WriteLine();
						// These checks run after the header lines are already written. The writer
						// is closed before the throw, so host_i.conf stays on disk holding only
						// its header.
						if (host.m_adaptCnt != host.m_adapterList.Count)
						{
							sw.Close();
							throw new Exception("Mismatch adapter count (" + host.m_adaptCnt +
								"," + host.m_adapterList.Count + ")");
						}
						if (host.m_ioGenCnt != host.m_ioGenList.Count)
						{
							sw.Close();
							throw new Exception("Mismatch adapter count (" + host.m_ioGenCnt +
								"," + host.m_ioGenList.Count + ")");
						}
						// Ports are numbered per adapter. Each line packs eleven bracketed fields
						// in a fixed order: WWPN, WWNN, type, receive buffers, exchanges,
						// execution, connection mode, rate, frame size, target LUNs, function.
						for (int j = 0; j < host.m_adapterList.Count; j++)
						{
							SsMgmtConfigEngineOneHostAdapter oneAdapter = (SsMgmtConfigEngineOneHostAdapter)
								host.m_adapterList[j];
							for (int k = 0; k < oneAdapter.m_portList.Count; k++)
							{
								SsMgmtConfigEngineOneHostAdapterPort port = (SsMgmtConfigEngineOneHostAdapterPort)
									oneAdapter.m_portList[k];
								sw.WriteLine("adapter[" + j + "].port[" + k + "]=[" +
									port.m_szWwpn + "][" + port.m_szWwnn + "]" +
									"[" + port.m_portType + "][" + port.m_rxBufCnt +
									"][" + port.m_exchCnt + "][" + port.m_execution + "]" +
									"[" + port.m_connMode + "][" + port.m_dataRate +
									"][" + port.m_frameSize + "][" + port.m_tgtLuns +
									"][" + port.m_function + "]");
							}
						}
						sw.WriteLine();
						// Each io_gen line holds ten bracketed fields in a fixed order, starting
						// with the WWN.
						for (int j = 0; j < host.m_ioGenList.Count; j++)
						{
							SsMgmtConfigEngineOneHostIoGen io_gen = (SsMgmtConfigEngineOneHostIoGen)
									host.m_ioGenList[j];
							sw.WriteLine("io_gen[" + j + "]=" +
								"[" + io_gen.m_szWwn + "]" +
								"[" + io_gen.m_maxSec + "]" +
								"[" + io_gen.m_startSec + "]" +
								"[" + io_gen.m_numOutstd + "]" +
								"[" + io_gen.m_size + "]" +
								"[" + io_gen.m_sizeUnit + "]" +
								"[" + io_gen.m_seqRatio + "]" +
								"[" + io_gen.m_rdRatio + "]" +
								"[" + io_gen.m_burstLen + "]" +
								"[" + io_gen.m_burstDelay + "]");
						}
						sw.Close();
					}
				}


				// 5. device info
				if (confEngHdr.m_deviceData != null)
				{
					// Same count rule as for hosts. On top of that, every device must hold its own
					// list position as m_index, and its chip, LUN and client lists must match
					// their stored counts, before any of its lines are written.
					if (confEngHdr.m_deviceData.m_numDevices !=
						confEngHdr.m_deviceData.m_deviceList.Count)
					{
						throw new Exception("Mismatch device count (" +
							confEngHdr.m_deviceData.m_numDevices + "," +
							confEngHdr.m_deviceData.m_deviceList.Count + ")");
					}
					main_sw = fileInfo_mini.AppendText();
					main_sw.WriteLine();
					main_sw.WriteLine("#----- Device count, CHIP count, port count, LUN client, client count, and cpu count -----");
					main_sw.WriteLine("SimSANs.numDevices=" + confEngHdr.m_deviceData.m_deviceList.Count);
					main_sw.Close();
					for (int i = 0; i < confEngHdr.m_deviceData.m_deviceList.Count; i++)
					{
						SsMgmtConfigEngineOneDevice device =
							(SsMgmtConfigEngineOneDevice)
							confEngHdr.m_deviceData.m_deviceList[i];
						if (device.m_index != i)
						{
							throw new Exception("ERROR: mismatch index (" +
								device.m_index + "," + i + ")");
						}
						if (device.m_chipList.Count != device.m_chipCnt)
						{
							throw new Exception("ERROR: mismatch chip count (" +
								device.m_chipList.Count + "," + device.m_chipCnt + ")");
						}
						if (device.m_lunList.Count != device.m_lunCnt)
						{
							throw new Exception("ERROR: mismatch lun count (" +
								device.m_lunList.Count + "," + device.m_lunCnt + ")");
						}
						if (device.m_clientList.Count != device.m_clientCnt)
						{
							throw new Exception("ERROR: mismatch client count (" +
								device.m_clientList.Count + "," + device.m_clientCnt + ")");
						}
						// numChipModules takes the chip list size, which the check above made
						// equal to m_chipCnt.
						main_sw = fileInfo_mini.AppendText();
						main_sw.WriteLine("SimSANs.deviceFarm.device[" + i + "].numChipModules=" +
							device.m_chipList.Count);
						main_sw.WriteLine("SimSANs.deviceFarm.device[" + i + "].numPortsPerChip=" +
							device.m_chipPortCnt);
						main_sw.WriteLine("SimSANs.deviceFarm.device[" + i + "].arrayCpuCnt=" +
							device.m_deviceCpuCnt);
						// The chipModule[*] key applies one driver CPU count to every chip of the
						// device.
						main_sw.WriteLine("SimSANs.deviceFarm.device[" + i + "].chipModule[*].drvCpuCnt=" +
							device.m_chipCpuCnt);
						main_sw.Close();

						// device_<index>.conf
						string fileName = etcDir + "\\device_" + i + ".conf";
						FileInfo fileInfo = new FileInfo(fileName);
						if (fileInfo.Exists)
						{
							fileInfo.Delete();
						}
						StreamWriter sw = fileInfo.CreateText();
						string szAliasName = ssGetNonWhiteSpaceString(device.m_szAliasName, 32);
						string szDeviceCpu = ssGetNonWhiteSpaceString(device.m_szDeviceCpuName, 32);
						string szChipCpu = ssGetNonWhiteSpaceString(device.m_szChipCpuName, 32);
						sw.WriteLine("device_index=" + device.m_index);
						sw.WriteLine("device_name=" + szAliasName);
						sw.WriteLine("device_datactr=");
						sw.WriteLine("device_cpu=" + szDeviceCpu);
						sw.WriteLine("device_cpu_cnt=" + device.m_deviceCpuCnt);
						sw.WriteLine("device_lun_cnt=" + device.m_lunCnt);
						sw.WriteLine("device_client_cnt=" + device.m_clientCnt);
						sw.WriteLine("chip_cpu=" + szChipCpu);
						sw.WriteLine("chip_cpu_cnt=" + device.m_chipCpuCnt);
						sw.WriteLine("chip_cnt=" + device.m_chipCnt);
						sw.WriteLine("chip_port_cnt=" + device.m_chipPortCnt);
						sw.WriteLine();
						for (int j = 0; j < device.m_chipList.Count; j++)
						{
							SsMgmtConfigEngineOneDeviceChip oneChip = (SsMgmtConfigEngineOneDeviceChip)
								device.m_chipList[j];
							for (int k = 0; k < oneChip.m_portList.Count; k++)
							{
								SsMgmtConfigEngineOneDeviceChipPort port = (SsMgmtConfigEngineOneDeviceChipPort)
									oneChip.m_portList[k];
								sw.WriteLine("chip[" + j + "].port[" + k + "]=[" +
									port.m_szWwpn + "][" + port.m_szWwnn + "]" +
									"[" + port.m_portType + "][" + port.m_rxBufCnt +
									"][" + port.m_exchCnt + "][" + port.m_execution + "]" +
									"[" + port.m_connMode + "][" + port.m_dataRate +
									"][" + port.m_frameSize + "][" + port.m_tgtLuns +
									"][" + port.m_function + "]");
							}
						}
						sw.WriteLine();
						for (int j = 0; j < device.m_lunList.Count; j++)
						{
							SsMgmtConfigEngineOneDeviceLun oneLun = (SsMgmtConfigEngineOneDeviceLun)
								device.m_lunList[j];
							// A client ID of 0 becomes an empty slot, so IDs 3, 0, 5 are written
							// as "[3][][5]" after the LUN fields.
							string assClientListStr = "";
							for (int k = 0; k < oneLun.m_assClientList.Count; k++)
							{
								SsMgmtConfigEngineOneDeviceLunAssClient oneClient =
									(SsMgmtConfigEngineOneDeviceLunAssClient)
									oneLun.m_assClientList[k];
								if (oneClient.m_clientId != 0)
								{
									assClientListStr = assClientListStr +
															"[" + oneClient.m_clientId + "]";
								}
								else
								{
									assClientListStr = assClientListStr + "[]";
								}
							}
							// The standard inquiry text is passed through the helper with 28 as
							// the length argument, unlike the 32 used for names.
							string stdInqStr =
								ssGetNonWhiteSpaceString(oneLun.m_szStdInqString, 28);
							sw.WriteLine("lun[" + j + "]=[" +
								oneLun.m_szWwn + "][" +
								oneLun.m_deviceId + "][" +
								oneLun.m_secSize + "][" +
								oneLun.m_capacity + "][" +
								oneLun.m_stdInq_0 + "][" +
								oneLun.m_stdInq_1 + "][" +
								oneLun.m_stdInq_2 + "][" +
								oneLun.m_stdInq_3 + "][" +
								oneLun.m_stdInq_4 + "][" +
								oneLun.m_stdInq_5 + "][" +
								oneLun.m_stdInq_6 + "][" +
								oneLun.m_stdInq_7 + "][" +
								stdInqStr + "]" + assClientListStr);
						}
						sw.WriteLine();
						// The WWN string made from eight zero bytes is used as the empty value:
						// any initiator or target equal to it is written as "[]" instead of its
						// text.
						byte[] tmpByWwnArray = new byte[8];
						Array.Clear(tmpByWwnArray, 0, 8);
						string tmpWwnStr1 = "";
						ssConvertByWwnToSzWwn(tmpByWwnArray, ref tmpWwnStr1, 8);
						for (int j = 0; j < device.m_clientList.Count; j++)
						{
							SsMgmtConfigEngineOneDeviceClient oneClient =
								(SsMgmtConfigEngineOneDeviceClient)
									device.m_clientList[j];
							string szInitStr = "";
							string szTgtStr = "";
							// initiator list
							for (int k = 0; k < oneClient.m_initList.Count; k++)
							{
								SsMgmtConfigEngineOneDeviceClientAssWwpn assWwn =
									(SsMgmtConfigEngineOneDeviceClientAssWwpn)
									oneClient.m_initList[k];
								// Empty entries still take a slot, so the position of each
								// initiator in the written line is kept.
								if (assWwn.m_szWwpn != tmpWwnStr1)
								{
									szInitStr = szInitStr + "[" + assWwn.m_szWwpn + "]";
								}
								else
								{
									szInitStr = szInitStr + "[]";
								}
							}
							// keep the four initiator slots: targets follow them
							for (int k = oneClient.m_initList.Count; k < SsMgmtConst.DEVICE_CLIENT_MAX_INIT_CNT; k++)
							{
								szInitStr = szInitStr + "[]";
							}
							// target list
							for (int k = 0; k < oneClient.m_tgtList.Count; k++)
							{
								SsMgmtConfigEngineOneDeviceClientAssWwpn assWwn =
									(SsMgmtConfigEngineOneDeviceClientAssWwpn)
									oneClient.m_tgtList[k];
								if (assWwn.m_szWwpn != tmpWwnStr1)
								{
									szTgtStr = szTgtStr + "[" + assWwn.m_szWwpn + "]";
								}
								else
								{
									szTgtStr = szTgtStr + "[]";
								}
							}
							// The line holds the client ID, then the initiator slots padded up to
							// the constant maximum, then the targets. With one initiator and a
							// maximum of four, three "[]" follow it before the first target. An
							// initiator list longer than the maximum is written in full without
							// padding.
							sw.WriteLine("client[" + j + "]=[" + oneClient.m_clientId +
								"]" + szInitStr + szTgtStr);
						}
						sw.Close();
					}
				}


				// 6. fabric info
				if (confEngHdr.m_fabricData != null)
				{
					// Switches follow the same checks as devices: the list size matches the count,
					// and each m_index equals its position.
					if (confEngHdr.m_fabricData.m_numSwitches !=
						confEngHdr.m_fabricData.m_switchList.Count)
					{
						throw new Exception("Mismatch switch count (" +
							confEngHdr.m_fabricData.m_numSwitches + "," +
							confEngHdr.m_fabricData.m_switchList.Count + ")");
					}
					main_sw = fileInfo_mini.AppendText();
					main_sw.WriteLine();
					main_sw.WriteLine("#----- Switch count, module count, port count, and domains -----");
					main_sw.WriteLine("SimSANs.numSwitches=" + confEngHdr.m_fabricData.m_switchList.Count);
					main_sw.Close();
					for (int i = 0; i < confEngHdr.m_fabricData.m_switchList.Count; i++)
					{
						SsMgmtConfigEngineOneSwitch oneSwitch =
							(SsMgmtConfigEngineOneSwitch)confEngHdr.m_fabricData.m_switchList[i];
						if (oneSwitch.m_index != i)
						{
							throw new Exception("ERROR: mismatch index (" +
								oneSwitch.m_index + "," + i + ")");
						}
						if (oneSwitch.m_lineCardCnt != oneSwitch.m_lineCardList.Count)
						{
							throw new Exception("ERROR: mismatch line card count (" +
								oneSwitch.m_lineCardList.Count + "," + oneSwitch.m_lineCardCnt + ")");
						}
						if (oneSwitch.m_zoneSetCnt != oneSwitch.m_zoneSetList.Count)
						{
							throw new Exception("ERROR: mismatch zone set count (" +
								oneSwitch.m_zoneSetList.Count + "," + oneSwitch.m_zoneSetCnt + ")");
						}
						// A Domain_ID must be between 1 and 0xEF (239) inclusive, which is the
						// usable Fibre Channel domain range. A value of 0 or 240 throws here.
						if ((oneSwitch.m_domainId <= 0) || (oneSwitch.m_domainId > 0xEF))
						{
							throw new Exception("ERROR: invalid Domain_ID (" +
								oneSwitch.m_domainId + ")");
						}
						// main.ini gets only the module and port counts for each switch. Domain,
						// WWN and zoning go only to switch_<i>.conf.
						main_sw = fileInfo_mini.AppendText();
						main_sw.WriteLine("SimSANs.fabricFarm.switch[" + i + "].numModules=" +
							oneSwitch.m_lineCardCnt);
						main_sw.WriteLine("SimSANs.fabricFarm.switch[" + i + "].numPortsPerModule=" +
							oneSwitch.m_lineCardPortCnt);
						main_sw.Close();

						// switch_<index>.conf
						string fileName = etcDir + "\\switch_" + i + ".conf";
						FileInfo fileInfo = new FileInfo(fileName);
						if (fileInfo.Exists)
						{
							fileInfo.Delete();
						}
						StreamWriter sw = fileInfo.CreateText();
						string szAliasName = ssGetNonWhiteSpaceString(oneSwitch.m_szAliasName, 32);
						// The CPU and datactr keys are written with empty values.
						sw.WriteLine("switch_index=" + i);
						sw.WriteLine("switch_name=" + szAliasName);
						sw.WriteLine("switch_datactr=");
						sw.WriteLine("switch_cpu=");
						sw.WriteLine("switch_cpu_cnt=");
						sw.WriteLine("wwn=" + oneSwitch.m_szWwn);
						sw.WriteLine("domain=" + oneSwitch.m_domainId);
						sw.WriteLine("r_a_tov=" + oneSwitch.m_ratov);
						sw.WriteLine("e_d_tov=" + oneSwitch.m_edtov);
						sw.WriteLine("linecard_cpu=");
						sw.WriteLine("linecard_cpu_cnt=");
						sw.WriteLine("linecard_cnt=" + oneSwitch.m_lineCardCnt);
						sw.WriteLine("linecard_port_cnt=" + oneSwitch.m_lineCardPortCnt);
						sw.WriteLine();
						sw.WriteLine("zone_set_cnt=" + oneSwitch.m_zoneSetCnt);
						sw.WriteLine("active_zone_set=" + oneSwitch.m_activeZoneSet);
						sw.WriteLine();
						for (int j = 0; j < oneSwitch.m_lineCardList.Count; j++)
						{
							SsMgmtConfigEngineOneSwitchLineCard oneLineCard =
								(SsMgmtConfigEngineOneSwitchLineCard)oneSwitch.m_lineCardList[j];
							for (int k = 0; k < oneLineCard.m_portList.Count; k++)
							{
								SsMgmtConfigEngineOneSwitchLineCardPort port =
									(SsMgmtConfigEngineOneSwitchLineCardPort)oneLineCard.m_portList[k];
								// Switch port lines keep the same eleven-field layout as host and
								// device ports. The WWNN slot is empty, and the exchange,
								// execution, target LUN and function slots are fixed at 0.
								sw.WriteLine("linecard[" + j + "].port[" + k + "]=[" +
									port.m_szWwpn + "][][" + port.m_portType + "]" +
									"[" + port.m_rxBufCnt + "][0][0][" + port.m_connMode +
									"][" + port.m_dataRate + "][" + port.m_frameSize + "][0][0]");
							}
						}
						sw.WriteLine();
						// The ";====" line opens the zoning section only when there are zone sets.
						// Each set is then closed by its own ";====" line.
						if (oneSwitch.m_zoneSetList.Count > 0)
						{
							sw.WriteLine(";========================================");
						}
						for (int j = 0; j < oneSwitch.m_zoneSetList.Count; j++)
						{
							SsMgmtConfigEngineOneSwitchZoneSet zoneSet =
								(SsMgmtConfigEngineOneSwitchZoneSet)oneSwitch.m_zoneSetList[j];
							string szZoneSetName = ssGetNonWhiteSpaceString(zoneSet.m_szZoneSetName, 32);
							sw.WriteLine("zs[" + j + "].name=" + szZoneSetName);
							sw.WriteLine("zs[" + j + "].zone_cnt=" + zoneSet.m_zoneList.Count);
							if (zoneSet.m_zoneList.Count > 0)
							{
								sw.WriteLine(";--------------------");
							}
							for (int k = 0; k < zoneSet.m_zoneList.Count; k++)
							{
								SsMgmtConfigEngineOneSwitchZone zone =
									(SsMgmtConfigEngineOneSwitchZone)zoneSet.m_zoneList[k];
								string szZoneName = ssGetNonWhiteSpaceString(zone.m_szZoneName, 64);
								sw.WriteLine("zs[" + j + "].zone[" + k + "].name=" + szZoneName);
								sw.WriteLine("zs[" + j + "].zone[" + k + "].member_cnt=" +
									zone.m_zoneMemList.Count);
								for (int m = 0; m < zone.m_zoneMemList.Count; m++)
								{
									SsMgmtConfigEngineOneSwitchZoneMem zoneMem =
										(SsMgmtConfigEngineOneSwitchZoneMem)zone.m_zoneMemList[m];
									// Only PWWN and PID members produce a line, and member_cnt
									// counts every member in the list.
									if (zoneMem.m_memType == (uint)
										SsFcZoning.SsFcZnmType.SS_FC_ZNMT_PWWN)
									{
										sw.WriteLine("zs[" + j + "].zone[" + k + "].member[" + m +
											"]=" + zoneMem.m_szWwn);
									}
									else if (zoneMem.m_memType == (uint)
										SsFcZoning.SsFcZnmType.SS_FC_ZNMT_PID)
									{
										// The port ID is written as six uppercase hex digits, so
										// 0x10200 becomes "010200".
										sw.WriteLine("zs[" + j + "].zone[" + k + "].member[" + m +
											"]=" + zoneMem.m_portId.ToString("X6"));
									}
								}
								// Dashed separators go between zones only, not after the last zone
								// of a set.
								if (k != (zoneSet.m_zoneList.Count - 1))
								{
									sw.WriteLine(";--------------------");
								}
							}
							sw.WriteLine(";========================================");
						}
						sw.Close();
					}
				}
			}
			catch (Exception exc)
			{
				// The catch closes the ned writer and the backup reader if they are still open.
				// The writers for general.conf, main.ini and the per-item conf files are not
				// closed here.
				if (ned_sw != null)
				{
					if (bNed_swOpened)
					{
						ned_sw.Close();
					}
				}
				if (oldNed_sr != null)
				{
					if (bOldNed_srOpened)
					{
						oldNed_sr.Close();
					}
				}

				// status is set only on failure. The exception message goes to
				// ssSaveConfSetErrorCode, which fills strLen and byExp through the ref parameters.
				status = 1;
				ssSaveConfSetErrorCode(ref strLen, exc.Message, ref byExp);
			}
		}
	}
}
