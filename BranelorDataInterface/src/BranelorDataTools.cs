/*
 * Maps fixed eight-character buffer ids to GUIDs, turns a spike buffer id into the matching
 * timestamp buffer id, and defines plain data holders for a recorded file's contents and settings.
 * McdGuidManager is a static lookup table. McdFileInfo pairs each boolean property with a Has
 * method that returns the same value. RecorderSettingsXmlHeader and ReRecordingInfo carry YAXLib
 * attributes that control how they are written to and read from XML. The header's serialization
 * goes through YaxSerialization, while ReRecordingInfo adds a field-by-field Copy.
 */
using System.Collections.Generic;
using Branelor.Tools;
using NorneMex.Core.Streams;
using NorneMex.Utilities;
using YAXLib;
using System;

namespace Branelor.DataInterface
{
    /// <summary>
    /// GUID manager class
    /// </summary>
    public static class McdGuidManager
    {
        /// <summary>
        /// Every key is four letters plus four digits, e.g. "spks0012" or "trig1005". The lookup
        /// uses the default ordinal, case-sensitive comparer, so "SPKS0012" is not found. Each spks
        /// key from 0001 to 0030 has a spts key with the same digits, which
        /// GetTimestampBufferIdFromSpikeBufferId depends on. Readonly only fixes the reference;
        /// entries can still be added or changed at runtime, and every caller would see that.
        /// </summary>
        public static readonly Dictionary<string, Guid> McdGuids = new Dictionary<string, Guid>
        {
            { "elec0001", new Guid("534F75F1-02F9-4B09-BDD8-4C723F68D8DF") },
            { "elec0002", new Guid("A61A2970-A11F-4311-9D47-DBF86CFBE042") },
            { "elec0003", new Guid("8F79AAD2-5DEB-410C-A335-7200E0CA3C09") },
            { "elec0004", new Guid("702D5EB7-EA14-4C75-B57A-44BE89D5275A") },
            { "anlg0001", new Guid("80944EB3-9347-4046-9539-62CF995B0F7C") },
            { "digi0001", new Guid("B9DCFAB8-85EE-45EA-969E-98C065F57764") },
            { "filt0001", new Guid("EA4AA366-09D3-4F1B-B284-37F6D43A60C7") },
            { "filt0002", new Guid("2C8C67BC-A571-4AE5-894B-11A0A76879C9") },
            { "filt0003", new Guid("8615E82C-09A6-4AFE-BDAA-D7455D2F55DB") },
            { "filt0004", new Guid("6A3CD86F-FEB6-4C39-9C34-B01A8D1A41D4") },
            { "filt0005", new Guid("27B88670-B848-4EE7-828C-E1B4A6D7506C") },
            { "filt0006", new Guid("CD56E8E7-A6D4-4B4B-B3B9-81BA50101AB6") },
            { "filt0007", new Guid("A32BF9FC-A564-46BC-9118-83E039EA69CD") },
            { "filt0008", new Guid("CA760263-0944-4D44-B08C-C4FB9E7485A2") },
            { "filt0009", new Guid("FAEDAAFD-45AC-4A3F-833B-48F32BF15555") },
            { "filt0010", new Guid("0B30B230-57CB-401B-B45B-6122754FF4EC") },
            { "filt0011", new Guid("ED9CA2D2-D00C-4623-8094-3FB0E7FC10DE") },
            { "filt0012", new Guid("EF72F588-831D-4ED9-A431-18CAE9DB9F84") },
            { "filt0013", new Guid("22885F9F-4545-425B-BFE2-79E2C721A9DB") },
            { "filt0014", new Guid("D5C4447E-E130-4E6A-82A6-2BF109D2013F") },
            { "filt0015", new Guid("71C4F213-215F-44A8-8E3A-08EF65122381") },
            { "filt0016", new Guid("284E752B-5974-4944-A3C3-BAB0EA03B776") },
            { "filt0017", new Guid("92025AEE-D588-40F2-9AEF-52118CCF30B7") },
            { "filt0018", new Guid("F24B11CF-6C80-4447-A1A2-91229D039703") },
            { "filt0019", new Guid("C3F73E85-0B25-40BC-A774-742DAB17B858") },
            { "filt0020", new Guid("185231A4-D54F-4FA5-ABC2-E5256C6B454A") },
            { "trig0001", new Guid("78B675EE-BF1D-4A26-90F4-74396DA34C52") },
            { "trig0002", new Guid("1B016613-3676-4762-8642-DAE3DD78F654") },
            { "trig0003", new Guid("903A8E8B-9FAB-43CB-AD75-C4AA13F1448A") },
            { "trig0004", new Guid("71BBE134-D0E4-460F-9DBA-8C1CBE90B5D2") },
            { "trig0005", new Guid("0099499E-4546-46F8-8263-823F20DE94FA") },
            { "trig0006", new Guid("CE2FD675-CA4C-4E4E-8645-67530581095F") },
            { "trig0007", new Guid("962A4A89-8163-4F55-BD89-606AB5996293") },
            { "trig0008", new Guid("82FCFCD2-184A-483E-AEAF-834386EB15FE") },
            { "trig0009", new Guid("5B1AC637-214A-412F-AC5C-288B2ECB0E67") },
            { "trig0010", new Guid("55A9F7D5-B401-47C3-BC3E-69B6A8B5C157") },
            { "trig0011", new Guid("1F134550-232C-4DCA-9BE9-35E4407D3495") },
            { "trig0012", new Guid("4A1DE00A-7623-43B2-8056-76186AFC3246") },
            { "trig0013", new Guid("D0032088-45D4-4EF8-9046-B4FB199618EA") },
            { "trig0014", new Guid("5FF62D0C-E7FF-4B32-A01D-CDEC894BBD40") },
            { "trig0015", new Guid("9690FEBB-8473-4419-BBC4-B5B55C75B4A5") },
            { "trig0016", new Guid("5A58871F-FCA3-4C0B-9889-86A09D134698") },
            { "trig0017", new Guid("3DF13E69-1308-462A-B56F-69D62ABC3B80") },
            { "trig0018", new Guid("E13FAD01-506C-42F1-9090-60567028A1D9") },
            { "trig0019", new Guid("B1EB909C-9714-466F-93F7-91268931B386") },
            { "trig0020", new Guid("3C1861C1-B7DA-45A6-8356-D32CD9509353") },
            { "trig1001", new Guid("B314403C-7E25-4095-BE99-D1003EDA8300") },
            { "trig1002", new Guid("A72F4F45-AF67-4141-ACD4-3C0D00BF3709") },
            { "trig1003", new Guid("AA4A72E8-41DA-4161-9683-80B1BC1A5F44") },
            { "trig1004", new Guid("CF9921A5-BCFB-461D-9DAB-0561E020643F") },
            { "trig1005", new Guid("C8F36D0F-1AC8-498F-81A7-959647E08EAA") },
            { "trig1006", new Guid("D3426F8F-A510-4314-A20E-262B24E7596B") },
            { "trig1007", new Guid("7EE082BF-09A4-4FEC-952A-376C6C0D8CDD") },
            { "trig1008", new Guid("AA72E881-B0C4-485B-B68E-8E0663BAA6A6") },
            { "trig1009", new Guid("C94CE6EA-F194-48FF-AFAF-2BA4CAA15D1B") },
            { "trig1010", new Guid("F12BB902-8532-4968-BEB9-DE90B74A86B7") },
            { "trig1011", new Guid("9DB32A0F-0CD5-4AB5-8C5D-D2ED1015530B") },
            { "trig1012", new Guid("42E3F851-4F0D-485F-9FE9-690A06E9CC38") },
            { "trig1013", new Guid("559D2625-4045-48AA-B2A0-1889E4970ED3") },
            { "trig1014", new Guid("9B24C62D-44BF-49F5-98EA-81E7D020B817") },
            { "trig1015", new Guid("D7EA3EF8-CC5D-4744-9BAF-F97406AFC7F9") },
            { "trig1016", new Guid("8D9114E2-BD18-45F1-A639-F9E7EF6F1E48") },
            { "trig1017", new Guid("ABE70237-2C1C-44D6-A09E-685D66D079DB") },
            { "trig1018", new Guid("14E94401-34BE-4F2A-8FEC-0A6D55E76D9D") },
            { "trig1019", new Guid("AC02766F-57BC-42F8-8F5A-DB245B936292") },
            { "trig1020", new Guid("506B10AB-BB0F-43D3-9C46-19E28B151156") },
            { "spks0001", new Guid("E8D07DA4-7580-4F48-BDDD-9219F76CEEF5") },
            { "spks0002", new Guid("DE327DCB-8DAE-4817-8D4F-AAFB41F46EEE") },
            { "spks0003", new Guid("AFE00ADF-F292-40EA-9A8E-A468F9CFB3FD") },
            { "spks0004", new Guid("75ECF72A-2EB5-4C32-879D-AA87951D5404") },
            { "spks0005", new Guid("A30389E0-4620-40CC-BDC9-29DA8A5CA892") },
            { "spks0006", new Guid("402AE03E-E148-4F34-BCCB-02AB03616DD4") },
            { "spks0007", new Guid("0ECB5961-68E4-468A-83A7-98D8014ED79E") },
            { "spks0008", new Guid("8032CAC2-62EB-47F7-909F-CDEE86117E36") },
            { "spks0009", new Guid("EE11725C-FDC9-4B4D-8202-DD4FAF89F20D") },
            { "spks0010", new Guid("9C2B54BA-8F30-42A2-9536-94A3CD32BAAF") },
            { "spks0011", new Guid("F0A1E932-C416-4F2C-8388-E53C878542BF") },
            { "spks0012", new Guid("E109290B-E3EE-42B7-8256-BABE7A242449") },
            { "spks0013", new Guid("9206C6A6-BA90-4205-8759-4F76EB91BBAC") },
            { "spks0014", new Guid("7B7E0892-5AEE-4F0D-86FB-A4FA1047D98F") },
            { "spks0015", new Guid("F93CA80F-0577-4E8F-81B5-A796189EB049") },
            { "spks0016", new Guid("D6ECFD40-7E49-4ABB-AD7A-1DAD2ECFDFAF") },
            { "spks0017", new Guid("846B9296-AF99-4490-8886-E2094009AB04") },
            { "spks0018", new Guid("F06CE228-F315-49DB-BCC4-A490614B1B59") },
            { "spks0019", new Guid("DC69292E-4B52-4F53-BA53-6A9133ECE529") },
            { "spks0020", new Guid("6DFE6145-0786-45FF-A098-E24FA21C8B3E") },
            { "spks0021", new Guid("88A8487C-7545-4183-ACB1-8773E7C12369") },
            { "spks0022", new Guid("7D539825-9671-4C3B-994E-172984CB5D3A") },
            { "spks0023", new Guid("40D01B22-9745-495D-BE7E-15B5CECDA0A8") },
            { "spks0024", new Guid("575ED97D-D2D4-4E9E-90F9-49BF5050EB2D") },
            { "spks0025", new Guid("F5B8CAE0-B6BD-4B51-9C90-30BC4FC9F5AD") },
            { "spks0026", new Guid("6C4ACB45-FC06-42B5-9FDB-89BBEE7BE1C6") },
            { "spks0027", new Guid("19A65B1F-0FD8-4703-A281-DDC4A6B0FA26") },
            { "spks0028", new Guid("2DDBC51A-1663-48D8-ACD2-D7973DA0B777") },
            { "spks0029", new Guid("5365486E-1F9D-42B1-A1AF-C5B5E0786F3A") },
            { "spks0030", new Guid("54C5C900-33C8-46B7-A3DC-C133E9AB301F") },
            { "spts0001", new Guid("30489B98-F124-4A8D-ADDB-A5C19BBFF1CF") },
            { "spts0002", new Guid("8B8872C8-3EDB-4704-9F07-39B4CCCD5851") },
            { "spts0003", new Guid("50781FD2-6465-41B3-8BC8-4BF6AA009090") },
            { "spts0004", new Guid("DFEB7AEF-A5E6-4822-891C-D25B53E351C7") },
            { "spts0005", new Guid("7E53CA99-DDAF-4CAD-91E0-456E807295DE") },
            { "spts0006", new Guid("DF9A9AEB-8C71-42CB-B5ED-F6C44FBF21E7") },
            { "spts0007", new Guid("0EF92600-A3D5-4656-B19B-43A87E8E17C5") },
            { "spts0008", new Guid("3F14D955-FC01-43E5-AA02-81D0005E132E") },
            { "spts0009", new Guid("8EC1CAA8-C86D-4577-A3C4-CA011E16839B") },
            { "spts0010", new Guid("B227C776-D9E7-4AEA-8BD5-8A9F4301FB8C") },
            { "spts0011", new Guid("734804E4-182F-4DFE-9099-855D91F2EAD3") },
            { "spts0012", new Guid("E54FC641-C894-41E2-BD13-35A9B305476E") },
            { "spts0013", new Guid("40FF628F-0D61-44E3-9389-17A80E33DF27") },
            { "spts0014", new Guid("4C933259-D5E9-4048-90D2-A2EE584E5344") },
            { "spts0015", new Guid("DF6C3F73-ECA7-4A17-BB4E-E645A65926E8") },
            { "spts0016", new Guid("E620E77E-B183-4D42-B34A-5D43546D0171") },
            { "spts0017", new Guid("6D822DBF-A3B7-4EE5-B445-F5465493AC05") },
            { "spts0018", new Guid("003B3D75-503C-41C9-9C51-3B38315A50F5") },
            { "spts0019", new Guid("AC579063-D325-4F4A-9F74-1021B3AD9B30") },
            { "spts0020", new Guid("352A5272-3E36-4579-8502-8F3807354C01") },
            { "spts0021", new Guid("654BBB9B-73AD-44FC-BA8C-1E3DAE386A38") },
            { "spts0022", new Guid("866E35FB-98EA-4ABC-9114-B98CBC7E0E41") },
            { "spts0023", new Guid("89A82B44-7284-45AB-A975-D80356F274EE") },
            { "spts0024", new Guid("CA9E248C-6B18-44A1-B87C-7E5A40EE7D57") },
            { "spts0025", new Guid("7DF7EC81-F192-4340-A191-AA196317DE5F") },
            { "spts0026", new Guid("EB5F4D39-A41D-49C9-A1D6-4BB3D544600B") },
            { "spts0027", new Guid("DD03D200-30B2-499E-BBB8-7D95ACD39ED2") },
            { "spts0028", new Guid("93F72FAF-5F88-4C84-B8A6-76AC6656857B") },
            { "spts0029", new Guid("ABAEFD62-635C-4D37-8695-0A9742F694BF") },
            { "spts0030", new Guid("3062447B-136A-443F-808B-D4A04AFD3AED") },
            { "dig_evt1", new Guid("e564aba6-c151-4e11-b26f-091ee1c05229") }
                
        };

