/*
 * Builds a binary host-configuration image for the engine from text files in the etc folder under
 * engineDir, and writes it into a caller's transmit buffer. ssGetHostConfData first reads the host
 * count from general.conf. It then gathers CPU type records from host_cpu_opts.conf into a list.
 * For each host it reads host_N.conf several times: once for its scalar settings, once per adapter
 * port and once per io_gen entry. Records are written back to back as little-endian UInt32 fields
 * and fixed-width byte arrays, a copy of the CPU list follows every host, and the method returns
 * the number of bytes written or logs and throws on failure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

using System.Runtime.InteropServices;	// for [StructLayout], [MarshalAs], UnmanagedType

using System.Windows.Forms;		// for UI

using System.Net;			// for IPAddress
using System.IO;			// for Reading/Writing to XML file
using System.Threading;			// for Thread

using System.Collections;		// for ArrayList, Queue...etc
using System.ComponentModel;		// for BackgroundWorker

using System.Drawing;			// for GDI+

namespace SsMgmtAgentNamespace
{
    public partial class SsMgmtAgent : Form
    {
        /// <summary>
        /// Serializes every host into byXmitBuffer, starting at currBuffOffset and using at most
        /// currBuffLenMax bytes, and returns how far the cursor moved. The layout is an 8-byte
        /// header (host count, zero), then for each host a host record, an 8-byte header plus port
        /// records for each adapter, the io_gen records and the whole CPU table. Example: 1 host
        /// with 2 adapters of 2 ports, 1 io_gen entry and 3 CPU types returns 8 + ONE_HOST + 2*8 +
        /// 4*ADAPTER_PORT + IOGEN + 3*CPUOPT, using the SIZE_MGMT_CONFIG_ENGINE_* constants.
        /// </summary>
        private int ssGetHostConfData(byte[] byXmitBuffer, int currBuffOffset,
                        int currBuffLenMax, string engineDir,
                        ref SsStatusMessage statusCode)
        { // function begin

            // Prefix for the error text passed to statusCode, for example "ssGetHostConfData: "
            // followed by the exception message.
            string szSubName = MethodBase.GetCurrentMethod().Name + ": ";
            // Stays 0 unless the whole serialization completes, because any failure throws out of
            // the method before the return.
            int returnedActualLen = 0;

            // File opening, number parsing and buffer writes below can all throw; the single catch
            // turns any of them into a logged status plus a rethrown exception.
            try
            {
                // Every configuration file is read from the etc subfolder of engineDir, joined
                // with a Windows backslash.
                string engineDirEtc = engineDir + "\\etc";
                // Stays 0 if general.conf has no host_cnt= line; then only the 8-byte header is
                // written and 8 is returned.
                int hostCount = 0;

                //
                // Read general.conf
                //
                string fName = "";
                StreamReader sr;
                String oneLine;

                fName = engineDirEtc + "\\general.conf";
                // A missing general.conf throws here, which ends the whole method through the
                // catch.
                sr = File.OpenText(fName);
                oneLine = null;

                // Only the first line that contains this key is used, because the loop breaks
                // after handling it.
                string strHostCount = "host_cnt=";

                while ((oneLine = sr.ReadLine()) != null)
                {
                    string trimmedLine = oneLine.Trim();
                    // Matching is by substring, but the value is cut off at the key's length from
                    // the start, so the key is expected to begin the trimmed line.
                    if (trimmedLine.Contains(strHostCount))
                    {
                        // Example: "host_cnt=2" yields "2". An empty value makes Convert.ToInt32
                        // throw a FormatException, which aborts the method.
                        string szHostCount = trimmedLine.Substring(strHostCount.Length,
                                trimmedLine.Length - strHostCount.Length);

                        // hostCount sets how many host files are opened below, named host_0.conf
                        // up to host_(hostCount-1).conf.
                        hostCount = Convert.ToInt32(szHostCount);

                        ssLoggingMessages("Host Count = " + hostCount, 0);
                        break;
                    }  // if (trimmedLine.Contains(strHostCount)) 
                } // while ((oneLine = sr.ReadLine()) != null)

                // sr is closed here before being reused for the next file.
                sr.Close();

                //
                // Read host_cpu_opts.conf
                //
                string strCpuName = "NAME=";
                // Keys of host_cpu_opts.conf, tested in this order by substring. A NAME= line
                // opens a new CPU record, a DESCRIPTION= line completes it, and the other keys
                // fill it in between.
                string strCpuClock = "CLOCK=";
                string strCpuNumCore = "NUM_CORE=";
                string strCpuCache = "CACHE=";
                string strCpuFsb = "FSB=";
                string strScsiScheOne = "SCSI_SCHE_ONE=";
                string strDrvQueueCmd = "DRV_QUEUE_CMD=";
                string strDrvStartCmd = "DRV_START_CMD=";
                string strDrvCheckSts = "DRV_CHECK_STS=";
                string strDrvDoneCmd = "DRV_DONE_CMD=";
                string strScsiCompOne = "SCSI_COMP_ONE=";
                string strCpuDescr = "DESCRIPTION=";

                string szCpuName = null;
                string szCpuClock = null;
                string szCpuNumCore = null;
                string szCpuCache = null;
                string szCpuFsb = null;
                string szScsiScheOne = null;
                string szDrvQueueCmd = null;
                string szDrvStartCmd = null;
                string szDrvCheckSts = null;
                string szDrvDoneCmd = null;
                string szScsiCompOne = null;
                string szCpuDescr = null;

                // Fixed 32-byte name field sent to the engine, refilled for each NAME= line.
                byte[] byCpuName = new byte[32];
                // Parsed numbers persist across CPU records. A key with an empty value reuses the
                // last number parsed for that key: CLOCK=3000 in one record followed by CLOCK= in
                // the next also gives the second record 3000.
                UInt32 cpuClock = 0;
                UInt32 cpuNumCore = 0;
                UInt32 cpuCache = 0;
                UInt32 cpuFsb = 0;
                UInt32 scsiScheOne = 0;
                UInt32 drvQueueCmd = 0;
                UInt32 drvStartCmd = 0;
                UInt32 drvCheckSts = 0;
                UInt32 drvDoneCmd = 0;
                UInt32 scsiCompOne = 0;

                // Fixed 128-byte description field, refilled for each DESCRIPTION= line.
                byte[] byCpuDescr = new byte[128];
                string szFmtCpuName = "";
                string szFmtCpuDescr = "";

                // Counts NAME= lines and becomes m_index of each record. The list position used
                // later for host_cpu matching and for the table written per host can differ from
                // it when a record never reaches DESCRIPTION=.
                int cpuTypeIndex = 0;

                fName = engineDirEtc + "\\host_cpu_opts.conf";

                // Holds only completed CPU records in file order. That order defines the CPU
                // indexes sent for each host.
                ArrayList alHostCpuOptions = new ArrayList();

                // The record being filled, null until the first NAME= line. Keys that appear
                // before any NAME= are parsed but stored nowhere.
                SsHostCpuOptions oneHostCpuOpt = null;

                // Unlike the host files, this file gets no comment filter, so every line is tested
                // against the keys.
                sr = File.OpenText(fName);
                while ((oneLine = sr.ReadLine()) != null)
                {
                    string trimmedLine = oneLine.Trim();

                    // NAME= is tested first and the chain is else-if on substrings, so a line that
                    // carries several keys is handled by the first match only.
                    if (trimmedLine.Contains(strCpuName))
                    {
                        szCpuName = trimmedLine.Substring(strCpuName.Length,
                            trimmedLine.Length - strCpuName.Length);

                        // Names longer than 32 characters are cut to 32; a 40-character name keeps
                        // its first 32 bytes.
                        int cpyLen = szCpuName.Length > 32 ? 32 : szCpuName.Length;

                        // The field is first filled from gszNoneByte32 and then overlaid with the
                        // name, so bytes after a short name hold the filler rather than the
                        // previous record's name.
                        Array.Copy(Encoding.ASCII.GetBytes(gszNoneByte32), byCpuName, 32);
                        Array.Copy(Encoding.ASCII.GetBytes(szCpuName), 0, byCpuName, 0, cpyLen);
                        // host_cpu= values are later compared against this formatted string, so
                        // both sides pass through the same truncation and ssByteArrayToString.
                        szFmtCpuName = ssByteArrayToString(byCpuName, 32);

                        oneHostCpuOpt = new SsHostCpuOptions();
                        // m_index records the NAME= ordinal, starting at 0.
                        oneHostCpuOpt.m_index = (UInt32)cpuTypeIndex;

                        // The record gets its own copy of the 32 bytes, because byCpuName is
                        // reused for the next NAME= line.
                        Array.Copy(byCpuName, oneHostCpuOpt.m_cpuName, 32);
                        oneHostCpuOpt.szFmtCpuName = szFmtCpuName;

                        // Prepare for new CPU type            
                        cpuTypeIndex ++;
                    }

                    else if (trimmedLine.Contains(strCpuClock))
                    {
                        szCpuClock = trimmedLine.Substring(strCpuClock.Length,
                            trimmedLine.Length - strCpuClock.Length);

                        // An empty value leaves cpuClock at its previous value instead of
                        // resetting it to 0.
                        if (szCpuClock.Length > 0)
                        {
                            // The text is parsed as a signed int and then cast, so "-1" becomes
                            // 4294967295. Non-numeric text throws and aborts the method.
                            cpuClock = (UInt32)Convert.ToInt32(szCpuClock);
                        }

                        // Skipped when no NAME= line has been seen yet; the parsed number is still
                        // kept for later records.
                        if (oneHostCpuOpt != null)
                        {
                            oneHostCpuOpt.m_cpuClock = cpuClock;
                        }
                    }  // if (trimmedLine.Contains(strCpuClock))

                    else if (trimmedLine.Contains(strCpuNumCore))
                    {
                        szCpuNumCore = trimmedLine.Substring(strCpuNumCore.Length,
                            trimmedLine.Length - strCpuNumCore.Length);

                        if (szCpuNumCore.Length > 0)
                        {
                            cpuNumCore = (UInt32)Convert.ToInt32(szCpuNumCore);
                        }

                        if (oneHostCpuOpt != null)
                        {
                            oneHostCpuOpt.m_cpuNumCore = cpuNumCore;
                        }
                    }

                    else if (trimmedLine.Contains(strCpuCache))
                    {
                        szCpuCache = trimmedLine.Substring(strCpuCache.Length,
                            trimmedLine.Length - strCpuCache.Length);

                        if (szCpuCache.Length > 0)
                        {
                            cpuCache = (UInt32)Convert.ToInt32(szCpuCache);
                        }

                        if (oneHostCpuOpt != null)
                        {
                            oneHostCpuOpt.m_cpuCache = cpuCache;
                        }
                    }

                    else if (trimmedLine.Contains(strCpuFsb))
                    {
                        szCpuFsb = trimmedLine.Substring(strCpuFsb.Length,
                            trimmedLine.Length - strCpuFsb.Length);

                        if (szCpuFsb.Length > 0)
                        {
                            cpuFsb = (UInt32)Convert.ToInt32(szCpuFsb);
                        }

                        if (oneHostCpuOpt != null)
                        {
                            oneHostCpuOpt.m_cpuFsb = cpuFsb;
                        }
                    }

                    else if (trimmedLine.Contains(strScsiScheOne))
                    {
                        // The SCSI and driver keys below follow the same parse-then-store pattern
                        // as CLOCK=, including reuse of the previous number when the value is
                        // empty.
                        szScsiScheOne = trimmedLine.Substring(strScsiScheOne.Length,
                            trimmedLine.Length - strScsiScheOne.Length);

                        if (szScsiScheOne.Length > 0)
                        {
                            scsiScheOne = (UInt32)Convert.ToInt32(szScsiScheOne);
                        }

                        if (oneHostCpuOpt != null)
                        {
                            oneHostCpuOpt.m_scsiScheOne = scsiScheOne;
                        }
                    }

                    else if (trimmedLine.Contains(strDrvQueueCmd))
                    {
                        szDrvQueueCmd = trimmedLine.Substring(strDrvQueueCmd.Length,
                            trimmedLine.Length - strDrvQueueCmd.Length);

                        if (szDrvQueueCmd.Length > 0)
                        {
                            drvQueueCmd = (UInt32)Convert.ToInt32(szDrvQueueCmd);
                        }

                        if (oneHostCpuOpt != null)
                        {
                            oneHostCpuOpt.m_drvQueueCmd = drvQueueCmd;
                        }
                    }

                    else if (trimmedLine.Contains(strDrvStartCmd))
                    {
                        szDrvStartCmd = trimmedLine.Substring(strDrvStartCmd.Length,
                            trimmedLine.Length - strDrvStartCmd.Length);

                        if (szDrvStartCmd.Length > 0)
                        {
                            drvStartCmd = (UInt32)Convert.ToInt32(szDrvStartCmd);
                        }

                        if (oneHostCpuOpt != null)
                        {
                            oneHostCpuOpt.m_drvStartCmd = drvStartCmd;
                        }
                    }

                    else if (trimmedLine.Contains(strDrvCheckSts))
                    {
                        szDrvCheckSts = trimmedLine.Substring(strDrvCheckSts.Length,
                            trimmedLine.Length - strDrvCheckSts.Length);

                        if (szDrvCheckSts.Length > 0)
                        {
                            drvCheckSts = (UInt32)Convert.ToInt32(szDrvCheckSts);
                        }

                        if (oneHostCpuOpt != null)
                        {
                            oneHostCpuOpt.m_drvCheckSts = drvCheckSts;
                        }
                    }

                    else if (trimmedLine.Contains(strDrvDoneCmd))
                    {
                        szDrvDoneCmd = trimmedLine.Substring(strDrvDoneCmd.Length,
                            trimmedLine.Length - strDrvDoneCmd.Length);

                        if (szDrvDoneCmd.Length > 0)
                        {
                            drvDoneCmd = (UInt32)Convert.ToInt32(szDrvDoneCmd);
                        }

                        if (oneHostCpuOpt != null)
                        {
                            oneHostCpuOpt.m_drvDoneCmd = drvDoneCmd;
                        }
                    }

                    else if (trimmedLine.Contains(strScsiCompOne))
                    {
                        szScsiCompOne = trimmedLine.Substring(strScsiCompOne.Length,
                            trimmedLine.Length - strScsiCompOne.Length);

                        if (szScsiCompOne.Length > 0)
                        {
                            scsiCompOne = (UInt32)Convert.ToInt32(szScsiCompOne);
                        }

                        if (oneHostCpuOpt != null)
                        {
                            oneHostCpuOpt.m_scsiCompOne = scsiCompOne;
                        }
                    }

                    else if (trimmedLine.Contains(strCpuDescr))
                    {
                        szCpuDescr = trimmedLine.Substring(strCpuDescr.Length,
                            trimmedLine.Length - strCpuDescr.Length);

                        // Descriptions are cut to 128 characters and laid over the gszNoneByte128
                        // filler, in the same way as the name.
                        int cpyLen = szCpuDescr.Length > 128 ? 128 : szCpuDescr.Length;

                        Array.Copy(Encoding.ASCII.GetBytes(gszNoneByte128), byCpuDescr, 128);
                        Array.Copy(Encoding.ASCII.GetBytes(szCpuDescr), 0, byCpuDescr, 0, cpyLen);
                        szFmtCpuDescr = ssByteArrayToString(byCpuDescr, 128);

                        // DESCRIPTION= completes a record, and only here is it added to the list,
                        // so a CPU entry without a description line is never sent. Keys after
                        // DESCRIPTION= and before the next NAME= still change the record already
                        // added, because the list holds the same object.
                        if (oneHostCpuOpt != null)
                        {
                            Array.Copy(byCpuDescr, oneHostCpuOpt.m_cpuDescr, 128);
                            oneHostCpuOpt.szFmtCpuDescr = szFmtCpuDescr;

                            alHostCpuOptions.Add(oneHostCpuOpt);
                        }
                    }
                } // while ((oneLine = sr.ReadLine()) != null)

                sr.Close();

                //
                // Read host_X.conf
                //
                string strHostIndex = "host_index=";
                // Keys of the scalar host settings. None is a substring of another key in this
                // chain: a host_cpu_cnt= line does not contain host_cpu=, and adapter_port_cnt=
                // does not contain adapter_cnt=. Each line therefore reaches its own branch.
                string strHostName = "host_name=";
                string strHostDataCtr = "host_datactr=";
                string strHostCpu = "host_cpu=";
                string strHostCpuCnt = "host_cpu_cnt=";
                string strAdapterCnt = "adapter_cnt=";
                string strAdapterPortCnt = "adapter_port_cnt=";
                string strIogenCnt = "iogen_cnt=";
                string strAdapterVendor = "adapter_vendor=";
                string strScsiQueueDepth = "scsi_queue_depth=";
                string strScsiCmndTov = "scsi_cmnd_tov=";

                // engineBuffOffset is the absolute write cursor into byXmitBuffer and
                // engineBuffLen is the room left after it. Both move together after every record.
                int engineBuffOffset = currBuffOffset;
                int engineBuffLen = currBuffLenMax;
                // A MemoryStream over an existing array cannot grow, so writing past the given
                // length throws NotSupportedException, which the catch reports.
                MemoryStream msEngineXmitBuffer = new MemoryStream(byXmitBuffer, engineBuffOffset, engineBuffLen);
                BinaryWriter brEngineXmitBuffer = new BinaryWriter(msEngineXmitBuffer);

                // Header: the host count, then a zero UInt32, 8 bytes in all. BinaryWriter stores
                // each UInt32 little-endian.
                brEngineXmitBuffer.Write((UInt32)hostCount);
                brEngineXmitBuffer.Write((UInt32)0);

                // The cursor is advanced by hand because each record gets a fresh stream that
                // starts at the cursor and knows nothing of earlier writes.
                engineBuffOffset += sizeof(UInt32) * 2;
                engineBuffLen -= sizeof(UInt32) * 2;

                // One pass per host. Hosts are written back to back in file-index order after the
                // header.
                for (int i = 0; i < hostCount; i ++)
                {
                    bool bParaError = false;

                    string szHostIndex = null;
                    string szHostName = null;
                    string szHostDataCtr = null;
                    string szHostCpu = null;
                    string szHostCpuCnt = null;
                    string szAdapterCnt = null;
                    string szAdapterPortCnt = null;
                    string szIogenCnt = null;
                    string szAdapterVendor = null;
                    string szScsiQueueDepth = null;
                    string szScsiCmndTov = null;

                    // Numeric settings stay 0 when their key is missing from host_N.conf or has an
                    // empty value.
                    UInt32 hostIndex = 0;
                    // New per host, so a missing host_name= or host_cpu= line sends 32 zero bytes
                    // for that field.
                    byte[] byHostName = new byte[32];
                    byte[] byHostDataCtrName = new byte[32];
                    byte[] byHostCpuName = new byte[32];
                    // Position in alHostCpuOptions of the matching CPU type. It stays 0, the first
                    // listed type, if host_cpu= is missing or names no known type.
                    UInt32 hostCpuIndex = 0;
                    UInt32 hostCpuCount = 0;
                    UInt32 adapterCount = 0;
                    UInt32 adapterPortCount = 0;
                    UInt32 iogenCount = 0;
                    UInt32 adapterVendor = 0;
                    UInt32 scsiQueueDepth = 0;
                    UInt32 scsiCmndTov = 0;

                    string szHostCpuName = "";

                    // Read Host Configuration
                    fName = engineDirEtc + "\\host_" + i + ".conf";
                    // Opens host_N.conf for loop index N, for example host_0.conf for the first
                    // host. A missing file aborts the whole method.
                    sr = File.OpenText(fName);

                    while ((oneLine = sr.ReadLine()) != null)
                    {
                        // A line containing !, # or ; anywhere is dropped as a comment, so setting
                        // values cannot contain those characters. The test runs on the raw line
                        // before trimming.
                        if (oneLine.Contains("!") || (oneLine.Contains("#") || (oneLine.Contains(";"))))
                        { // this line is comment 
                            continue; 
                        }

                        string trimmedLine = oneLine.Trim();

                        // host_index=
                        if (trimmedLine.Contains(strHostIndex))
                        {
                            szHostIndex = trimmedLine.Substring(strHostIndex.Length,
                                trimmedLine.Length - strHostIndex.Length);

                            // hostIndex is taken from the file and written as read. It is not
                            // checked against the loop counter i.
                            if (szHostIndex.Length > 0)
                            {
                                hostIndex = (UInt32)Convert.ToInt32(szHostIndex);
                            }
                        }

                        // host_name=
                        else if (trimmedLine.Contains(strHostName))
                        {
                            szHostName = trimmedLine.Substring(strHostName.Length,
                                trimmedLine.Length - strHostName.Length);

                            // Host names longer than 32 characters are cut to 32 and laid over the
                            // gszNoneByte32 filler.
                            int cpyLen = szHostName.Length > 32 ? 32 : szHostName.Length;

                            Array.Copy(Encoding.ASCII.GetBytes(gszNoneByte32), byHostName, 32);
                            Array.Copy(Encoding.ASCII.GetBytes(szHostName), 0, byHostName, 0, cpyLen);
                            ssByteArrayToString(byHostName, 32);
                        }

                        // host_datactr=
                        else if (trimmedLine.Contains(strHostDataCtr))
                        {
                            szHostDataCtr = trimmedLine.Substring(strHostDataCtr.Length,
                                trimmedLine.Length - strHostDataCtr.Length);

                            int cpyLen = szHostDataCtr.Length > 32 ? 32 : szHostDataCtr.Length;

                            Array.Copy(Encoding.ASCII.GetBytes(gszNoneByte32), byHostDataCtrName, 32);
                            Array.Copy(Encoding.ASCII.GetBytes(szHostDataCtr), 0, byHostDataCtrName, 0, cpyLen);
                            ssByteArrayToString(byHostDataCtrName, 32);
                        }

                        // host_cpu=
                        else if (trimmedLine.Contains(strHostCpu))
                        {
                            szHostCpu = trimmedLine.Substring(strHostCpu.Length,
                                trimmedLine.Length - strHostCpu.Length);

                            int cpyLen = szHostCpu.Length > 32 ? 32 : szHostCpu.Length;

                            Array.Copy(Encoding.ASCII.GetBytes(gszNoneByte32), byHostCpuName, 32);
                            Array.Copy(Encoding.ASCII.GetBytes(szHostCpu), 0, byHostCpuName, 0, cpyLen);
                            // Formatted the same way as the CPU names from host_cpu_opts.conf, so
                            // plain string equality finds the type.
                            szHostCpuName = ssByteArrayToString(byHostCpuName, 32);

                            // Find the index of CPU according to SsHostCpuOptions array
                            for (int hostCpuOptsIdx = 0; hostCpuOptsIdx < alHostCpuOptions.Count; hostCpuOptsIdx++)
                            {
                                // The loop does not stop at a match, so if two CPU types share a
                                // name the last one wins: matches at positions 1 and 3 give
                                // hostCpuIndex 3.
                                SsHostCpuOptions tmpOneHostCpu = (SsHostCpuOptions)alHostCpuOptions[hostCpuOptsIdx];

                                if (tmpOneHostCpu.szFmtCpuName == szHostCpuName)
                                {
                                    hostCpuIndex = (UInt32)hostCpuOptsIdx;
                                }
                            }
                        }

                        // host_cpu_cnt=
                        else if (trimmedLine.Contains(strHostCpuCnt))
                        {
                            szHostCpuCnt = trimmedLine.Substring(strHostCpuCnt.Length,
                                trimmedLine.Length - strHostCpuCnt.Length);

                            if (szHostCpuCnt.Length > 0)
                            {
                                // As with the other counts, negative text wraps through the UInt32
                                // cast.
                                hostCpuCount = (UInt32)Convert.ToInt32(szHostCpuCnt);
                            }
                        }

                        // adapter_cnt=
                        else if (trimmedLine.Contains(strAdapterCnt))
                        {
                            szAdapterCnt = trimmedLine.Substring(strAdapterCnt.Length,
                                trimmedLine.Length - strAdapterCnt.Length);

                            if (szAdapterCnt.Length > 0)
                            {
                                // adapterCount sets how many adapter blocks follow the host
                                // record, each holding adapterPortCount port records.
                                adapterCount = (UInt32)Convert.ToInt32(szAdapterCnt);
                            }
                        }

                        // adapter_port_cnt=
                        else if (trimmedLine.Contains(strAdapterPortCnt))
                        {
                            szAdapterPortCnt = trimmedLine.Substring(strAdapterPortCnt.Length,
                                trimmedLine.Length - strAdapterPortCnt.Length);

                            if (szAdapterPortCnt.Length > 0)
                            {
                                adapterPortCount = (UInt32)Convert.ToInt32(szAdapterPortCnt);
                            }
                        }

                        // iogen_cnt=
                        else if (trimmedLine.Contains(strIogenCnt))
                        {
                            szIogenCnt = trimmedLine.Substring(strIogenCnt.Length,
                                trimmedLine.Length - strIogenCnt.Length);

                            if (szIogenCnt.Length > 0)
                            {
                                // iogenCount sets how many io_gen[j]= lines are looked up and
                                // written after the adapters.
                                iogenCount = (UInt32)Convert.ToInt32(szIogenCnt);
                            }
                        }

                        // adapter_vendor=
                        else if (trimmedLine.Contains(strAdapterVendor))
                        {
                            szAdapterVendor = trimmedLine.Substring(strAdapterVendor.Length,
                                trimmedLine.Length - strAdapterVendor.Length);

                            if (szAdapterVendor.Length > 0)
                            {
                                adapterVendor = (UInt32)Convert.ToInt32(szAdapterVendor);
                            }
                        }

                        // scsi_queue_depth=
                        else if (trimmedLine.Contains(strScsiQueueDepth))
                        {
                            szScsiQueueDepth = trimmedLine.Substring(strScsiQueueDepth.Length,
                                trimmedLine.Length - strScsiQueueDepth.Length);

                            if (szScsiQueueDepth.Length > 0)
                            {
                                scsiQueueDepth = (UInt32)Convert.ToInt32(szScsiQueueDepth);
                            }
                        }

                        // scsi_cmnd_tov=
                        else if (trimmedLine.Contains(strScsiCmndTov))
                        {
                            szScsiCmndTov = trimmedLine.Substring(strScsiCmndTov.Length,
                                trimmedLine.Length - strScsiCmndTov.Length);

                            if (szScsiCmndTov.Length > 0)
                            {
                                scsiCmndTov = (UInt32)Convert.ToInt32(szScsiCmndTov);
                            }
                        }
                    } // while ( ((oneLine = sr.ReadLine()) != null)

                    // The host file is closed here and reopened below for every port and every
                    // io_gen entry. With 2 adapters of 2 ports and 3 io_gen entries it is read 8
                    // times in all.
                    sr.Close();

                    if (bParaError)
                    {
                        MessageBox.Show("Found incorrect parameter, skip this host configuration!");
                        break;
                    }

                    //
                    // Prepare transmission buffer
                    //
                    msEngineXmitBuffer = new MemoryStream(byXmitBuffer, engineBuffOffset, engineBuffLen);
                    // Host record: twelve UInt32 fields, in which index, adapter count, port
                    // count, vendor, queue depth, command timeout and io_gen count sit between
                    // zero words. Then come CPU type count, CPU index, CPU count and a zero, then
                    // 32 bytes of CPU name and 32 of host name, 128 bytes in all.
                    brEngineXmitBuffer = new BinaryWriter(msEngineXmitBuffer);

                    brEngineXmitBuffer.Write(hostIndex);
                    brEngineXmitBuffer.Write((UInt32)0);
                    brEngineXmitBuffer.Write(adapterCount);
                    brEngineXmitBuffer.Write(adapterPortCount);
                    brEngineXmitBuffer.Write(adapterVendor);
                    brEngineXmitBuffer.Write((UInt32)0);
                    brEngineXmitBuffer.Write(scsiQueueDepth);
                    brEngineXmitBuffer.Write(scsiCmndTov);
                    brEngineXmitBuffer.Write((UInt32)0);
                    brEngineXmitBuffer.Write((UInt32)0);
                    brEngineXmitBuffer.Write(iogenCount);
                    brEngineXmitBuffer.Write((UInt32)0);

                    // Equals the number of CPU option records appended after this host's io_gen
                    // records.
                    brEngineXmitBuffer.Write((UInt32)alHostCpuOptions.Count);
                    brEngineXmitBuffer.Write(hostCpuIndex);
                    brEngineXmitBuffer.Write(hostCpuCount);
                    brEngineXmitBuffer.Write((UInt32)0);
                    brEngineXmitBuffer.Write(byHostCpuName, 0, 32);

                    brEngineXmitBuffer.Write(byHostName, 0, 32);

                    // The cursor moves by SIZE_MGMT_CONFIG_ENGINE_ONE_HOST, not by the 128 bytes
                    // just written, so that constant sets where the adapter blocks start.
                    engineBuffOffset += SIZE_MGMT_CONFIG_ENGINE_ONE_HOST;
                    engineBuffLen -= SIZE_MGMT_CONFIG_ENGINE_ONE_HOST;

                    // Adapter j's block is its index and the shared port count (8 bytes), then its
                    // port records. Every adapter has the same number of ports.
                    for (int j = 0; j < adapterCount; j ++)
                    { // Adapter fo loop

                        msEngineXmitBuffer = new MemoryStream(byXmitBuffer, engineBuffOffset, engineBuffLen);
                        brEngineXmitBuffer = new BinaryWriter(msEngineXmitBuffer);

                        brEngineXmitBuffer.Write((UInt32)j); // adapter index
                        brEngineXmitBuffer.Write(adapterPortCount);
                        engineBuffOffset += sizeof(UInt32) * 2;
                        engineBuffLen -= sizeof(UInt32) * 2;

                        // Each port is looked up by its own key by rereading host_N.conf from the
                        // start. For j 1 and k 0 the key is adapter[1].port[0]=.
                        for (int k = 0; k < adapterPortCount; k ++)
                        { // Port for loop

                            string strP = "adapter[" + j + "].port[" + k + "]=";

                            string szAdapterPortWWPN = "";

                            // WWN buffers start zeroed. If the port line is missing they are sent
                            // as zeros and no WWN is generated.
                            byte[] byWWPN = new byte[8];
                            byte[] byWWNN = new byte[8];

                            UInt32 portType = 0;
                            UInt32 rxBufCnt = 0;
                            UInt32 exchCnt = 0;
                            UInt32 execution = 0;
                            UInt32 connMode = 0;
                            UInt32 dataRate = 0;
                            UInt32 frameSize = 0;
                            UInt32 tgtLuns = 0;
                            UInt32 function = 0;

                            System.Array.Clear(byWWPN, 0, 8);
                            System.Array.Clear(byWWNN, 0, 8);

                            string szAdapterPortWWNN = "";
                            string szPortAtts = "";

                            // Read Host Configuration
                            fName = engineDirEtc + "\\host_" + i + ".conf";
                            sr = File.OpenText(fName);

                            // Reads until the first line containing this port's key. Later
                            // duplicates are ignored because of the break below.
                            while ((oneLine = sr.ReadLine()) != null)
                            {
                                if (oneLine.Contains("!") || (oneLine.Contains("#") || (oneLine.Contains(";"))))
                                { // this line is comment 
                                    continue; 
                                }

                                string trimmedLine = oneLine.Trim();

                                // adapter[j].port[k]=
                                if (trimmedLine.Contains(strP))
                                {
                                    // The value text after the key is a run of bracketed fields,
                                    // such as [][][2][16].
                                    szPortAtts = trimmedLine.Substring(strP.Length,
                                        trimmedLine.Length - strP.Length);

                                    // For that example, splitting on ] gives "[", "[", "[2", "[16"
                                    // and a trailing "". The final piece is not a field and is
                                    // skipped by the Length - 1 bound.
                                    string[] portAttTextGrouped = szPortAtts.Split("]".ToCharArray());

                                    for (int l = 0; l < (portAttTextGrouped.Length - 1); l ++)
                                    { // Port Attribute for loop

                                        // Removing the leading [ leaves "", "", "2", "16" for the
                                        // example. WWPN and WWNN are then generated, portType is
                                        // 2, rxBufCnt is 16 and the other settings stay 0.
                                        string szPortAttText = portAttTextGrouped[l].TrimStart("[".ToCharArray());

                                        // The field's position picks the setting. Positions beyond
                                        // 10 fall through the switch and are ignored, and if fewer
                                        // fields are given the later settings stay 0.
                                        switch (l)
                                        {
                                        case 0: // WorldWide Port Name
                                            if (szPortAttText.Length > 0)
                                            {
                                                // A non-empty WWPN field is parsed into the 8 bytes
                                                // of byWWPN.
                                                ssCovertSzWwnToByWwn(szPortAttText, byWWPN, 8);
                                            }
                                            else
                                            {
                                                // An empty WWPN field is filled by ssAdjustHostWwn
                                                // from the host, adapter and port indexes and the
                                                // vendor; true selects the port name.
                                                ssAdjustHostWwn(i, j, k, (int)adapterVendor, true, byWWPN);
                                            }
                                            break;
                                        case 1: // WorldWide Node Name
                                            if (szPortAttText.Length > 0)
                                            {
                                                ssCovertSzWwnToByWwn(szPortAttText, byWWNN, 8);
                                            }
                                            else
                                            {
                                                // Same generation for the node name, with false
                                                // selecting it.
                                                ssAdjustHostWwn(i, j, k, (int)adapterVendor, false, byWWNN);
                                            }
                                            break;
                                        case 2: // portType
                                            if (szPortAttText.Length > 0)
                                            {
                                                portType = (UInt32)Convert.ToInt32(szPortAttText);
                                            }
                                            break;
                                        case 3: // rxBufCnt
                                            if (szPortAttText.Length > 0)
                                            {
                                                rxBufCnt = (UInt32)Convert.ToInt32(szPortAttText);
                                            }
                                            break;
                                        case 4: // exchCnt
                                            if (szPortAttText.Length > 0)
                                            {
                                                exchCnt = (UInt32)Convert.ToInt32(szPortAttText);
                                            }
                                            break;
                                        case 5: // execution
                                            if (szPortAttText.Length > 0)
                                            {
                                                execution = (UInt32)Convert.ToInt32(szPortAttText);
                                            }
                                            break;
                                        case 6: // connMode
                                            if (szPortAttText.Length > 0)
                                            {
                                                connMode = (UInt32)Convert.ToInt32(szPortAttText);
                                            }
                                            break;
                                        case 7: // dataRate
                                            if (szPortAttText.Length > 0)
                                            {
                                                dataRate = (UInt32)Convert.ToInt32(szPortAttText);
                                            }
                                            break;
                                        case 8: // frameSize
                                            if (szPortAttText.Length > 0)
                                            {
                                                frameSize = (UInt32)Convert.ToInt32(szPortAttText);
                                            }
                                            break;
                                        case 9: // tgtLuns
                                            if (szPortAttText.Length > 0)
                                            {
                                                tgtLuns = (UInt32)Convert.ToInt32(szPortAttText);
                                            }
                                            break;
                                        case 10: // function
                                            if (szPortAttText.Length > 0)
                                            {
                                                function = (UInt32)Convert.ToInt32(szPortAttText);
                                            }
                                            break;
                                        } // end of [swtich]
                                    } // end of [for (int l = 0; l < (portAttTextGrouped.Length - 1); l ++)]

                                    // Stop at the first matching line for this port.
                                    break;
                                } // [if (trimmedLine.Contains(strP))]
                            } // end of [while ((oneLine = sr.ReadLine()) != null)]

                            sr.Close();

                            ssConvertByWwnToSzWwn(byWWPN, ref szAdapterPortWWPN, 8);
                            ssConvertByWwnToSzWwn(byWWNN, ref szAdapterPortWWNN, 8);

                            // Socket
                            msEngineXmitBuffer = new MemoryStream(byXmitBuffer, engineBuffOffset, engineBuffLen);
                            // Port record: the port index, nine settings and two reserved zero
                            // words (48 bytes), then the 8-byte WWPN and the 8-byte WWNN, 64 bytes
                            // written.
                            brEngineXmitBuffer = new BinaryWriter(msEngineXmitBuffer);

                            brEngineXmitBuffer.Write((UInt32)k);
                            brEngineXmitBuffer.Write(portType);
                            brEngineXmitBuffer.Write(rxBufCnt);
                            brEngineXmitBuffer.Write(exchCnt);
                            brEngineXmitBuffer.Write(execution);
                            brEngineXmitBuffer.Write(connMode);
                            brEngineXmitBuffer.Write(dataRate);
                            brEngineXmitBuffer.Write(frameSize);
                            brEngineXmitBuffer.Write(tgtLuns);
                            brEngineXmitBuffer.Write(function);
                            brEngineXmitBuffer.Write((UInt32)0); // Reserved
                            brEngineXmitBuffer.Write((UInt32)0); // Reserved

                            // a. WorldWide Port Name
                            brEngineXmitBuffer.Write(byWWPN, 0, 8);
                            // b. WorldWide Node Name
                            brEngineXmitBuffer.Write(byWWNN, 0, 8);

                            // The cursor moves by SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_ADAPTER_PORT
                            // whatever the number of bytes written.
                            engineBuffOffset += SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_ADAPTER_PORT;
                            engineBuffLen -= SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_ADAPTER_PORT;

                        } // end of [for (int k = 0; k < adapterPortCount; k ++)]
                    } // end of [for (int j = 0; j < adapterCount; j ++)]

                    // io_gen entries follow the last port of the last adapter, and each one reads
                    // its io_gen[j]= line the same way the ports do.
                    for (int j = 0; j < iogenCount; j ++)
                    { // ioGen for loop

                        // Key for entry j, for example io_gen[0]=. Its value holds bracketed
                        // fields in this order: LUN WWN, maxSec, startSec, numOutstd, ioSize,
                        // sizeUnit, seqRatio, rdRatio, burstLen, burstDelay.
                        string strP = "io_gen[" + j + "]=";

                        UInt32 maxSec = 0;
                        UInt32 startSec = 0;
                        UInt32 numOutstd = 0;
                        UInt32 ioSize = 0;
                        UInt32 sizeUnit = 0;
                        UInt32 seqRatio = 0;
                        UInt32 rdRatio = 0;
                        UInt32 burstLen = 0;
                        UInt32 burstDelay = 0;

                        // Unlike the port WWNs, an empty or missing LUN WWN is not generated and
                        // is sent as 8 zero bytes.
                        byte[] byLunWwn = new byte[8];
                        System.Array.Clear(byLunWwn, 0, 8);

                        string szLunWwn = "";
                        string szIoGenAtts = "";

                        // Read Host Configuration
                        fName = engineDirEtc + "\\host_" + i + ".conf";
                        sr = File.OpenText(fName);

                        while ((oneLine = sr.ReadLine()) != null)
                        {
                            if (oneLine.Contains("!") || (oneLine.Contains("#") || (oneLine.Contains(";"))))
                            { // this line is comment 
                                continue; 
                            }

                            string trimmedLine = oneLine.Trim();

                            // io_gen[j]=
                            if (trimmedLine.Contains(strP))
                            {
                                szIoGenAtts = trimmedLine.Substring(strP.Length,
                                    trimmedLine.Length - strP.Length);

                                // Same split as the port line: "[][100][0]" gives "[", "[100",
                                // "[0", "", so the LUN WWN is empty, maxSec is 100 and startSec is
                                // 0.
                                string[] ioGenAttTextGrouped = szIoGenAtts.Split("]".ToCharArray());

                                for (int l = 0; l < (ioGenAttTextGrouped.Length - 1); l ++)
                                { // ioGen Attribute for loop

                                    string szIoGenAttText = ioGenAttTextGrouped[l].TrimStart("[".ToCharArray());
                                    switch (l)
                                    {
                                    case 0: // LUN WorldWide Name
                                        if (szIoGenAttText.Length > 0)
                                        {
                                            ssCovertSzWwnToByWwn(szIoGenAttText, byLunWwn, 8);
                                        }
                                        break;
                                    case 1: // maxSec
                                        if (szIoGenAttText.Length > 0)
                                        {
                                            maxSec = (UInt32)Convert.ToInt32(szIoGenAttText);
                                        }
                                        break;
                                    case 2: // startSec
                                        if (szIoGenAttText.Length > 0)
                                        {
                                            startSec = (UInt32)Convert.ToInt32(szIoGenAttText);
                                        }
                                        break;
                                    case 3: // numOutstd
                                        if (szIoGenAttText.Length > 0)
                                        {
                                            numOutstd = (UInt32)Convert.ToInt32(szIoGenAttText);
                                        }
                                        break;
                                    case 4 : // ioSize
                                        if (szIoGenAttText.Length > 0)
                                        {
                                            ioSize = (UInt32)Convert.ToInt32(szIoGenAttText);
                                        }
                                        break;
                                    case 5: // sizeUnit
                                        if (szIoGenAttText.Length > 0)
                                        {
                                            sizeUnit = (UInt32)Convert.ToInt32(szIoGenAttText);
                                        }
                                        break;
                                    case 6: // seqRatio
                                        if (szIoGenAttText.Length > 0)
                                        {
                                            seqRatio = (UInt32)Convert.ToInt32(szIoGenAttText);
                                        }
                                        break;
                                    case 7: // rdRatio
                                        if (szIoGenAttText.Length > 0)
                                        {
                                            rdRatio = (UInt32)Convert.ToInt32(szIoGenAttText);
                                        }
                                        break;
                                    case 8: // burstLen
                                        if (szIoGenAttText.Length > 0)
                                        {
                                            burstLen = (UInt32)Convert.ToInt32(szIoGenAttText);
                                        }
                                        break;
                                    case 9: // burstDelay
                                        if (szIoGenAttText.Length > 0)
                                        {
                                            burstDelay = (UInt32)Convert.ToInt32(szIoGenAttText);
                                        }
                                        break;
                                    } // end of [swtich]
                                } // end of [for (int l = 0; l < (ioGenAttTextGrouped.Length - 1); l ++)]

                                // Only the first matching line is used.
                                break;
                            } // [if (trimmedLine.Contains(strP))]
                        } // end of [while ((oneLine = sr.ReadLine()) != null)]

                        sr.Close();

                        ssConvertByWwnToSzWwn(byLunWwn, ref szLunWwn, 8);

                        msEngineXmitBuffer = new MemoryStream(byXmitBuffer, engineBuffOffset, engineBuffLen);
                        // io_gen record: the entry index, nine settings and two zero words (48
                        // bytes), then the 8-byte LUN WWN, 56 bytes written.
                        brEngineXmitBuffer = new BinaryWriter(msEngineXmitBuffer);

                        brEngineXmitBuffer.Write((UInt32)j);
                        brEngineXmitBuffer.Write(maxSec);
                        brEngineXmitBuffer.Write(startSec);
                        brEngineXmitBuffer.Write(numOutstd);
                        brEngineXmitBuffer.Write(ioSize);
                        brEngineXmitBuffer.Write(sizeUnit);
                        brEngineXmitBuffer.Write(seqRatio);
                        brEngineXmitBuffer.Write(rdRatio);
                        brEngineXmitBuffer.Write(burstLen);
                        brEngineXmitBuffer.Write(burstDelay);

                        brEngineXmitBuffer.Write((UInt32)0);
                        brEngineXmitBuffer.Write((UInt32)0);

                        brEngineXmitBuffer.Write(byLunWwn, 0, 8);
                        // The cursor moves by SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_IOGEN for each
                        // entry.
                        engineBuffOffset += SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_IOGEN;
                        engineBuffLen -= SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_IOGEN;

                    } // end of [for (int j = 0; j < iogenCount; j ++)]

                    // The complete CPU options table is appended after every host, so 2 hosts and
                    // 3 CPU types give six CPU records. An empty list writes none.
                    for (int j = 0; j < alHostCpuOptions.Count; j ++)
                    {
                        SsHostCpuOptions tmpOneHostCpu = (SsHostCpuOptions)alHostCpuOptions[j];

                        msEngineXmitBuffer = new MemoryStream(byXmitBuffer, engineBuffOffset, engineBuffLen);
                        brEngineXmitBuffer = new BinaryWriter(msEngineXmitBuffer);

                        // The written index is the list position j, which is what hostCpuIndex
                        // refers to, not the record's m_index.
                        brEngineXmitBuffer.Write((UInt32)j);

                        // CPU record: index, clock, core count, a zero, six SCSI and driver values
                        // and two zeros (48 bytes), then the 32-byte name and the 128-byte
                        // description, 208 bytes written.
                        brEngineXmitBuffer.Write(tmpOneHostCpu.m_cpuClock);                                        
                        brEngineXmitBuffer.Write(tmpOneHostCpu.m_cpuNumCore);
                        brEngineXmitBuffer.Write((UInt32)0);

                        brEngineXmitBuffer.Write(tmpOneHostCpu.m_scsiScheOne);
                        brEngineXmitBuffer.Write(tmpOneHostCpu.m_drvQueueCmd);
                        brEngineXmitBuffer.Write(tmpOneHostCpu.m_drvStartCmd);
                        brEngineXmitBuffer.Write(tmpOneHostCpu.m_drvCheckSts);
                        brEngineXmitBuffer.Write(tmpOneHostCpu.m_drvDoneCmd);
                        brEngineXmitBuffer.Write(tmpOneHostCpu.m_scsiCompOne);
                        brEngineXmitBuffer.Write((UInt32)0);
                        brEngineXmitBuffer.Write((UInt32)0);

                        brEngineXmitBuffer.Write(tmpOneHostCpu.m_cpuName, 0, 32);
                        brEngineXmitBuffer.Write(tmpOneHostCpu.m_cpuDescr, 0, 128);

                        // The next host record, if any, starts at the cursor after this advance.
                        engineBuffOffset += SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_CPUOPT;
                        engineBuffLen -= SIZE_MGMT_CONFIG_ENGINE_ONE_HOST_CPUOPT;
                    }
                } // End of [for (int i = 0; i < hostCount; i ++)]

                //
                // Length of the data written
                //
                returnedActualLen = engineBuffOffset - currBuffOffset;
            }

            catch (Exception e)
            {
                // The method name is kept with the message so the log shows where the failure
                // happened.
                string exMessage = szSubName + e.Message;
                // The failure is reported through statusCode before leaving.
                statusCode.m_catchError(exMessage);

                // A new empty Exception is thrown, so the caller sees neither the original type
                // nor its message; the detail is only in statusCode.
                throw new Exception();
            }

            // The byte count from currBuffOffset to the final cursor, which a caller can use to
            // place further data right after this image.
            return returnedActualLen;
        } // function end
    }
}
