/*
 * Reads the engine's device configuration text files from the etc folder under engineDir and packs
 * them into a caller-supplied transmit buffer as a fixed-layout, little-endian binary block.
 * general.conf supplies the device count. device_cpu_opts.conf is parsed twice into two separate
 * lists of CPU option records. Each device_N.conf supplies one device record, followed by its
 * chip, port, LUN and client sub-records. Every record is written through a fresh
 * MemoryStream/BinaryWriter over the remaining window of the buffer, and a running offset advances
 * by a size constant per record. The method returns the bytes consumed; on any failure it records
 * the error in the status message and throws.
 */
using System;
using System.Collections;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

namespace SsMgmtAgentNamespace
{
    public partial class SsMgmtAgent : Form
    {
        /// <summary>
        /// Writes, starting at currBuffOffset in byXmitBuffer and within currBuffLenMax bytes, this
        /// sequence: a header; then per device its device record, per chip a chip header and its
        /// port records, each LUN record followed by its client entries, and each client record
        /// followed by its initiator then target WWN entries; then the device CPU option table and
        /// the chip CPU option table. It returns the total bytes written, or throws after filling
        /// statusCode.
        /// </summary>
        private int ssGetDeviceConfData(byte[] byXmitBuffer, int currBuffOffset, int currBuffLenMax, string engineDir, ref SsStatusMessage statusCode)
        {
            // Prefix for every validation message and for the error string built in the catch
            // block, for example "ssGetDeviceConfData: Invalid chipCnt 0".
            string mName = MethodBase.GetCurrentMethod().Name + ": ";

            try
            {
                int xmitLen = 0;

                // All configuration files are looked up in this folder with a backslash separator,
                // so engineDir "C:\eng" gives "C:\eng\etc" and "C:\eng\etc\general.conf".
                string confDir = engineDir + "\\etc";
                int deviceCnt = 0;

                string cFile;

                // General Configuration File
                cFile = confDir + "\\general.conf";
                // File.OpenText throws FileNotFoundException when the file is absent, which ends
                // up in the catch block below and fails the whole call.
                StreamReader mReader = File.OpenText(cFile);
                string rStr = null;
                string pStr;

                pStr = "device_cnt=";
                // The scan stops at the first line containing "device_cnt=". If no line contains
                // it, deviceCnt stays 0: the header then reports zero devices and no device_N.conf
                // file is opened.
                while ((rStr = mReader.ReadLine()) != null)
                {
                    String rStr2 = rStr.Trim();
                    if (rStr2.Contains(pStr))
                    {
                        // The value is everything after the first pStr.Length characters of the
                        // trimmed line, so the key is expected to start the line. "device_cnt=3"
                        // yields "3" and a count of 3. An empty value makes Convert.ToInt32 throw
                        // FormatException, which fails the call.
                        String gStr = rStr2.Substring(pStr.Length, rStr2.Length - pStr.Length);
                        deviceCnt = Convert.ToInt32(gStr);            // Load Device Count
                        ssLoggingMessages("Device Count = " + deviceCnt, 0);
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                mReader.Close();

                ////////////////////////////////////////////////////////////////////////////////////////
                // Device Cpu Option File
                String cpuOpt0;
                // These locals are shared by both passes over the CPU option file. The numeric
                // values below are declared once and never reset, so an empty value such as
                // "CLOCK=" keeps the most recent non-empty value, even one read during the earlier
                // pass.
                String cpu0, cpu1, cpu2=null, cpu3=null, cpu4, cpu5, cpu6, cpu7, cpu8, cpu9, cpu10, cpuStr;
                String cpuDescr;
                uint clockFreq = 0, nCores = 0, nCache = 0, tgtFsb = 0, nTgtAccReq = 0, nTgtHdlReq = 0, nTgtHdlDoReq = 0, nScsiHdlOne = 0;
                uint nScsiRspOne = 0, nTgtRspReq = 0, nTgtAccRsp = 0;
                // Scratch buffers are reused for every name (32 bytes) and description (128
                // bytes). Each record receives its own copy through Array.Copy, so later reuse
                // does not alter stored records.
                byte[] tByteStr = new byte[32];
                byte[] tszByteStr = new byte[128];

                cpuOpt0 = confDir + "\\device_cpu_opts.conf";

                // Both lists are filled from the same file by two identical passes, so they hold
                // separate objects with the same content. A record's position in a list is the
                // index that device_cpu= and chip_cpu= later resolve to, and the position written
                // in the option tables.
                ArrayList cpuOpsDevice = new ArrayList();
                ArrayList cpuOpsChip = new ArrayList();

                cpuStr = "";
                cpuDescr = "";
                int inCpuIndex = 0;
                SsMgmtConfigEngineDeviceCpuOpt t_engineDeviceNew = null;
                cFile = cpuOpt0;
                mReader = File.OpenText(cFile);
                // First pass. A NAME= line starts a new record, the key lines that follow fill it,
                // and a DESCRIPTION= line completes it and appends it. Keys are tested with
                // Contains in this order, and the first test that matches handles the line; a line
                // matching none is ignored.
                while ((rStr = mReader.ReadLine()) != null)
                {
                    String rStr2 = rStr.Trim();

                    if (rStr2.Contains("NAME="))
                    {
                        cpu0 = rStr2.Substring("NAME=".Length, rStr2.Length - "NAME=".Length);
                        int cpu0Len = cpu0.Length > 32 ? 32 : cpu0.Length;
                        // The 32-byte field is first refilled from gszNoneByte32, so a short name
                        // does not keep the tail of the previous one. The name's ASCII bytes then
                        // overwrite the front, cut to 32: "ABC" fills bytes 0 to 2 and leaves the
                        // filler from byte 3 on.
                        Array.Copy(Encoding.ASCII.GetBytes(gszNoneByte32), tByteStr, 32);
                        Array.Copy(Encoding.ASCII.GetBytes(cpu0), 0, tByteStr, 0, cpu0Len);
                        // This string is the lookup key later compared with the device_cpu= and
                        // chip_cpu= values from each device file.
                        cpuStr = ssByteArrayToString(tByteStr, 32);    // chip option

                        t_engineDeviceNew = new SsMgmtConfigEngineDeviceCpuOpt();
                        // m_index counts NAME= lines in file order, including records that are
                        // never appended because no DESCRIPTION= line follows them. It can
                        // therefore differ from the list position, and the serialised tables below
                        // write the list position, not m_index.
                        t_engineDeviceNew.m_index = (uint)inCpuIndex; inCpuIndex++;
                        Array.Copy(tByteStr, t_engineDeviceNew.m_byOptName, 32);
                        t_engineDeviceNew.m_szOptName = cpuStr;
                    }
                    else if (rStr2.Contains("CLOCK="))
                    {
                        cpu1 = rStr2.Substring("CLOCK=".Length, rStr2.Length - "CLOCK=".Length);
                        // An empty value leaves clockFreq unchanged; a non-numeric value throws
                        // FormatException. The same rule holds for every numeric key below.
                        if (cpu1.Length > 0)
                            clockFreq = (uint)Convert.ToInt32(cpu1);

                        // A key line that appears before the first NAME= line only updates the
                        // shared local and is not stored in any record.
                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_cpuClock = clockFreq;
                    }
                    else if (rStr2.Contains("NUM_CORE="))
                    {
                        cpu2 = rStr2.Substring("NUM_CORE=".Length, rStr2.Length - "NUM_CORE=".Length);
                        if (cpu2.Length > 0)
                            nCores = (uint)Convert.ToInt32(cpu2);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_cpuNumCores = nCores;
                    }
                    else if (rStr2.Contains("CACHE="))
                    {
                        cpu3 = rStr2.Substring("CACHE=".Length, rStr2.Length - "CACHE=".Length);
                        if (cpu3.Length > 0)
                            nCache = (uint)Convert.ToInt32(cpu3);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_cache = nCache;
                    }
                    else if (rStr2.Contains("FSB="))
                    {
                        cpu4 = rStr2.Substring("FSB=".Length, rStr2.Length - "FSB=".Length);
                        if (cpu4.Length > 0)
                            tgtFsb = (uint)Convert.ToInt32(cpu4);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_fsb = tgtFsb;
                    }
                    else if (rStr2.Contains("DRV_TGT_ACC_REQ="))
                    {
                        cpu5 = rStr2.Substring("DRV_TGT_ACC_REQ=".Length, rStr2.Length - "DRV_TGT_ACC_REQ=".Length);
                        if (cpu5.Length > 0)
                            nTgtAccReq = (uint)Convert.ToInt32(cpu5);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_drvTgtAccReq = nTgtAccReq;
                    }
                    else if (rStr2.Contains("DRV_TGT_HDL_REQ="))
                    {
                        cpu6 = rStr2.Substring("DRV_TGT_HDL_REQ=".Length, rStr2.Length - "DRV_TGT_HDL_REQ=".Length);
                        if (cpu6.Length > 0)
                            nTgtHdlReq = (uint)Convert.ToInt32(cpu6);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_drvTgtHdlReq = nTgtHdlReq;
                    }
                    else if (rStr2.Contains("DRV_TGT_HDL_DO_REQ="))
                    {
                        cpu7 = rStr2.Substring("DRV_TGT_HDL_DO_REQ=".Length, rStr2.Length - "DRV_TGT_HDL_DO_REQ=".Length);
                        if (cpu7.Length > 0)
                            nTgtHdlDoReq = (uint)Convert.ToInt32(cpu7);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_drvTgtHdlDoReq = nTgtHdlDoReq;
                    }
                    else if (rStr2.Contains("SCSI_TGT_HDL_ONE="))
                    {
                        cpu8 = rStr2.Substring("SCSI_TGT_HDL_ONE=".Length, rStr2.Length - "SCSI_TGT_HDL_ONE=".Length);
                        if (cpu8.Length > 0)
                            nScsiHdlOne = (uint)Convert.ToInt32(cpu8);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_scsiTgtHdlOne = nScsiHdlOne;
                    }
                    else if (rStr2.Contains("SCSI_TGT_RSP_ONE="))
                    {
                        cpu9 = rStr2.Substring("SCSI_TGT_RSP_ONE=".Length, rStr2.Length - "SCSI_TGT_RSP_ONE=".Length);
                        if (cpu9.Length > 0)
                            nScsiRspOne = (uint)Convert.ToInt32(cpu9);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_scsiTgtRspOne = nScsiRspOne;
                    }
                    else if (rStr2.Contains("DRV_TGT_RSP_REQ="))
                    {
                        cpu10 = rStr2.Substring("DRV_TGT_RSP_REQ=".Length, rStr2.Length - "DRV_TGT_RSP_REQ=".Length);
                        if (cpu10.Length > 0)
                            nTgtRspReq = (uint)Convert.ToInt32(cpu10);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_drvTgtRspReq = nTgtRspReq;
                    }
                    else if (rStr2.Contains("DRV_TGT_ACC_RSP="))
                    {
                        String cTmp = rStr2.Substring("DRV_TGT_ACC_RSP=".Length, rStr2.Length - "DRV_TGT_ACC_RSP=".Length);
                        if (cTmp.Length > 0)
                            nTgtAccRsp = (uint)Convert.ToInt32(cTmp);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_drvTgtAccRsp = nTgtAccRsp;
                    }
                    else if (rStr2.Contains("DESCRIPTION="))
                    {
                        // The description goes through the same padding as the name, but at 128
                        // bytes: the buffer is refilled from gszNoneByte128 and then overwritten
                        // with at most 128 ASCII bytes of the text.
                        String cpu11 = rStr2.Substring("DESCRIPTION=".Length, rStr2.Length - "DESCRIPTION=".Length);
                        int cpu11Len = cpu11.Length > 128 ? 128 : cpu11.Length;
                        Array.Copy(Encoding.ASCII.GetBytes(gszNoneByte128), tszByteStr, 128);
                        Array.Copy(Encoding.ASCII.GetBytes(cpu11), 0, tszByteStr, 0, cpu11Len);
                        cpuDescr = ssByteArrayToString(tszByteStr, 128);

                        if (t_engineDeviceNew != null)
                        {
                            Array.Copy(tszByteStr, t_engineDeviceNew.m_byCpuDescr, 128);
                            t_engineDeviceNew.m_szCpuDescr = cpuDescr;

                            // This is the only point where a record enters the list, so a record
                            // with no DESCRIPTION= line is never serialised. The list holds a
                            // reference, so key lines between this DESCRIPTION= and the next NAME=
                            // still change the appended record, and a second DESCRIPTION= adds the
                            // same record again.
                            cpuOpsDevice.Add(t_engineDeviceNew);
                        }
                    }
                }
                mReader.Close();

                ///////////////////////////////////////////////////////////////////////////////////////
                cpuStr = "";
                cpuDescr = "";
                inCpuIndex = 0;
                t_engineDeviceNew = null;
                cFile = cpuOpt0;
                mReader = File.OpenText(cFile);
                while ((rStr = mReader.ReadLine()) != null)
                {
                    String rStr2 = rStr.Trim();

                    if (rStr2.Contains("NAME="))
                    {
                        cpu0 = rStr2.Substring("NAME=".Length, rStr2.Length - "NAME=".Length);
                        int cpu0Len = cpu0.Length > 32 ? 32 : cpu0.Length;
                        Array.Copy(Encoding.ASCII.GetBytes(gszNoneByte32), tByteStr, 32);
                        Array.Copy(Encoding.ASCII.GetBytes(cpu0), 0, tByteStr, 0, cpu0Len);
                        cpuStr = ssByteArrayToString(tByteStr, 32);    // chip option

                        t_engineDeviceNew = new SsMgmtConfigEngineDeviceCpuOpt();
                        t_engineDeviceNew.m_index = (uint)inCpuIndex; inCpuIndex++;
                        Array.Copy(tByteStr, t_engineDeviceNew.m_byOptName, 32);
                        t_engineDeviceNew.m_szOptName = cpuStr;
                    }
                    else if (rStr2.Contains("CLOCK="))
                    {
                        cpu1 = rStr2.Substring("CLOCK=".Length, rStr2.Length - "CLOCK=".Length);
                        if (cpu1.Length > 0)
                            clockFreq = (uint)Convert.ToInt32(cpu1);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_cpuClock = clockFreq;
                    }
                    else if (rStr2.Contains("NUM_CORE="))
                    {
                        cpu2 = rStr2.Substring("NUM_CORE=".Length, rStr2.Length - "NUM_CORE=".Length);
                        if (cpu2.Length > 0)
                            nCores = (uint)Convert.ToInt32(cpu2);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_cpuNumCores = nCores;
                    }
                    else if (rStr2.Contains("CACHE="))
                    {
                        cpu3 = rStr2.Substring("CACHE=".Length, rStr2.Length - "CACHE=".Length);
                        if (cpu3.Length > 0)
                            nCache = (uint)Convert.ToInt32(cpu3);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_cache = nCache;
                    }
                    else if (rStr2.Contains("FSB="))
                    {
                        cpu4 = rStr2.Substring("FSB=".Length, rStr2.Length - "FSB=".Length);
                        if (cpu4.Length > 0)
                            tgtFsb = (uint)Convert.ToInt32(cpu4);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_fsb = tgtFsb;
                    }
                    else if (rStr2.Contains("DRV_TGT_ACC_REQ="))
                    {
                        cpu5 = rStr2.Substring("DRV_TGT_ACC_REQ=".Length, rStr2.Length - "DRV_TGT_ACC_REQ=".Length);
                        if (cpu5.Length > 0)
                            nTgtAccReq = (uint)Convert.ToInt32(cpu5);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_drvTgtAccReq = nTgtAccReq;
                    }
                    else if (rStr2.Contains("DRV_TGT_HDL_REQ="))
                    {
                        cpu6 = rStr2.Substring("DRV_TGT_HDL_REQ=".Length, rStr2.Length - "DRV_TGT_HDL_REQ=".Length);
                        if (cpu6.Length > 0)
                            nTgtHdlReq = (uint)Convert.ToInt32(cpu6);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_drvTgtHdlReq = nTgtHdlReq;
                    }
                    else if (rStr2.Contains("DRV_TGT_HDL_DO_REQ="))
                    {
                        cpu7 = rStr2.Substring("DRV_TGT_HDL_DO_REQ=".Length, rStr2.Length - "DRV_TGT_HDL_DO_REQ=".Length);
                        if (cpu7.Length > 0)
                            nTgtHdlDoReq = (uint)Convert.ToInt32(cpu7);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_drvTgtHdlDoReq = nTgtHdlDoReq;
                    }
                    else if (rStr2.Contains("SCSI_TGT_HDL_ONE="))
                    {
                        cpu8 = rStr2.Substring("SCSI_TGT_HDL_ONE=".Length, rStr2.Length - "SCSI_TGT_HDL_ONE=".Length);
                        if (cpu8.Length > 0)
                            nScsiHdlOne = (uint)Convert.ToInt32(cpu8);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_scsiTgtHdlOne = nScsiHdlOne;
                    }
                    else if (rStr2.Contains("SCSI_TGT_RSP_ONE="))
                    {
                        cpu9 = rStr2.Substring("SCSI_TGT_RSP_ONE=".Length, rStr2.Length - "SCSI_TGT_RSP_ONE=".Length);
                        if (cpu9.Length > 0)
                            nScsiRspOne = (uint)Convert.ToInt32(cpu9);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_scsiTgtRspOne = nScsiRspOne;
                    }
                    else if (rStr2.Contains("DRV_TGT_RSP_REQ="))
                    {
                        cpu10 = rStr2.Substring("DRV_TGT_RSP_REQ=".Length, rStr2.Length - "DRV_TGT_RSP_REQ=".Length);
                        if (cpu10.Length > 0)
                            nTgtRspReq = (uint)Convert.ToInt32(cpu10);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_drvTgtRspReq = nTgtRspReq;
                    }
                    else if (rStr2.Contains("DRV_TGT_ACC_RSP="))
                    {
                        String cTmp = rStr2.Substring("DRV_TGT_ACC_RSP=".Length, rStr2.Length - "DRV_TGT_ACC_RSP=".Length);
                        if (cTmp.Length > 0)
                            nTgtAccRsp = (uint)Convert.ToInt32(cTmp);

                        if (t_engineDeviceNew != null)
                            t_engineDeviceNew.m_drvTgtAccRsp = nTgtAccRsp;
                    }
                    else if (rStr2.Contains("DESCRIPTION="))
                    {
                        String cpu11 = rStr2.Substring("DESCRIPTION=".Length, rStr2.Length - "DESCRIPTION=".Length);
                        int cpu11Len = cpu11.Length > 128 ? 128 : cpu11.Length;
                        Array.Copy(Encoding.ASCII.GetBytes(gszNoneByte128), tszByteStr, 128);
                        Array.Copy(Encoding.ASCII.GetBytes(cpu11), 0, tszByteStr, 0, cpu11Len);
                        cpuDescr = ssByteArrayToString(tszByteStr, 128);

                        if (t_engineDeviceNew != null)
                        {
                            Array.Copy(tszByteStr, t_engineDeviceNew.m_byCpuDescr, 128);
                            t_engineDeviceNew.m_szCpuDescr = cpuDescr;

                            // Same append rule as the first pass, but into the chip list, whose
                            // positions chip_cpu= resolves against.
                            cpuOpsChip.Add(t_engineDeviceNew);
                        }
                    }
                }
                mReader.Close();
                ////////////////////////////////////////////////////////////////////////////////////////

                string t_deviceIndex = "device_index=";
                // Keys read from each device_N.conf file. The value of each key overwrites the
                // per-device variable it is paired with in the parsing chain below.
                string t_deviceName = "device_name=";
                string t_deviceDataCtr = "device_datactr=";
                string t_deviceCpu = "device_cpu=";
                string t_deviceCpuCnt = "device_cpu_cnt=";
                string t_deviceLunCnt = "device_lun_cnt=";
                string t_deviceClientCnt = "device_client_cnt=";
                string t_chipCpu = "chip_cpu=";
                string t_chipCpuCnt = "chip_cpu_cnt=";
                string t_chipCnt = "chip_cnt=";
                string t_chipPortCnt = "chip_port_cnt=";

                // The working offset and the remaining length move together after every record.
                // The starting offset is kept unchanged so the return value can be computed as
                // their difference.
                int t_currBuffOffset = currBuffOffset;
                int t_currBuffLenMax = currBuffLenMax;

                MemoryStream t_ms;
                BinaryWriter t_binWriter;
                // The MemoryStream wraps a slice of byXmitBuffer, so writes land directly in the
                // caller's buffer. Such a stream cannot grow, so writing past the remaining length
                // throws NotSupportedException, which is handled by the catch block. A new stream
                // is opened per record because positions are advanced by the size constants rather
                // than by the stream position.
                t_ms = new MemoryStream(byXmitBuffer, t_currBuffOffset, t_currBuffLenMax);
                t_binWriter = new BinaryWriter(t_ms);
                // The header is four uints, 16 bytes in total: the device count, the number of
                // device CPU options, the number of chip CPU options and a reserved zero. The
                // offset then advances by the header size constant.
                t_binWriter.Write((uint)deviceCnt);
                t_binWriter.Write((uint)cpuOpsDevice.Count);
                t_binWriter.Write((uint)cpuOpsChip.Count);
                t_binWriter.Write((uint)0);
                t_currBuffOffset += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_DEVICE_PROP_HEADER;
                t_currBuffLenMax -= SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_DEVICE_PROP_HEADER;

                // Devices are numbered from 0 to deviceCnt - 1, and each one requires its own
                // file; a missing file fails the whole call.
                for (int di = 0; di < deviceCnt; di++)           // device index
                {
                    // Every per-device value is reset for each device. A count left at zero
                    // because its key is missing is rejected by the validation after the file has
                    // been read.
                    uint index = 0;
                    byte[] deviceName = new byte[32];
                    byte[] deviceDataCtr = new byte[32];
                    byte[] deviceCpuName = new byte[32];
                    uint deviceCpuIdx = 0;
                    uint deviceCpuCnt = 0;
                    uint deviceLunCnt = 0;
                    uint deviceClientCnt = 0;

                    byte[] chipCpuName = new byte[32];
                    uint chipCpuIdx = 0;
                    uint chipCpuCnt = 0;
                    uint chipCnt = 0;
                    uint chipPortCnt = 0;

                    pStr = "";

                    // For example, di = 2 reads "...\etc\device_2.conf". cFile keeps this path,
                    // and the port, LUN and client loops below reopen this same file.
                    cFile = confDir + "\\device_" + di + ".conf";
                    StreamReader cReader = File.OpenText(cFile);

                    while ((rStr = cReader.ReadLine()) != null)
                    {
                        // A raw line containing '!', '#' or ';' anywhere is skipped before
                        // trimming. These characters therefore mark comments and cannot appear
                        // inside any value.
                        if (rStr.Contains("!") || rStr.Contains("#") || rStr.Contains(";")) continue;
                        rStr = rStr.Trim();

                        // Each parser in the else-if chain is tried in turn; the first one that
                        // returns true handles the line, and a line that no parser accepts is
                        // ignored.
                        if (ssParseIntegerItem(rStr, t_deviceIndex, ref index))
                        {
                            // device index
                        }
                        else if (ssParseStringItem(rStr, t_deviceName, deviceName, 32))
                        {
                            ssByteArrayToString(deviceName, 32);
                        }
                        else if (ssParseStringItem(rStr, t_deviceDataCtr, deviceDataCtr, 32))
                        {
                            ssByteArrayToString(deviceDataCtr, 32);
                        }
                        else if (ssParseStringItem(rStr, t_deviceCpu, deviceCpuName, 32))
                        {
                            String cpuFull;
                            // The name is resolved to its position in cpuOpsDevice; both sides of
                            // the comparison come from ssByteArrayToString over 32 bytes. With no
                            // match, deviceCpuIdx stays 0 and silently selects the first option;
                            // with duplicate names, the first one wins.
                            cpuFull = ssByteArrayToString(deviceCpuName, 32);

                            for (int i = 0; i < cpuOpsDevice.Count; i++)
                            {
                                SsMgmtConfigEngineDeviceCpuOpt t_cpuOpt = (SsMgmtConfigEngineDeviceCpuOpt)cpuOpsDevice[i];
                                if (t_cpuOpt.m_szOptName == cpuFull)
                                {
                                    deviceCpuIdx = (uint)i;
                                    break;
                                }
                            }
                        }
                        else if (ssParseIntegerItem(rStr, t_deviceCpuCnt, ref deviceCpuCnt))
                        {

                        }
                        else if (ssParseIntegerItem(rStr, t_deviceLunCnt, ref deviceLunCnt))
                        {

                        }
                        else if (ssParseIntegerItem(rStr, t_deviceClientCnt, ref deviceClientCnt))
                        {

                        }
                        else if (ssParseStringItem(rStr, t_chipCpu, chipCpuName, 32))
                        {
                            String cpuFull;
                            // Same lookup as for device_cpu=, but against cpuOpsChip, with the
                            // same fallback to position 0 when no name matches.
                            cpuFull = ssByteArrayToString(chipCpuName, 32);

                            for (int i = 0; i < cpuOpsChip.Count; i++)
                            {
                                SsMgmtConfigEngineDeviceCpuOpt t_cpuOpt = (SsMgmtConfigEngineDeviceCpuOpt)cpuOpsChip[i];
                                if (t_cpuOpt.m_szOptName == cpuFull)
                                {
                                    chipCpuIdx = (uint)i;
                                    break;
                                }
                            }
                        }
                        else if (ssParseIntegerItem(rStr, t_chipCpuCnt, ref chipCpuCnt))
                        {

                        }
                        else if (ssParseIntegerItem(rStr, t_chipCnt, ref chipCnt))
                        {

                        }
                        else if (ssParseIntegerItem(rStr, t_chipPortCnt, ref chipPortCnt))
                        {

                        }
                    }
                    cReader.Close();

                    // Each check below overwrites pStr, so only the last failing check in this
                    // order is reported. If both chipCnt and chipPortCnt are 0, the message reads
                    // "...Invalid chipPortCnt 0". Every one of the count fields must be non-zero
                    // for the device to be written.
                    pStr = "";
                    if (index < 0)
                        pStr = mName + "Invalid deviceIndex " + index;
                    if (deviceCpuIdx < 0)
                        pStr = mName + "Invalid deviceCpuIndex " + deviceCpuIdx;
                    if (deviceCpuCnt <= 0)
                        pStr = mName + "Invalid deviceCpuCnt " + deviceCpuCnt;
                    if (deviceLunCnt <= 0)
                        pStr = mName + "Invalid deviceLunCnt " + deviceLunCnt;
                    if (deviceClientCnt <= 0)
                        pStr = mName + "Invalid deviceClientCnt " + deviceClientCnt;
                    if (chipCpuIdx < 0)
                        pStr = mName + "Invalid chipCpuIndex " + chipCpuIdx;
                    if (chipCpuCnt <= 0)
                        pStr = mName + "Invalid chipCpuCnt " + chipCpuCnt;
                    if (chipCnt <= 0)
                        pStr = mName + "Invalid chipCnt " + chipCnt;
                    if (chipPortCnt <= 0)
                        pStr = mName + "Invalid chipPortCnt " + chipPortCnt;

                    // The failure is logged and stored as the explain code, then thrown. The catch
                    // block below also passes the generic exception's message to m_catchError, so
                    // statusCode receives both calls. Records already written for earlier devices
                    // stay in the buffer.
                    if (pStr != "")
                    {
                        ssLoggingMessages(pStr, 0);
                        statusCode.m_setExplainCode(pStr);
                        throw new System.Exception();
                    }

                    t_ms = new MemoryStream(byXmitBuffer, t_currBuffOffset, t_currBuffLenMax);
                    t_binWriter = new BinaryWriter(t_ms);
                    // The device record is nine uints, then three Int32 zeros
                    // (BinaryWriter.Write(0) writes a 4-byte int), then the device CPU name, chip
                    // CPU name and device name as raw 32-byte arrays: 144 bytes in total. The
                    // field order here differs from the order of the keys in the file.
                    t_binWriter.Write(index);
                    t_binWriter.Write(chipCnt);
                    t_binWriter.Write(chipPortCnt);
                    t_binWriter.Write(deviceCpuIdx);
                    t_binWriter.Write(chipCpuIdx);
                    t_binWriter.Write(deviceCpuCnt);
                    t_binWriter.Write(chipCpuCnt);
                    t_binWriter.Write(deviceLunCnt);
                    t_binWriter.Write(deviceClientCnt);
                    t_binWriter.Write(0);
                    t_binWriter.Write(0);
                    t_binWriter.Write(0);
                    t_binWriter.Write(deviceCpuName, 0, 32);
                    t_binWriter.Write(chipCpuName, 0, 32);
                    t_binWriter.Write(deviceName, 0, 32);
                    // The offset advances by the record-size constant, not by the bytes written.
                    // The reader's layout therefore depends on this constant matching the record's
                    // actual size.
                    t_currBuffOffset += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE;
                    t_currBuffLenMax -= SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE;

                    ///////////////////////////////////////////////////////////////////////////////////////////////////////////

                    // get chip port info - pString
                    // chip's port
                    if (chipCnt > 0)
                    {
                        // Each chip gets an 8-byte header holding the chip index and chipPortCnt,
                        // followed by chipPortCnt port records. Every chip therefore carries the
                        // same port count.
                        for (int chi = 0; chi < chipCnt; chi++)
                        {
                            t_ms = new MemoryStream(byXmitBuffer, t_currBuffOffset, t_currBuffLenMax);
                            t_binWriter = new BinaryWriter(t_ms);
                            t_binWriter.Write((uint)(chi));                // fixed
                            t_binWriter.Write(chipPortCnt);
                            t_currBuffOffset += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CHIP;
                            t_currBuffLenMax -= SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CHIP;

                            // A port line has the form "chip[<chi>].port[<cp>]=" followed by
                            // bracketed fields in the order listed below. For example,
                            // "chip[0].port[1]=[..][..][2]..." sets portType to 2 for chip 0, port
                            // 1.
                            for (int cp = 0; cp < chipPortCnt; cp++)
                            {
                                // wwpn(0), wwnn(1), portType(2), rxBufCnt(3), exchCnt(4), execution(5),
                                // connMode(6), dataRate(7), frameSize(8), tgtLuns(9), function(10)

                                String cpStep1 = "chip[" + chi + "].port[" + cp + "]=";
                                String cpStep2;
                                byte[] cpWwpn = new byte[8];
                                byte[] cpWwnn = new byte[8];
                                cpStep2 = "";

                                uint portType = 0
                                    , rxBufCnt = 0
                                    , exchCnt = 0
                                    , execution = 0
                                    , connMode = 0
                                    , dataRate = 0
                                    , frameSize = 0
                                    , tgtLuns = 0
                                    , function = 0;

                                Array.Clear(cpWwpn, 0, 8); Array.Clear(cpWwnn, 0, 8);

                                String szCpWwpn = "", szCpWwnn = "";
                                // The device file is reopened and scanned from the top for every
                                // port, so it is read once per port.
                                cReader = File.OpenText(cFile);
                                while ((rStr = cReader.ReadLine()) != null)
                                {
                                    if (rStr.Contains("!") || rStr.Contains("#") || rStr.Contains(";")) continue;
                                    String rStr2 = rStr.Trim();

                                    // Only the first line containing the key is used, because of
                                    // the break after parsing. If no line matches, the port is
                                    // written with zero values and the two WWNs cleared above;
                                    // ssAdjustDeviceWwn is not called in that case.
                                    if (rStr2.Contains(cpStep1))
                                    {
                                        cpStep2 = rStr2.Substring(cpStep1.Length, rStr2.Length - cpStep1.Length);

                                        // Splitting on ']' turns "[A][][7]" into "[A", "[", "[7"
                                        // and a trailing "". The loop skips that last piece, and
                                        // TrimStart removes the '[', giving the fields "A", "" and
                                        // "7". Text after the final ']' is ignored.
                                        string[] cpStep3 = cpStep2.Split("]".ToCharArray());

                                        for (int cpAtt = 0; cpAtt < (cpStep3.Length - 1); cpAtt++)
                                        {
                                            string cpStep4 = cpStep3[cpAtt].TrimStart("[".ToCharArray());
                                            switch (cpAtt)
                                            {
                                                case 0:
                                                    // Field 0 is the port WWN. Non-empty text is
                                                    // converted into the 8-byte array; an empty field
                                                    // "[]" makes ssAdjustDeviceWwn fill it from the
                                                    // device, chip and port indexes, passing true here
                                                    // and false for the node-name field.
                                                    if (cpStep4.Length > 0)
                                                        ssCovertSzWwnToByWwn(cpStep4, cpWwpn, 8);
                                                    else
                                                        ssAdjustDeviceWwn(di, chi, cp, 0, true, cpWwpn);
                                                    break;
                                                case 1:
                                                    if (cpStep4.Length > 0)
                                                        ssCovertSzWwnToByWwn(cpStep4, cpWwnn, 8);
                                                    else
                                                        ssAdjustDeviceWwn(di, chi, cp, 0, false, cpWwnn);
                                                    break;
                                                case 2:
                                                    // An empty numeric field leaves the value at 0;
                                                    // non-numeric text throws FormatException. Any
                                                    // fields beyond index 10 fall to the default case
                                                    // and are ignored.
                                                    if (cpStep4.Length > 0)
                                                        portType = (uint)Convert.ToInt32(cpStep4);
                                                    break;
                                                case 3:
                                                    if (cpStep4.Length > 0)
                                                        rxBufCnt = (uint)Convert.ToInt32(cpStep4);
                                                    break;
                                                case 4:
                                                    if (cpStep4.Length > 0)
                                                        exchCnt = (uint)Convert.ToInt32(cpStep4);
                                                    break;
                                                case 5:
                                                    if (cpStep4.Length > 0)
                                                        execution = (uint)Convert.ToInt32(cpStep4);
                                                    break;
                                                case 6:
                                                    if (cpStep4.Length > 0)
                                                        connMode = (uint)Convert.ToInt32(cpStep4);
                                                    break;
                                                case 7:
                                                    if (cpStep4.Length > 0)
                                                        dataRate = (uint)Convert.ToInt32(cpStep4);
                                                    break;
                                                case 8:
                                                    if (cpStep4.Length > 0)
                                                        frameSize = (uint)Convert.ToInt32(cpStep4);
                                                    break;
                                                case 9:
                                                    if (cpStep4.Length > 0)
                                                        tgtLuns = (uint)Convert.ToInt32(cpStep4);
                                                    break;
                                                case 10:
                                                    if (cpStep4.Length > 0)
                                                        function = (uint)Convert.ToInt32(cpStep4);
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }

                                        break;
                                    }
                                }
                                cReader.Close();

                                ssConvertByWwnToSzWwn(cpWwpn, ref szCpWwpn, 8);
                                ssConvertByWwnToSzWwn(cpWwnn, ref szCpWwnn, 8);

                                // format	
                                t_ms = new MemoryStream(byXmitBuffer, t_currBuffOffset, t_currBuffLenMax);
                                t_binWriter = new BinaryWriter(t_ms);
                                // The port record is ten uints, two Int32 zeros, then the 8-byte
                                // port WWN and the 8-byte node WWN: 64 bytes in total.
                                t_binWriter.Write((uint)(cp));
                                t_binWriter.Write(portType);
                                t_binWriter.Write(rxBufCnt);
                                t_binWriter.Write(exchCnt);

                                t_binWriter.Write(execution);
                                t_binWriter.Write(connMode);
                                t_binWriter.Write(dataRate);

                                t_binWriter.Write(frameSize);

                                t_binWriter.Write(tgtLuns);
                                t_binWriter.Write(function);

                                t_binWriter.Write(0);
                                t_binWriter.Write(0);

                                t_binWriter.Write(cpWwpn, 0, 8);
                                t_binWriter.Write(cpWwnn, 0, 8);

                                t_currBuffOffset += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CHIP_PORT;
                                t_currBuffLenMax -= SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CHIP_PORT;
                            }
                        }
                    }

                    // get port lun info - pString
                    // device's lun
                    if (deviceLunCnt > 0)
                    {
                        for (int dl = 0; dl < deviceLunCnt; dl++)
                        {
                            // A LUN line has the form "lun[<dl>]=" with these fields: 0 WWN, 1
                            // deviceId, 2 sector size, 3 capacity, 4 to 11 stdInq0 to stdInq7, 12
                            // inquiry text, and 13 to 16 up to four client ids.
                            string dlStep1 = "lun[" + dl + "]=";
                            string dlStep2 = "";
                            // The sector size defaults to 512 whenever its field is empty or the
                            // LUN line is missing; every other number defaults to 0.
                            uint deviceId = 0,
                                            secSize = (uint)(1 * 512),
                                            capacity = 0,
                                            stdInq0 = 0,
                                            stdInq1 = 0,
                                            stdInq2 = 0,
                                            stdInq3 = 0,
                                            stdInq4 = 0,
                                            stdInq5 = 0,
                                            stdInq6 = 0,
                                            stdInq7 = 0;
                            int devMaxLunClntLength = 36;
                            uint devLunClntListMax = 4;
                            // Four slots hold the client ids taken from fields 13 to 16.
                            uint[] lunClientIds = new uint[devLunClntListMax];
                            byte[] stdInqString = new byte[32];
                            byte[] deviceLunWwn = new byte[8];
                            uint tgtLunClntCnt = 0;

                            Array.Clear(deviceLunWwn, 0, 8);

                            // The inquiry text is pre-filled with spaces, so short text is
                            // space-padded: "DISK" becomes those four bytes followed by 28 spaces.
                            // Longer text is cut to 32 bytes.
                            for (int dlPos = 0; dlPos < 32; dlPos++)
                            {
                                stdInqString[dlPos] = (byte)' ';
                            }

                            string dlWwn = "";
                            cReader = File.OpenText(cFile);
                            while ((rStr = cReader.ReadLine()) != null)
                            {
                                if (rStr.Contains("!") || rStr.Contains("#") || rStr.Contains(";")) continue;
                                String rStr2 = rStr.Trim();

                                // As with ports, only the first line containing the key is used; a
                                // missing line writes the LUN with its defaults and a zero WWN.
                                if (rStr2.Contains(dlStep1))
                                {
                                    dlStep2 = rStr2.Substring(dlStep1.Length, rStr2.Length - dlStep1.Length);

                                    string[] dlStep3 = dlStep2.Split("]".ToCharArray());

                                    for (int dlAtt = 0; dlAtt < (dlStep3.Length - 1); dlAtt++)
                                    {
                                        string dlStep4 = dlStep3[dlAtt].TrimStart("[".ToCharArray());
                                        switch (dlAtt)
                                        {
                                            case 0:
                                                // An empty WWN field makes ssAdjustLunWwn fill the
                                                // array from the device and LUN indexes.
                                                if (dlStep4.Length > 0)
                                                    ssCovertSzWwnToByWwn(dlStep4, deviceLunWwn, 8);
                                                else
                                                    ssAdjustLunWwn(di, dl, deviceLunWwn);
                                                break;
                                            case 1:
                                                if (dlStep4.Length > 0)
                                                    deviceId = (uint)Convert.ToInt32(dlStep4);
                                                break;
                                            case 2:
                                                if (dlStep4.Length > 0)
                                                    secSize = (uint)Convert.ToInt32(dlStep4);
                                                break;
                                            case 3:
                                                if (dlStep4.Length > 0)
                                                    capacity = (uint)Convert.ToInt32(dlStep4);
                                                break;
                                            case 4:
                                                if (dlStep4.Length > 0)
                                                    stdInq0 = (uint)Convert.ToInt32(dlStep4);
                                                break;
                                            case 5:
                                                if (dlStep4.Length > 0)
                                                    stdInq1 = (uint)Convert.ToInt32(dlStep4);
                                                break;
                                            case 6:
                                                if (dlStep4.Length > 0)
                                                    stdInq2 = (uint)Convert.ToInt32(dlStep4);
                                                break;
                                            case 7:
                                                if (dlStep4.Length > 0)
                                                    stdInq3 = (uint)Convert.ToInt32(dlStep4);
                                                break;
                                            case 8:
                                                if (dlStep4.Length > 0)
                                                    stdInq4 = (uint)Convert.ToInt32(dlStep4);
                                                break;
                                            case 9:
                                                if (dlStep4.Length > 0)
                                                    stdInq5 = (uint)Convert.ToInt32(dlStep4);
                                                break;
                                            case 10:
                                                if (dlStep4.Length > 0)
                                                    stdInq6 = (uint)Convert.ToInt32(dlStep4);
                                                break;
                                            case 11:
                                                if (dlStep4.Length > 0)
                                                    stdInq7 = (uint)Convert.ToInt32(dlStep4);
                                                break;
                                            case 12:
                                                if (dlStep4.Length > 0)
                                                {
                                                    int t_nameLen = dlStep4.Length >= 32 ? 32 : dlStep4.Length;
                                                    Array.Copy(Encoding.ASCII.GetBytes(dlStep4), stdInqString, t_nameLen);
                                                }
                                                break;
                                            case 13:
                                            case 14:
                                            case 15:
                                            case 16:
                                                // Only non-empty client fields are stored, packed to
                                                // the front in order. For fields 13 to 16 of "",
                                                // "5", "", "9", the ids become [5, 9] and
                                                // tgtLunClntCnt becomes 2.
                                                if (dlStep4.Length > 0)
                                                {
                                                    lunClientIds[tgtLunClntCnt] = (uint)Convert.ToInt32(dlStep4);
                                                    tgtLunClntCnt += 1;
                                                }
                                                break;
                                            default:
                                                break;
                                        }
                                    }

                                    break;
                                }
                            }
                            cReader.Close();

                            ssConvertByWwnToSzWwn(deviceLunWwn, ref dlWwn, 8);
                            ssByteArrayToString(stdInqString, devMaxLunClntLength - 8);

                            // format
                            t_ms = new MemoryStream(byXmitBuffer, t_currBuffOffset, t_currBuffLenMax);
                            t_binWriter = new BinaryWriter(t_ms);
                            // The LUN record is thirteen uints, three Int32 zeros, 32 inquiry
                            // bytes and the 8-byte WWN: 104 bytes in total. tgtLunClntCnt tells
                            // the reader how many client entries follow.
                            t_binWriter.Write((uint)(dl));
                            t_binWriter.Write(deviceId);
                            t_binWriter.Write(secSize);
                            t_binWriter.Write(capacity);
                            t_binWriter.Write(stdInq0);
                            t_binWriter.Write(stdInq1);
                            t_binWriter.Write(stdInq2);
                            t_binWriter.Write(stdInq3);
                            t_binWriter.Write(stdInq4);
                            t_binWriter.Write(stdInq5);
                            t_binWriter.Write(stdInq6);
                            t_binWriter.Write(stdInq7);
                            t_binWriter.Write(tgtLunClntCnt);
                            t_binWriter.Write(0);
                            t_binWriter.Write(0);
                            t_binWriter.Write(0);
                            t_binWriter.Write(stdInqString, 0, 32);
                            t_binWriter.Write(deviceLunWwn, 0, 8);

                            t_currBuffOffset += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_LUN;
                            t_currBuffLenMax -= SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_LUN;

                            // Each client entry holds the entry index, the client id and two Int32
                            // zeros, written right after its LUN record.
                            for (int ti = 0; ti < tgtLunClntCnt; ti++)
                            {
                                t_ms = new MemoryStream(byXmitBuffer, t_currBuffOffset, t_currBuffLenMax);
                                t_binWriter = new BinaryWriter(t_ms);
                                t_binWriter.Write((uint)(ti));
                                t_binWriter.Write(lunClientIds[ti]);
                                t_binWriter.Write(0);
                                t_binWriter.Write(0);
                                t_currBuffOffset += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_LUN_ASS_CLIENT;
                                t_currBuffLenMax -= SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_LUN_ASS_CLIENT;
                            }
                        }

                    }

                    // get lun client - pString
                    if (deviceClientCnt > 0)
                    {
                        for (int dc = 0; dc < deviceClientCnt; dc++)
                        {
                            // A client line has the form "client[<dc>]=" with these fields: 0
                            // client index, 1 to 4 initiator WWNs, and 5 to 8 target WWNs.
                            string dcStep1 = "client[" + dc + "]=";
                            string dcStep2 = "";
                            uint deviceClientIndex = 0,
                                            initClientCnt = 0,
                                            tgtClientCnt = 0;

                            ArrayList initClientWwnList = new ArrayList();

                            ArrayList tgtClientWwnList = new ArrayList();

                            cReader = File.OpenText(cFile);
                            while ((rStr = cReader.ReadLine()) != null)
                            {
                                if (rStr.Contains("!") || rStr.Contains("#") || rStr.Contains(";")) continue;
                                String rStr2 = rStr.Trim();

                                // Unlike the port and LUN scans, there is no break here: every
                                // line containing the key is processed. Two "client[0]=" lines
                                // therefore add up their WWNs, the counts can exceed four, and
                                // deviceClientIndex takes the value from the last such line.
                                if (rStr2.Contains(dcStep1))
                                {
                                    dcStep2 = rStr2.Substring(dcStep1.Length, rStr2.Length - dcStep1.Length);

                                    string[] dcStep3 = dcStep2.Split("]".ToCharArray());

                                    for (int dcAtt = 0; dcAtt < (dcStep3.Length - 1); dcAtt++)
                                    {
                                        string dcStep4 = dcStep3[dcAtt].TrimStart("[".ToCharArray());
                                        switch (dcAtt)
                                        {
                                            case 0:
                                                if (dcStep4.Length > 0)
                                                    deviceClientIndex = (uint)Convert.ToInt32(dcStep4);
                                                break;
                                            case 1:
                                            case 2:
                                            case 3:
                                            case 4:
                                                if (dcStep4.Length > 0)
                                                {
                                                    // Each WWN gets its own 8-byte array, because the
                                                    // list stores references. Empty fields add nothing,
                                                    // so the counts equal the number of non-empty
                                                    // fields.
                                                    byte[] byC = new byte[8];
                                                    Array.Clear(byC, 0, 8);
                                                    ssCovertSzWwnToByWwn(dcStep4, byC, 8);
                                                    initClientWwnList.Add(byC);
                                                    initClientCnt += 1;
                                                }
                                                break;
                                            case 5:
                                            case 6:
                                            case 7:
                                            case 8:
                                                if (dcStep4.Length > 0)
                                                {
                                                    byte[] byC = new byte[8];
                                                    Array.Clear(byC, 0, 8);
                                                    ssCovertSzWwnToByWwn(dcStep4, byC, 8);
                                                    tgtClientWwnList.Add(byC);
                                                    tgtClientCnt += 1;
                                                }
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                            }
                            cReader.Close();

                            // tgt app client
                            t_ms = new MemoryStream(byXmitBuffer, t_currBuffOffset, t_currBuffLenMax);
                            t_binWriter = new BinaryWriter(t_ms);
                            // The client header is four uints and two Int32 zeros, 24 bytes in
                            // total. It is followed by initClientCnt initiator entries and then
                            // tgtClientCnt target entries.
                            t_binWriter.Write((uint)dc);
                            t_binWriter.Write(deviceClientIndex);
                            t_binWriter.Write(initClientCnt);
                            t_binWriter.Write(tgtClientCnt);
                            t_binWriter.Write(0);
                            t_binWriter.Write(0);
                            t_currBuffOffset += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CLIENT;
                            t_currBuffLenMax -= SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CLIENT;

                            for (int ic = 0; ic < initClientCnt; ic++)
                            {
                                t_ms = new MemoryStream(byXmitBuffer, t_currBuffOffset, t_currBuffLenMax);
                                t_binWriter = new BinaryWriter(t_ms);
                                byte[] byInitWwn = (byte[])initClientWwnList[ic];
                                t_binWriter.Write((uint)ic);
                                t_binWriter.Write((uint)0);
                                // Each WWN entry holds its index, a zero uint and the same 8-byte
                                // WWN written twice, 24 bytes in total.
                                t_binWriter.Write(byInitWwn, 0, 8);
                                t_binWriter.Write(byInitWwn, 0, 8);
                                t_currBuffOffset += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CLIENT_ASS_WWPN;
                                t_currBuffLenMax -= SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CLIENT_ASS_WWPN;
                            }

                            for (int tc = 0; tc < tgtClientCnt; tc++)
                            {
                                t_ms = new MemoryStream(byXmitBuffer, t_currBuffOffset, t_currBuffLenMax);
                                t_binWriter = new BinaryWriter(t_ms);
                                byte[] byTgtWwn = (byte[])tgtClientWwnList[tc];
                                t_binWriter.Write((uint)tc);
                                t_binWriter.Write((uint)0);
                                t_binWriter.Write(byTgtWwn, 0, 8);
                                t_binWriter.Write(byTgtWwn, 0, 8);
                                t_currBuffOffset += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CLIENT_ASS_WWPN;
                                t_currBuffLenMax -= SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_DEVICE_CLIENT_ASS_WWPN;
                            }
                        }
                    }
                }

                // get device cpu options
                for (int i = 0; i < cpuOpsDevice.Count; i++)
                {
                    // The device CPU option table is written in list order, so the written index i
                    // matches the deviceCpuIdx values resolved earlier. It is followed by the chip
                    // table.
                    SsMgmtConfigEngineDeviceCpuOpt t_deviceCpuOption = (SsMgmtConfigEngineDeviceCpuOpt)cpuOpsDevice[i];

                    t_ms = new MemoryStream(byXmitBuffer, t_currBuffOffset, t_currBuffLenMax);
                    t_binWriter = new BinaryWriter(t_ms);
                    t_binWriter.Write((uint)(i));
                    t_binWriter.Write(t_deviceCpuOption.m_cpuClock);
                    t_binWriter.Write(t_deviceCpuOption.m_cpuNumCores);
                    // m_cpuCycleInstr is not set by the parsing above, so it is written as the
                    // record object holds it.
                    t_binWriter.Write(t_deviceCpuOption.m_cpuCycleInstr);
                    t_binWriter.Write(t_deviceCpuOption.m_cache);
                    t_binWriter.Write(t_deviceCpuOption.m_fsb);
                    t_binWriter.Write(t_deviceCpuOption.m_drvTgtAccReq);
                    t_binWriter.Write(t_deviceCpuOption.m_drvTgtHdlReq);
                    t_binWriter.Write(t_deviceCpuOption.m_drvTgtHdlDoReq);
                    t_binWriter.Write(t_deviceCpuOption.m_scsiTgtHdlOne);
                    t_binWriter.Write(t_deviceCpuOption.m_scsiTgtRspOne);
                    t_binWriter.Write(t_deviceCpuOption.m_drvTgtRspReq);
                    t_binWriter.Write(t_deviceCpuOption.m_drvTgtAccRsp);
                    t_binWriter.Write((uint)0);
                    t_binWriter.Write((uint)0);
                    t_binWriter.Write((uint)0);
                    // Each option record is sixteen uints, then the 32-byte name and the 128-byte
                    // description: 224 bytes in total.
                    t_binWriter.Write(t_deviceCpuOption.m_byOptName, 0, 32);
                    t_binWriter.Write(t_deviceCpuOption.m_byCpuDescr, 0, 128);
                    t_currBuffOffset += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_DEVICE_CPUOPT;
                    t_currBuffLenMax -= SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_DEVICE_CPUOPT;
                }

                // get chip cpu options
                for (int i = 0; i < cpuOpsChip.Count; i++)
                {
                    // The chip table uses the same layout but comes from the second pass, so its
                    // index i matches the chipCpuIdx values.
                    SsMgmtConfigEngineDeviceCpuOpt t_chipCpuOption = (SsMgmtConfigEngineDeviceCpuOpt)cpuOpsChip[i];

                    t_ms = new MemoryStream(byXmitBuffer, t_currBuffOffset, t_currBuffLenMax);
                    t_binWriter = new BinaryWriter(t_ms);
                    t_binWriter.Write((uint)(i));
                    t_binWriter.Write(t_chipCpuOption.m_cpuClock);
                    t_binWriter.Write(t_chipCpuOption.m_cpuNumCores);
                    t_binWriter.Write(t_chipCpuOption.m_cpuCycleInstr);
                    t_binWriter.Write(t_chipCpuOption.m_cache);
                    t_binWriter.Write(t_chipCpuOption.m_fsb);
                    t_binWriter.Write(t_chipCpuOption.m_drvTgtAccReq);
                    t_binWriter.Write(t_chipCpuOption.m_drvTgtHdlReq);
                    t_binWriter.Write(t_chipCpuOption.m_drvTgtHdlDoReq);
                    t_binWriter.Write(t_chipCpuOption.m_scsiTgtHdlOne);
                    t_binWriter.Write(t_chipCpuOption.m_scsiTgtRspOne);
                    t_binWriter.Write(t_chipCpuOption.m_drvTgtRspReq);
                    t_binWriter.Write(t_chipCpuOption.m_drvTgtAccRsp);
                    t_binWriter.Write((uint)0);
                    t_binWriter.Write((uint)0);
                    t_binWriter.Write((uint)0);
                    t_binWriter.Write(t_chipCpuOption.m_byOptName, 0, 32);
                    t_binWriter.Write(t_chipCpuOption.m_byCpuDescr, 0, 128);
                    t_currBuffOffset += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_DEVICE_CPUOPT;
                    t_currBuffLenMax -= SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_DEVICE_CPUOPT;
                }
                // The result is the sum of the size constants stepped over. For example, one
                // device with no chips, LUNs or clients, plus one option in each list, gives the
                // header size, plus the one-device size, plus twice the CPU option size.
                xmitLen = (int)t_currBuffOffset - currBuffOffset;
                return xmitLen;
            }
            catch (System.Exception ex)
            {
                // Every failure lands here, including a missing file, a bad number, a full buffer
                // or the validation throw. The message is prefixed with the method name and passed
                // to m_catchError, then a new message-less exception is thrown, so callers must
                // read statusCode for the details. Bytes already written stay in the buffer.
                string errStr = mName + ex.Message;
                statusCode.m_catchError(errStr);
                throw new System.Exception();
            }
        }
    }
}