        /// <summary>
        /// Only bufferId affects the result; streamType and streamSpecificTyp are accepted but
        /// never read. Two calls with different stream types and the same buffer id return the same
        /// GUID.
        /// </summary>
        public static Guid GetGuidForStream( EnStreamType streamType, EnStreamSpecificType streamSpecificTyp, string bufferId)
        {
            // The indexer throws KeyNotFoundException for an id missing from McdGuids and
            // ArgumentNullException for null, so callers must pass an exact key from the table.
            return McdGuids[bufferId];
        }
        /// <summary>
        /// Keeps characters 4 to 7 of the id, which are the digits, and puts "spts" in front,
        /// whatever the first four characters were. For example, "spks0012" becomes "spts0012", and
        /// "trig0003" would become "spts0003".
        /// </summary>
        public static string GetTimestampBufferIdFromSpikeBufferId(string spikeBufferId)
        {
            // Substring throws ArgumentOutOfRangeException when the id is shorter than eight
            // characters. Anything after the eighth character is dropped, so "spks0012x" also
            // gives "spts0012". A null id throws before Substring runs.
            return "spts" + spikeBufferId.Substring(4, 4);
        }
    }

    /// <summary>
    /// General McdFile info class
    /// </summary>
    public class McdFileInfo
    {
        /// <summary>
        /// Does file only contain Triggered data
        /// </summary>
        public bool IsTriggeredFile { get; set; }
        /// <summary>
        /// Does file contain electrode raw data
        /// </summary>
        public bool ElectrodeRawData { get; set; }
        /// <summary>
        /// Does file contain electrode raw data
        /// </summary>
        public bool HasElectrodeRawData() { return ElectrodeRawData; }
        /// <summary>
        /// Does file contain analog  data
        /// </summary>
        public bool AnalogRawData { get; set; }
        /// <summary>
        /// does file contain analog data
        /// </summary>
        public bool HasAnalogRawData() { return AnalogRawData; }
        /// <summary>
        /// Does file contain digital data
        /// </summary>
        public bool DigitalRawData { get; set; }
        /// <summary>
        /// Does file contain digital data
        /// </summary>
        public bool HasDigitalRawData() { return DigitalRawData; }
        /// <summary>
        /// Does file contain quality data
        /// </summary>
        public bool QualityData { get; set; }
        /// <summary>
        /// Does file contain quality data
        /// </summary>
        public bool HasQualityData() { return QualityData; }
        /// <summary>
        /// Does file contain peltavik quality data
        /// </summary>
        public bool PeltavikQualityData { get; set; }
        /// <summary>
        /// Does file contain peltavik quality data
        /// </summary>
        public bool HasPeltavikQualityData() { return PeltavikQualityData; }

