/*
 * Builds the fabric configuration block in a caller-supplied transmit buffer from text config
 * files under engineDir\etc. It reads switch_cnt from general.conf, then repeatedly rescans each
 * switch_N.conf, once for the switch fields, once per linecard port, once per zone set, once per
 * zone and once per zone member. Records are written in depth-first order: a fabric header, then
 * for each switch its record, its linecards each followed by their ports, then its zone sets each
 * followed by their zones and those zones' members. It returns the bytes consumed, summed from
 * SsMgmtConst record sizes. Any failure is logged, recorded in statusCode and rethrown as a new
 * bare Exception.
 */
using System;
using System.IO;    // Need to support "Stream"
using System.Windows.Forms;
using System.Reflection; // Need for method/class name
using System.Text;

namespace SsMgmtAgentNamespace
{
    public partial class SsMgmtAgent : Form
    {
        //
        // READ IN FABRIC DATA ITEMS FROM CONFIG FILE 
        //
        private int ssGetFabricConfData(Byte[] byXmitBuffer, Int32 currBuffOffset, Int32 currBuffLenMax,
            String engineDir, ref SsStatusMessage statusCode)
        {
            // Prefix for every log and status message from this routine, so errors show where they
            // arose.
            String routineName = MethodBase.GetCurrentMethod().Name + ": ";
            // These flags tell the catch block whether a reader still needs closing; each is
            // cleared right after its Close so the catch never closes a reader twice.
            Boolean GenConfFileOpen = false;
            Boolean SwiConfFileOpen = false;
            // A single reader variable is reused for every pass over a switch file, so the catch
            // block can only close the most recently opened one.
            System.IO.StreamReader genConfFilePntr = null;
            System.IO.StreamReader swiConfFilePntr = null;
            // Path is set only for the first scan of each switch file; the later scans open the
            // same file name through file_path, so the name logged by the catch block still
            // matches.
            String Path = "";
            String filePath = "";
            // Byte count returned to the caller; it only reaches the return statement when every
            // switch has been written, because the catch block always rethrows.
            Int32 istat = 0;
            String confDir;
            // Stays 0 when general.conf has no switch_cnt line; then only the fabric header is
            // written and the result is the header size.
            Int32 switchCnt = 0;

            try
            {
                istat = 0;
                // Paths are built with backslash separators, so the etc directory is looked up
                // Windows-style beneath engineDir.
                confDir = engineDir + @"\etc";

                // read in the raw fabric config file
                // GET THE SWITCH COUNT
                // "switch_cnt=" 
                switchCnt = 0;
                filePath = confDir + @"\general.conf";
                // File.OpenText throws if general.conf is missing, and control goes straight to
                // the catch block with GenConfFileOpen still false.
                genConfFilePntr = File.OpenText(filePath);
                GenConfFileOpen = true;
                String lineInConfFile = null;
                String swiCntText = "switch_cnt=";
                // Stops at the first line holding the key; any later switch_cnt lines are ignored.
                while ((lineInConfFile = genConfFilePntr.ReadLine()) != null)
                {
                    String lineToParse = lineInConfFile.Trim();
                    // The value is cut starting at the key's length, so the trimmed line is
                    // expected to begin with the key: "switch_cnt=4" gives Substring(11, 1) = "4",
                    // so switchCnt is 4.
                    if (lineToParse.Contains(swiCntText))
                    {
                        String sw_cnt_text = lineToParse.Substring(swiCntText.Length,
                            lineToParse.Length - swiCntText.Length);
                        // Convert.ToInt32 throws FormatException for an empty or non-numeric value
                        // such as "switch_cnt=" or "switch_cnt=four", ending the whole routine
                        // through the catch block.
                        switchCnt = Convert.ToInt32(sw_cnt_text);
                        ssLoggingMessages("Switch Count = " + switchCnt, 0);
                        break;
                    }
                }
                // Close the file to clean things up
                genConfFilePntr.Close();
                GenConfFileOpen = false;

                // Switch Parameters
                String switIndexText = "switch_index=";
                // Keys looked for in each switch_N.conf; they are tested against every non-comment
                // trimmed line in the order of the if-else chain below.
                String switNameText = "switch_name=";
                String switDatactrText = "switch_datactr=";
                String switCpuName = "switch_cpu=";
                String switCpuCntName = "switch_cpu_cnt=";
                String switWwnText = "wwn=";
                String domainText = "domain=";
                String ratovText = "r_a_tov=";
                String edtovText = "e_d_tov=";
                String lcCpuText = "linecard_cpu=";
                String lcCpuCntText = "linecard_cpu_cnt=";
                String lcCntText = "linecard_cnt=";
                String lcPortCntText = "linecard_port_cnt=";
                String zsCntText = "zone_set_cnt=";
                String actvZnCfgText = "active_zone_set=";

                // Running cursor and remaining space in byXmitBuffer. Every record is written at
                // BufferOffset, then both values move by the record's SsMgmtConst size rather than
                // by the bytes the writer actually produced.
                Int32 BufferOffset = currBuffOffset;
                Int32 BufferLen = currBuffLenMax;

                // Write the switch count in the buffer
                var myStreamW = new MemoryStream(byXmitBuffer, BufferOffset, BufferLen);
                // The MemoryStream wraps a slice of the caller's array, so writes land directly in
                // byXmitBuffer; a stream built on a fixed array cannot grow, so writing past
                // BufferLen throws NotSupportedException. BinaryWriter stores each UInt32
                // little-endian.
                var myBWwriteToStream = new BinaryWriter(myStreamW);
                // Fabric header: the switch count followed by three zero words, 16 bytes written.
                myBWwriteToStream.Write((UInt32)switchCnt);
                myBWwriteToStream.Write((UInt32)0);
                myBWwriteToStream.Write((UInt32)0);
                myBWwriteToStream.Write((UInt32)0);

                // The header constant, not the writer's position, decides where the first switch
                // record begins.
                BufferOffset += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_FABRIC_PROP_HEADER;
                BufferLen -= SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_FABRIC_PROP_HEADER;

                // Switch files are named by loop position, not by any switch_index value:
                // switchCnt = 2 reads switch_0.conf and then switch_1.conf.
                for (Int32 swIdx = 0; swIdx < switchCnt; swIdx++)
                {
                    // LOOP THROUGH EACH SWITCH IN THE FABRIC
                    // INITIALIZE VARIABLES
                    UInt32 switchIndex = 0;
                    // Text fields are kept as fixed 32-byte arrays because they are copied into
                    // the record at a fixed width.
                    Byte[] switchName = new Byte[32];
                    Byte[] switchDatactr = new Byte[32];
                    Byte[] switchCpuType = new Byte[32];
                    UInt32 switchCpuIndex = 0;
                    UInt32 switchCpuCnt = 0;
                    Byte[] lineCardCpuType = new Byte[32];
                    UInt32 lineCardCpuIndex = 0;
                    UInt32 lineCardCpuCnt = 0;
                    UInt32 lineCardCnt = 0;
                    UInt32 lineCardPortCnt = 0;
                    // The WWN is held two ways: 8 raw bytes for the record and a 23-character text
                    // form, which is 8 two-digit hex bytes plus 7 colons.
                    Byte[] switchWwnByte = new Byte[8];
                    String switchWwnText = "00:00:00:00:00:00:00:00";
                    Array.Clear(switchWwnByte, 0, 8);
                    Byte[] switchWwnTextByteArray = new Byte[23];
                    // Seeds the text form with the all-zero WWN so the array is filled even when
                    // no wwn line is found.
                    Array.Copy(Encoding.ASCII.GetBytes(switchWwnText), switchWwnTextByteArray, 23);

                    // All numeric fields start at 0. Any of lineCardCnt, lineCardPortCnt, domain,
                    // r_a_tov or e_d_tov still 0 after the scan fails validation below, so those
                    // keys are effectively required.
                    UInt32 switchDomain = 0;
                    UInt32 ratov = 0;
                    UInt32 edtov = 0;
                    UInt32 LclZoneSetCnt = 0;
                    UInt32 LclActvZoneSetCfgIdx = 0;

                    // INITIALIZE THE LOCAL STRINGS
                    String lclSwWwn = "";
                    // lclMsgOverall is reset before the check that follows each port record is
                    // written.
                    String lclMsgOverall = "";
                    String file_path = "";

                    // SET THE PATH TO THE SWITCH CONF FILE
                    file_path = confDir + @"\switch_" + swIdx + ".conf";

                    // OPEN THE SWITCH CONF FILE
                    Path = file_path;
                    // First of several full passes over this switch's file; this pass collects
                    // only the switch-level keys.
                    swiConfFilePntr = File.OpenText(Path);
                    SwiConfFileOpen = true;

                    // SCAN EACH LINE IN THE SWITCH CONF FILE TO LOAD DATA INTO LOCAL VARIABLES 
                    while ((lineInConfFile = swiConfFilePntr.ReadLine()) != null)
                    {
                        // A line containing '!', '#' or ';' anywhere is skipped entirely, not just
                        // from that character on, so a value such as "switch_name=a;b" is never
                        // read.
                        if (!lineInConfFile.Contains("!") && !lineInConfFile.Contains("#") && !lineInConfFile.Contains(";"))
                        {
                            String lineToParse = lineInConfFile.Trim();
                            // The helpers store the value through ref or into the supplied array.
                            // The first helper that reports a match claims the line, which is why
                            // every branch body is empty.
                            if (ssParseIntegerItem(lineToParse, switIndexText, ref switchIndex) == true)
                            {
                            }
                            else if (ssParseStringItem(lineToParse, switNameText, switchName, 32) == true)
                            {
                            }
                            else if (ssParseStringItem(lineToParse, switDatactrText, switchDatactr, 32) == true)
                            {
                            }
                            else if (ssParseStringItem(lineToParse, switCpuName, switchCpuType, 32) == true)
                            {
                            }
                            else if (ssParseIntegerItem(lineToParse, switCpuCntName, ref switchCpuCnt) == true)
                            {
                            }
                            else if (ssParseStringItem(lineToParse, lcCpuText, lineCardCpuType, 32) == true)
                            {
                            }
                            else if (ssParseIntegerItem(lineToParse, lcCpuCntText, ref lineCardCpuCnt) == true)
                            {
                            }
                            else if (ssParseIntegerItem(lineToParse, lcCntText, ref lineCardCnt) == true)
                            {
                            }
                            else if (ssParseIntegerItem(lineToParse, lcPortCntText, ref lineCardPortCnt) == true)
                            {
                            }
                            else if (ssParseStringItem(lineToParse, switWwnText, switchWwnTextByteArray, 23) == true)
                            {
                                // The text WWN is used only when its value is exactly 23
                                // characters: "wwn=" plus "10:00:00:00:00:00:00:01" is 4 + 23 =
                                // 27. Any other length takes the else path.
                                if (lineToParse.Length == (switWwnText.Length + 23))
                                {
                                    lclSwWwn = ssByteArrayToString(switchWwnTextByteArray, 23);
                                    ssCovertSzWwnToByWwn(lclSwWwn, switchWwnByte, 8);
                                }
                                else
                                {
                                    // The fallback WWN is built from switchIndex as parsed so far,
                                    // so it reflects switch_index only if that line comes before
                                    // the wwn line in the file.
                                    ssAdjustSwitchWwn((Int32)switchIndex, switchWwnByte);
                                    ssConvertByWwnToSzWwn(switchWwnByte, ref lclSwWwn, 8);
                                }
                            }
                            else if (ssParseIntegerItem(lineToParse, domainText, ref switchDomain) == true)
                            {
                            }
                            else if (ssParseIntegerItem(lineToParse, ratovText, ref ratov) == true)
                            {
                            }
                            else if (ssParseIntegerItem(lineToParse, edtovText, ref edtov) == true)
                            {
                            }
                            else if (ssParseIntegerItem(lineToParse, zsCntText, ref LclZoneSetCnt) == true)
                            {
                            }
                            else if (ssParseIntegerItem(lineToParse, actvZnCfgText, ref LclActvZoneSetCfgIdx) == true)
                            {
                            }
                            else
                            {
                            }
                        } // End if not comment
                    } // End while not end of file
                    // Closed before validation so a throw from the checks leaves no reader open.
                    swiConfFilePntr.Close();
                    SwiConfFileOpen = false;

                    // VERIFY THE INTEGER PARAMETERS
                    String lclErrorMsg = "";
                    // Each failing check overwrites lclErrorMsg, so only the last failure in this
                    // order is reported: with domain=0 and r_a_tov=0 the message names ratov.
                    if (switchIndex < 0)
                        lclErrorMsg = routineName + "Invalid switchIndex " + switchIndex;
                    if (switchCpuIndex < 0)
                        lclErrorMsg = routineName + "Invalid switchCpuIndex " + switchCpuIndex;
                    if (lineCardCpuIndex < 0)
                        lclErrorMsg = routineName + "Invalid lineCardCpuIndex " + lineCardCpuIndex;
                    if (lineCardCnt <= 0)
                        lclErrorMsg = routineName + "Invalid lineCardCnt " + lineCardCnt;
                    if (lineCardPortCnt <= 0)
                        lclErrorMsg = routineName + "Invalid lineCardPortCnt " + lineCardPortCnt;
                    // The domain must be 1 through 239 inclusive; 0 and 240 are both rejected.
                    if ((switchDomain <= 0) || (switchDomain > 239))
                        lclErrorMsg = routineName + "Invalid domain " + switchDomain;
                    if (ratov <= 0)
                        lclErrorMsg = routineName + "Invalid ratov " + ratov;
                    if (edtov <= 0)
                        lclErrorMsg = routineName + "Invalid edtov " + edtov;
                    if (lclErrorMsg != "")
                    {
                        // The detailed reason goes into statusCode's explain code here. The catch
                        // block then adds its own catch-error entry before rethrowing.
                        ssLoggingMessages(lclErrorMsg, 0);
                        statusCode.m_setExplainCode(lclErrorMsg);
                        throw new System.Exception();
                    }
                    // WRITE OUT THIS SWITCH AND ITS LINECARDS
                    // WRITE OUT THE SWITCH
                    myStreamW = new MemoryStream(byXmitBuffer, BufferOffset, BufferLen);
                    // Switch record: twelve UInt32 fields, four zero words, the 8-byte WWN, then
                    // the switch CPU type, linecard CPU type and switch name at 32 bytes each, 168
                    // bytes written. switchCpuIndex and lineCardCpuIndex are written as
                    // initialized, since nothing in the scan assigns them.
                    myBWwriteToStream = new BinaryWriter(myStreamW);
                    myBWwriteToStream.Write(switchIndex);
                    myBWwriteToStream.Write(lineCardCnt);
                    myBWwriteToStream.Write(lineCardPortCnt);
                    myBWwriteToStream.Write(switchCpuIndex);
                    myBWwriteToStream.Write(lineCardCpuIndex);
                    myBWwriteToStream.Write(switchCpuCnt);
                    myBWwriteToStream.Write(lineCardCpuCnt);
                    myBWwriteToStream.Write(LclZoneSetCnt);
                    myBWwriteToStream.Write(LclActvZoneSetCfgIdx);
                    myBWwriteToStream.Write(switchDomain);
                    myBWwriteToStream.Write(ratov);
                    myBWwriteToStream.Write(edtov);
                    myBWwriteToStream.Write((UInt32)0x00000000);
                    myBWwriteToStream.Write((UInt32)0x00000000);
                    myBWwriteToStream.Write((UInt32)0x00000000);
                    myBWwriteToStream.Write((UInt32)0x00000000);
                    myBWwriteToStream.Write(switchWwnByte, 0, 8);
                    myBWwriteToStream.Write(switchCpuType, 0, 32);
                    myBWwriteToStream.Write(lineCardCpuType, 0, 32);
                    myBWwriteToStream.Write(switchName, 0, 32);
                    // The next record starts at the switch-size constant past this one, whatever
                    // the writer produced.
                    BufferOffset += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH;
                    BufferLen -= SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH;

                    // Each switch record is followed directly by its linecard records, and each
                    // linecard record by its port records.
                    if (lineCardCnt > 0)
                    {
                        for (Int32 lcIdx = 0; lcIdx < lineCardCnt; lcIdx++)
                        {
                            // WRITE OUT ALL THE LINECARDS FOR THIS SWITCH
                            myStreamW = new MemoryStream(byXmitBuffer, BufferOffset, BufferLen);
                            myBWwriteToStream = new BinaryWriter(myStreamW);
                            // Linecard record: its index and port count, 8 bytes. Every linecard
                            // on a switch gets the same port count taken from linecard_port_cnt.
                            myBWwriteToStream.Write((UInt32)lcIdx);
                            myBWwriteToStream.Write(lineCardPortCnt);  // ports on that LC
                            BufferOffset += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_LINECARD;
                            BufferLen -= SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_LINECARD;

                            // WRITE OUT ALL THE PORTS FOR THIS LINECARD
                            for (Int32 lcPortIdx = 0; lcPortIdx < lineCardPortCnt; lcPortIdx++)
                            {
                                // The switch file is reopened and scanned once per port, so 4
                                // linecards of 16 ports mean 64 more full reads of the same file.
                                file_path = confDir + @"\switch_" + swIdx + ".conf"; // path
                                // For lcIdx = 1 and lcPortIdx = 3 the key is
                                // "linecard[1].port[3]="; the closing brackets keep index 1 from
                                // matching a line for index 11.
                                String lcPortText = "linecard[" + lcIdx + "].port[" + lcPortIdx + "]=";
                                String lclValue = "";
                                Byte[] lineCardPortWwnByte = new Byte[8];
                                Byte[] lineCardPortConWwnByte = new Byte[8];
                                UInt32 portType = 0;
                                UInt32 portState = 0;
                                UInt32 operStatus = 0;
                                UInt32 transmitterType = 0;
                                UInt32 bb_credit_pool_size = 0;
                                UInt32 cur_bb_credit = 0;
                                UInt32 altBbCredit = 0;
                                UInt32 port_class_config = 0;
                                UInt32 port_speed = 0;

                                // Both port WWNs stay all zero unless the port line supplies them.
                                // If no line for this port exists at all, not even the derived WWN
                                // below is applied.
                                Array.Clear(lineCardPortWwnByte, 0, 8);
                                Array.Clear(lineCardPortConWwnByte, 0, 8);

                                // INITIALIZE THE LOCAL STRINGS
                                String lclPortWwn = "";
                                String lclPortWwnCon = "";

                                // SCAN EACH LINE IN THE SWITCH CONF FILE TO LOAD DATA INTO LOCAL VARIABLES 
                                swiConfFilePntr = File.OpenText(file_path);
                                // The flag is set again so the catch block closes this reader if
                                // parsing the port line throws.
                                SwiConfFileOpen = true;
                                while ((lineInConfFile = swiConfFilePntr.ReadLine()) != null)
                                {
                                    if (!lineInConfFile.Contains("!") && !lineInConfFile.Contains("#") && !lineInConfFile.Contains(";"))
                                    {
                                        String lineToParse = lineInConfFile.Trim();
                                        // A plain substring test, so the key may also match with
                                        // text in front of it; the value is still cut at the key's
                                        // length from the start.
                                        if (lineToParse.Contains(lcPortText))
                                        {
                                            // Only the first matching line is used; the break
                                            // after the field loop ends the scan.
                                            lclValue = lineToParse.Substring(lcPortText.Length,
                                            lineToParse.Length - lcPortText.Length);
                                            // The value is a run of bracketed fields.
                                            // "[10:00:00:00:00:00:00:01][][2][1]" splits on ']'
                                            // into five pieces, the last one empty, so four fields
                                            // are handled: the WWN, an empty connected WWN left at
                                            // zero, portType 2 and portState 1.
                                            String[] split_values = lclValue.Split("]".ToCharArray());
                                            for (Int32 ii = 0; ii < (split_values.Length - 1); ii++)
                                            {
                                                // TrimStart removes only the leading '['; anything
                                                // else before a field stays and reaches the
                                                // converters.
                                                String lcl_value = split_values[ii].TrimStart("[".ToCharArray());
                                                switch (ii)
                                                {
                                                    case 0:
                                                        // An empty first field, as in "[][...", gives a port
                                                        // WWN derived from the switch, linecard and port
                                                        // indices instead of the zero default.
                                                        if (lcl_value.Length > 0)
                                                        { ssCovertSzWwnToByWwn(lcl_value, lineCardPortWwnByte, 8); }
                                                        else
                                                        { ssAdjustSwitchPortWwn(swIdx, lcIdx, lcPortIdx, lineCardPortWwnByte); }
                                                        break;
                                                    case 1:
                                                        // An empty second field leaves the connected WWN at
                                                        // all zeros; no derived value is applied here.
                                                        if (lcl_value.Length > 0)
                                                        { ssCovertSzWwnToByWwn(lcl_value, lineCardPortConWwnByte, 8); }
                                                        break;
                                                    case 2:
                                                        // Values parse as signed and are then cast, so in
                                                        // the default unchecked context "-1" becomes
                                                        // 4294967295; non-numeric text throws
                                                        // FormatException. Fields after the eleventh fall to
                                                        // the default case and are ignored.
                                                        if (lcl_value.Length > 0)
                                                        { portType = (UInt32)(Convert.ToInt32(lcl_value)); }
                                                        break;
                                                    case 3:
                                                        if (lcl_value.Length > 0)
                                                        { portState = (UInt32)(Convert.ToInt32(lcl_value)); }
                                                        break;
                                                    case 4:
                                                        if (lcl_value.Length > 0)
                                                        { operStatus = (UInt32)(Convert.ToInt32(lcl_value)); }
                                                        break;
                                                    case 5:
                                                        if (lcl_value.Length > 0)
                                                        { transmitterType = (UInt32)(Convert.ToInt32(lcl_value)); }
                                                        break;
                                                    case 6:
                                                        if (lcl_value.Length > 0)
                                                        { bb_credit_pool_size = (UInt32)(Convert.ToInt32(lcl_value)); }
                                                        break;
                                                    case 7:
                                                        if (lcl_value.Length > 0)
                                                        { cur_bb_credit = (UInt32)(Convert.ToInt32(lcl_value)); }
                                                        break;
                                                    case 8:
                                                        if (lcl_value.Length > 0)
                                                        { altBbCredit = (UInt32)(Convert.ToInt32(lcl_value)); }
                                                        break;
                                                    case 9:
                                                        if (lcl_value.Length > 0)
                                                        { port_class_config = (UInt32)(Convert.ToInt32(lcl_value)); }
                                                        break;
                                                    case 10:
                                                        if (lcl_value.Length > 0)
                                                        { port_speed = (UInt32)(Convert.ToInt32(lcl_value)); }
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }  // End for each split field
                                            break;
                                        } // End if found line with correct switch info
                                    } // End if not a comment
                                } // End while not end of file
                                // The file is closed even when no line matched, leaving every port
                                // field at its default.
                                swiConfFilePntr.Close();
                                SwiConfFileOpen = false;
                                ssConvertByWwnToSzWwn(lineCardPortWwnByte, ref lclPortWwn, 8);
                                ssConvertByWwnToSzWwn(lineCardPortConWwnByte, ref lclPortWwnCon, 8);

                                // WRITE OUT THE LINECARD PORT DATA
                                myStreamW = new MemoryStream(byXmitBuffer, BufferOffset, BufferLen);
                                // Port record: ten UInt32 fields, two reserved words, then the
                                // port WWN and connected WWN at 8 bytes each, 64 bytes written.
                                myBWwriteToStream = new BinaryWriter(myStreamW);
                                myBWwriteToStream.Write((UInt32)lcPortIdx);
                                myBWwriteToStream.Write(portType);
                                myBWwriteToStream.Write(portState);
                                myBWwriteToStream.Write(operStatus);
                                myBWwriteToStream.Write(transmitterType);
                                myBWwriteToStream.Write(bb_credit_pool_size);
                                myBWwriteToStream.Write(cur_bb_credit);
                                myBWwriteToStream.Write(altBbCredit);
                                myBWwriteToStream.Write(port_class_config);
                                myBWwriteToStream.Write(port_speed);
                                myBWwriteToStream.Write((UInt32)0x00000000); // reserved
                                myBWwriteToStream.Write((UInt32)0x00000000); // reserved
                                myBWwriteToStream.Write(lineCardPortWwnByte, 0, 8);
                                myBWwriteToStream.Write(lineCardPortConWwnByte, 0, 8);
                                // Advances by the port-record constant so the next port, linecard
                                // or zone set record follows this one.
                                BufferOffset += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_LINECARD_PORT;
                                BufferLen -= SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_LINECARD_PORT;

                                // CHECK FOR ERRORS
                                lclMsgOverall = "";
                                if (lclErrorMsg != "")
                                {
                                    ssLoggingMessages(lclMsgOverall, 0);
                                    statusCode.m_setExplainCode(lclMsgOverall);
                                    throw new System.Exception();
                                }
                            } // END FOR EACH LINECARD PORT: READ PORT DATA FROM CONF FILE; WRITE TO BUFFER
                        } // END FOR EACH LINECARD
                    }

                    ///////////////////////////////////////////////                      
                    // LOOP THROUGH SW ZONE SETS
                    if (LclZoneSetCnt > 0)
                    {
                        // Zone set records come after all of this switch's linecard and port
                        // records; each zone set is followed by its zones, and each zone by its
                        // members.
                        for (Int32 zsIdx = 0; zsIdx < LclZoneSetCnt; zsIdx++)
                        {
                            file_path = confDir + @"\switch_" + swIdx + ".conf"; // path
                            // For zsIdx = 0 the keys are "zs[0].name=" and "zs[0].zone_cnt=".
                            String zsNameText = "zs[" + zsIdx + "].name=";
                            String zsZoneCntText = "zs[" + zsIdx + "].zone_cnt=";
                            // A zone set with no name line in the file is written with a 32-byte
                            // all-zero name.
                            Byte[] localZoneSetName = new Byte[32];
                            UInt32 LocalZoneCnt = 0;

                            // SCAN EACH LINE IN THE SWITCH CONF FILE TO LOAD DATA INTO LOCAL VARIABLES 
                            swiConfFilePntr = File.OpenText(file_path);
                            SwiConfFileOpen = true;
                            while ((lineInConfFile = swiConfFilePntr.ReadLine()) != null)
                            {
                                if (!lineInConfFile.Contains("!") && !lineInConfFile.Contains("#") && !lineInConfFile.Contains(";"))
                                {
                                    String lineToParse = lineInConfFile.Trim();
                                    if (ssParseStringItem(lineToParse, zsNameText, localZoneSetName, 32) == true)
                                    {
                                    }
                                    else if (ssParseIntegerItem(lineToParse, zsZoneCntText, ref LocalZoneCnt) == true)
                                    {
                                    }
                                    else
                                    {
                                    }
                                }
                            }
                            swiConfFilePntr.Close();
                            SwiConfFileOpen = false;

                            // WRITE OUT THE ZONE SET DATA 
                            myStreamW = new MemoryStream(byXmitBuffer, BufferOffset, BufferLen);
                            myBWwriteToStream = new BinaryWriter(myStreamW);
                            // Zone set record: index, zone count, two reserved words and the
                            // 32-byte name, 48 bytes written.
                            myBWwriteToStream.Write((UInt32)zsIdx);
                            myBWwriteToStream.Write(LocalZoneCnt);
                            myBWwriteToStream.Write((UInt32)0x00000000);   // RESERVED
                            myBWwriteToStream.Write((UInt32)0x00000000);   // RESERVED
                            myBWwriteToStream.Write(localZoneSetName, 0, 32);
                            BufferOffset += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_ZONE_SET;
                            BufferLen -= SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_ZONE_SET;

                            // A zone_cnt of 0 or a missing zone_cnt line leaves the zone set with
                            // no zone records after it.
                            if (LocalZoneCnt > 0)
                            {
                                for (Int32 zoneIdx = 0; zoneIdx < LocalZoneCnt; zoneIdx++)
                                {
                                    // LOOP THROUGH ZONES
                                    file_path = confDir + @"\switch_" + swIdx + ".conf"; // path
                                    // For zsIdx = 0 and zoneIdx = 2 the keys are
                                    // "zs[0].zone[2].name=" and "zs[0].zone[2].member_cnt=".
                                    String zoneNameText = "zs[" + zsIdx + "].zone[" + zoneIdx + "].name=";
                                    String zoneMemberCntText = "zs[" + zsIdx + "].zone[" + zoneIdx + "].member_cnt=";
                                    // Zone names get 64 bytes, twice the width of switch and zone
                                    // set names.
                                    Byte[] localZoneName = new Byte[64];
                                    UInt32 LocalMemberCnt = 0;

                                    // SCAN EACH LINE IN THE SWITCH CONF FILE TO LOAD DATA INTO LOCAL VARIABLES 
                                    swiConfFilePntr = File.OpenText(file_path);
                                    SwiConfFileOpen = true;
                                    while ((lineInConfFile = swiConfFilePntr.ReadLine()) != null)
                                    {
                                        if (!lineInConfFile.Contains("!") && !lineInConfFile.Contains("#") && !lineInConfFile.Contains(";"))
                                        {
                                            String lineToParse = lineInConfFile.Trim();
                                            if (ssParseStringItem(lineToParse, zoneNameText, localZoneName, 64) == true)
                                            {
                                            }
                                            else if (ssParseIntegerItem(lineToParse, zoneMemberCntText, ref LocalMemberCnt) == true)
                                            {
                                            }
                                            else
                                            { }
                                        }
                                    }
                                    swiConfFilePntr.Close();
                                    SwiConfFileOpen = false;

                                    // WRITE OUT THE ZONE DATA           
                                    myStreamW = new MemoryStream(byXmitBuffer, BufferOffset, BufferLen);
                                    myBWwriteToStream = new BinaryWriter(myStreamW);
                                    // Zone record: index, member count, two reserved words and the
                                    // 64-byte name, 80 bytes written.
                                    myBWwriteToStream.Write((UInt32)zoneIdx);
                                    myBWwriteToStream.Write(LocalMemberCnt);
                                    myBWwriteToStream.Write((UInt32)0x00000000); // RESERVED
                                    myBWwriteToStream.Write((UInt32)0x00000000); // RESERVED
                                    myBWwriteToStream.Write(localZoneName, 0, 64);
                                    BufferOffset += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_ZONE;
                                    BufferLen -= SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_ZONE;

                                    if (LocalMemberCnt > 0)
                                    {
                                        // Each member costs one more full read of the switch file,
                                        // looking for its own key.
                                        for (Int32 memberIdx = 0; memberIdx < LocalMemberCnt; memberIdx++)
                                        {
                                            // LOOP THROUGH MEMBERS
                                            file_path = confDir + @"\switch_" + swIdx + ".conf"; // path
                                            // For zsIdx = 0, zoneIdx = 2 and memberIdx = 5 the key
                                            // is "zs[0].zone[2].member[5]=".
                                            String zoneMemberText = "zs[" + zsIdx + "].zone[" + zoneIdx + "].member[" + memberIdx + "]=";
                                            // 23 bytes fit the full text WWN; a port ID uses only
                                            // the first 6.
                                            Byte[] localMemberName = new Byte[23];
                                            Byte[] localMemberWwnByte = new Byte[8];
                                            Array.Clear(switchWwnByte, 0, 8);
                                            Array.Clear(localMemberName, 0, 23);

                                            UInt32 LocalMemberPortId = 0;
                                            String lcl_member_wwn = "";
                                            String lcl_alpha_port_id = "";
                                            // memberType 0 means no member line was found or its
                                            // value length matched neither form; the member is
                                            // still written, with a zero port ID and a zero WWN.
                                            Int32 memberType = 0;

                                            // SCAN EACH LINE IN THE SWITCH CONF FILE TO LOAD DATA INTO LOCAL VARIABLES 
                                            swiConfFilePntr = File.OpenText(file_path);
                                            SwiConfFileOpen = true;
                                            while ((lineInConfFile = swiConfFilePntr.ReadLine()) != null)
                                            {
                                                if (!lineInConfFile.Contains("!") && !lineInConfFile.Contains("#") && !lineInConfFile.Contains(";"))
                                                {
                                                    String lineToParse = lineInConfFile.Trim();
                                                    if (ssParseStringItem(lineToParse, zoneMemberText, localMemberName, 23) == true)
                                                    {
                                                        // The value's length picks the member kind: exactly
                                                        // 23 characters is a colon-separated WWN, written
                                                        // with memberType 1.
                                                        if (lineToParse.Length == (zoneMemberText.Length + 23))
                                                        {
                                                            lcl_member_wwn = ssByteArrayToString(localMemberName, 23);
                                                            ssCovertSzWwnToByWwn(lcl_member_wwn, localMemberWwnByte, 8);
                                                            memberType = 1;
                                                        }
                                                        else if (lineToParse.Length == (zoneMemberText.Length + 6))
                                                        {
                                                            lcl_alpha_port_id = ssByteArrayToString(localMemberName, 6);
                                                            LocalMemberPortId = Convert.ToUInt32(lcl_alpha_port_id, 16);
                                                            memberType = 2;
                                                        }
                                                    }
                                                    else
                                                    { }
                                                }
                                            }
                                            // If several lines match the member key, the last one
                                            // whose length fits decides the member, since the scan
                                            // does not stop early.
                                            swiConfFilePntr.Close();
                                            SwiConfFileOpen = false;

                                            // WRITE OUT THE ZONE MEMBER DATA           
                                            myStreamW = new MemoryStream(byXmitBuffer, BufferOffset, BufferLen);
                                            myBWwriteToStream = new BinaryWriter(myStreamW);
                                            // Member record: index, type, port ID and a reserved
                                            // word, then the 8-byte WWN, 24 bytes written. Type 1
                                            // carries a zero port ID and type 2 a zero WWN.
                                            myBWwriteToStream.Write((UInt32)memberIdx);
                                            myBWwriteToStream.Write((UInt32)memberType);
                                            myBWwriteToStream.Write(LocalMemberPortId);
                                            myBWwriteToStream.Write((UInt32)0x00000000);  // RESERVED
                                            myBWwriteToStream.Write(localMemberWwnByte, 0, 8);
                                            // Advances by the member-record constant; the next
                                            // member, zone, zone set or switch record starts here.
                                            BufferOffset += SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_ZONE_MEM;
                                            BufferLen -= SsMgmtConst.SIZE_MGMT_CONFIG_ENGINE_ONE_SWITCH_ZONE_MEM;

                                        } // END FOR EACH MEMBER IN A ZONE
                                    } // END IF MEMBERS
                                } // END FOR EACH SW ZONE
                            } // END IF ZONE CNT > 0                 
                        } // END FOR EACH ZONE SET
                    }
                } // END FOR EACH SW
                // Total space consumed, from the caller's offset to the final cursor: with
                // switchCnt 0 it is just the fabric header constant.
                istat = BufferOffset - currBuffOffset;
            }
            catch (System.Exception myEx)
            {
                // Closes whichever reader the flags show as still open, logging which file was
                // open when the error struck.
                if (genConfFilePntr != null)
                {
                    if (GenConfFileOpen == true)
                    {
                        ssLoggingMessages("Exception closing general conf file " + filePath, 0);
                        genConfFilePntr.Close();
                    }
                }
                if (swiConfFilePntr != null)
                {
                    if (SwiConfFileOpen == true)
                    {
                        ssLoggingMessages("Exception closing switch conf file " + Path, 0);
                        swiConfFilePntr.Close();
                    }
                }
                // The stack trace of the original exception is logged here, because the exception
                // thrown below does not carry it.
                ssLoggingMessages(myEx.StackTrace.ToString(), 0);
                String errorMessageException = routineName + myEx.Message;
                // For validation failures this message is the default text of a bare Exception;
                // the specific reason was already stored with m_setExplainCode before the throw.
                statusCode.m_catchError(errorMessageException);
                // The original exception is not attached, so callers learn the cause only from
                // statusCode and the log.
                throw new System.Exception();
            }
            // Reached only on success, because every failure path rethrows from the catch block.
            return istat;
        }
    }
}