        /// <summary>
        /// Does file contain spike data
        /// </summary>
        public bool SpikeCutoutData { get; set; }
        /// <summary>
        /// Does file contain spike data
        /// </summary>
        public bool HasSpikeCutoutData() { return SpikeCutoutData; }
        /// <summary>
        /// This text is also returned by SpikeTimestampToolTip, so one setter serves both tooltips.
        /// </summary>
        public string SpikeCutoutToolTip { get; set; }
        /// <summary>
        /// Read-only alias with no storage of its own. It always returns the current
        /// SpikeCutoutToolTip, including null when that was never set.
        /// </summary>
        public string SpikeTimestampToolTip { get { return SpikeCutoutToolTip; } }
        /// <summary>
        /// does file contain explicit trigger information ( trigger time stamps)
        /// </summary>
        public bool HasTriggerEvents { get; set; }
        /// <summary>
        /// does file contain filtered data
        /// </summary>
        public bool FilterData { get; set; }
        /// <summary>
        /// does file contain filtered data
        /// </summary>
        public bool HasFilterData()
        {
            // Returns the flag exactly as last set, with no check against the channel counts or
            // any other property.
            return FilterData;
        }
        /// <summary>
        /// Not tied to any property, so it reports false for every instance.
        /// </summary>
        public bool HasCrossChannelData()
        {
            return false;
        }

        /// <summary>
        /// total number of electrode channels
        /// </summary>
        public int TotalElectrodeChannels { get; set; }
        /// <summary>
        /// number of selected electrode channels
        /// </summary>
        public int SelectedElectrodeChannels { get; set; }
        /// <summary>
        /// electrode sampling rate
        /// </summary>
        public decimal ElectrodeSampleRate { get; set; }
        /// <summary>
        /// total number of analog channels
        /// </summary>
        public int TotalAnalogChannels { get; set; }
        /// <summary>
        /// number of selected analog channels
        /// </summary>
        public int SelectedAnalogChannels { get; set; }
        /// <summary>
        /// analog sampling rate
        /// </summary>
        public decimal AnalogSampleRate { get; set; }
        /// <summary>
        /// total number of digital channels
        /// </summary>
        public int TotalDigitalChannels { get; set; }
        /// <summary>
        /// number of selected digital channels
        /// </summary>
        public int SelectedDigitalChannels { get; set; }
        /// <summary>
        /// digital channel sampling rate
        /// </summary>
        public decimal DigitalSampleRate { get; set; }

        /// <summary>
        /// Nothing links StartTime to StopTime, so an instance can hold a stop before its start, or
        /// two default DateTime values.
        /// </summary>
        public DateTime StartTime { get; set; }
        /// <summary>
        /// Method form of StartTime, in the same style as the Has methods above.
        /// </summary>
        public DateTime GetStartTime()
        {
            return StartTime;
        }
        /// <summary>
        /// Set on its own, with no check against StartTime.
        /// </summary>
        public DateTime StopTime { get; set; }
        /// <summary>
        /// Method form of StopTime.
        /// </summary>
        public DateTime GetStopTime()
        {
            return StopTime;
        }

        // special informations
        public string SwVersion { get; set; }
        /// <summary>
        /// Free text copied through unchanged. This class neither reads nor checks it.
        /// </summary>
        public string DataSource { get; set; }
        /// <summary>
        /// Plain string slot with no check on its content.
        /// </summary>
        public string MeaName { get; set; }
    }

    /// <summary>
    /// Recorder settings XML header class
    /// </summary>
    [YAXSerializeAs("RecorderSettingsHeader")]
    public class RecorderSettingsXmlHeader
    {
        /// <summary>
        /// YAXLib writes Version as an attribute on the RecorderSettingsHeader element rather than
        /// as a child element. The private setter means only this class can change it; the
        /// constructor sets it to 1.
        /// </summary>
        [YAXAttributeForClass]
        public int Version { get; private set; }

        /// <summary>
        /// The constructor sets this to the same text as the serialized element name.
        /// </summary>
        public string HeaderID { get; set; }
        public string ProgramName { get; set; }
        public string ProgramVersion { get; set; }
        /// <summary>
        /// Separate from Version: the constructor starts both at 1, but FileVersion has a public
        /// setter.
        /// </summary>
        public int FileVersion { get; set; }
        /// <summary>
        /// Default Guid.Empty until set; nothing here picks a GUID from McdGuidManager.
        /// </summary>
        public Guid Guid { get; set; }
        /// <summary>
        /// "O" is the round-trip date format, so the value is written with full precision and its
        /// DateTimeKind, and reads back as the same DateTime.
        /// </summary>
        [YAXFormat("O")]
        public DateTime FileDate { get; set; }
        /// <summary>
        /// Kept as a plain string; this class does not turn it into a CultureInfo.
        /// </summary>
        public string CultureName { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Sets the fixed defaults, so a new header and one read from XML that lacks these elements
        /// both start from these values.
        /// </summary>
        public RecorderSettingsXmlHeader()
        {
            Version = 1;
            HeaderID = "RecorderSettingsHeader";
            FileVersion = 1;
        }

        /// <summary>
        /// Serializes every property of this instance through YaxSerialization, so values set
        /// before the call, including FileDate, are what end up in the string.
        /// </summary>
        public string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }

        /// <summary>
        /// Static factory: the parsed header comes back through the out parameter, and the call's
        /// outcome comes back as the ResultTuple.
        /// </summary>
        public static ResultTuple FromXmlString(string xmlString, out RecorderSettingsXmlHeader recorderSettingsXmlHeader)
        {
            // ThrowWarningsAndErrors makes YAXLib treat warnings as well as errors as failures, so
            // badly formed or incomplete XML is not accepted quietly.
            return YaxSerialization.FromXmlString(xmlString, out recorderSettingsXmlHeader, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }
    }

    /// <summary>
    /// Re-recording info class
    /// </summary>
    public class ReRecordingInfo
    {
        /// <summary>
        /// Copy carries this and every property below into a new instance, so a new property must
        /// be added to Copy as well or clones will lose it.
        /// </summary>
        public string ExplorerName { get; set; }
        public string ExplorerDisplayName { get; set; }
        public string OriginalFileName { get; set; }
        /// <summary>
        /// Written in the round-trip "O" format, like the other DateTime properties of this class.
        /// </summary>
        [YAXFormat("O")]
        public DateTime OriginalStartTime { get; set; }
        /// <summary>
        /// Copied as-is; this class makes no decision based on it.
        /// </summary>
        public bool AllInOneFile { get; set; }
        [YAXFormat("O")]
        public DateTime DateTimeRecorderStart { get; set; }
        [YAXFormat("O")]
        public DateTime DateTimeRecorderStop { get; set; }
        /// <summary>
        /// None of the long values are checked against each other; this class only stores them.
        /// </summary>
        public long FirstTimeStamp { get; set; }
        public long TimeOffsetFirstRecordedData { get; set; }
        public long ExplorerStartTime { get; set; }
        public long ExplorerStopTime { get; set; }

        /// <summary>
        /// Ignore means XML with no ExplorerTimeWindowStart element still loads, and the property
        /// then gets -1 instead of an error.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = -1) ]
        public long ExplorerTimeWindowStart { get; set; }
        /// <summary>
        /// Same rule as the window start: a missing element gives -1 and no error.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = -1) ]
        public long ExplorerTimeWindowStop { get; set; }
        /// <summary>
        /// A missing element gives false, so older XML without these three elements reads as having
        /// the window turned off.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false) ]
        public bool IsExplorerTimeWindowUsed { get; set; }

        /// <summary>
        /// Stored and copied only, with no link to the time window or to the Explorer start and
        /// stop.
        /// </summary>
        public long TriggerStart { get; set; }
        public long TriggerStop { get; set; }
        /// <summary>
        /// Pairs with TimeOffsetFirstRecordedData, but no rule here ties the two offsets together.
        /// </summary>
        public long TimeOffsetLastRecordedData { get; set; }
        /// <summary>
        /// Separate from McdFileInfo.SwVersion; nothing here keeps the two in step.
        /// </summary>
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// Each property is a value type or a string, and strings cannot be changed in place, so
        /// the clone shares nothing changeable with the source. Changing the clone never changes
        /// the original.
        /// </summary>
        public ReRecordingInfo Copy()
        {
            // Object initializer listing all eighteen properties, including the three defaulted
            // time-window ones, so -1 and false survive the copy unchanged.
            var reRecordingInfo = new ReRecordingInfo
            {
                AllInOneFile = this.AllInOneFile,
                ExplorerName = this.ExplorerName,
                ExplorerDisplayName = this.ExplorerDisplayName,
                OriginalFileName = this.OriginalFileName,
                OriginalStartTime = this.OriginalStartTime,
                DateTimeRecorderStart = this.DateTimeRecorderStart,
                DateTimeRecorderStop = this.DateTimeRecorderStop,
                FirstTimeStamp = this.FirstTimeStamp,
                TimeOffsetFirstRecordedData = this.TimeOffsetFirstRecordedData,
                ExplorerStartTime = this.ExplorerStartTime,
                ExplorerStopTime = this.ExplorerStopTime,
                ExplorerTimeWindowStart = this.ExplorerTimeWindowStart,
                ExplorerTimeWindowStop = this.ExplorerTimeWindowStop,
                IsExplorerTimeWindowUsed = this.IsExplorerTimeWindowUsed,
                TriggerStart = this.TriggerStart,
                TriggerStop = this.TriggerStop,
                TimeOffsetLastRecordedData = this.TimeOffsetLastRecordedData,
                SoftwareVersion = this.SoftwareVersion
            };

            // Returns the new instance; this one is left as it was.
            return reRecordingInfo;
        }
    }
}
