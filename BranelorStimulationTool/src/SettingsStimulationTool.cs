/*
 * Holds the stimulation tool's configuration: blanking mode, input blocking while recording,
 * per-stimulator settings keyed by StimulusID, and list-mode data. It can copy that configuration
 * from another instance or serialize it to and from XML. CopySettingsFrom and Read follow the same
 * sequence: raise EvtResetStarting, switch Notify off while fields are replaced, switch it back
 * on, then raise EvtResetFinished. Write produces a versioned element that Read parses, adjusting
 * older versions as it reads.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.StimulationTool
{
    public class SettingsStimulationTool : Branelor.InstrumentBase.Settings
    {
        public delegate void ResetEventHandler(SettingsStimulationTool device);

        public event ResetEventHandler EvtResetStarting;

        public event ResetEventHandler EvtResetFinished;

        private const string name = "SettingsStimulationTool";

        /// <summary>
        /// Written as the Version attribute. Read stores the parsed value in Version and applies
        /// upgrade rules for version 1 and for versions below 3.
        /// </summary>
        private const int writeVersion = 5;

        internal int CurrentRange
        {
            get;
            set;
        }

        internal int CurrentResolution
        {
            get;
            set;
        }

        internal int VoltageRange
        {
            get;
            set;
        }

        internal int VoltageResolution
        {
            get;
            set;
        }

        public enBlankingMode BlankingMode
        {
            get;
            set;
        }

        public Dictionary<int, SettingsStimulator> Stimulators
        {
            get;
            internal set;
        }

        public bool BlockUserInputWhileRecording
        {
            get;
            set;
        }

        public bool ListModeEnabled
        {
            get;
            set;
        }

        public ListModeData ListModeData
        {
            get;
            set;
        }

        /// <summary>
        /// The range and resolution values set here are never touched by CopySettingsFrom, Write or
        /// Read, so every instance keeps these constructor values.
        /// </summary>
        public SettingsStimulationTool()
        {
            this.Stimulators = new Dictionary<int, SettingsStimulator>();
            // empty Stimulator Dictionary

            this.CurrentRange = 1500000;
            this.CurrentResolution = 50;
            this.VoltageRange = 12000000;

            this.VoltageResolution = 571;

            this.BlockUserInputWhileRecording = true;

            // Write, Read and CopySettingsFrom call methods on ListModeData directly, so it needs
            // an object from the start.
            this.ListModeData = new ListModeData();
        }

        public void CopySettingsFrom(SettingsStimulationTool copyFrom)
        {
            if (EvtResetStarting != null)
            {
                EvtResetStarting(this);
            }

            // The caller's Notify value is saved so that change notifications stay off while many
            // fields are replaced.
            bool notify = this.Notify;
            this.Notify = false;
            {
                this.BlankingMode = copyFrom.BlankingMode;

                this.BlockUserInputWhileRecording = copyFrom.BlockUserInputWhileRecording;

                // Each source stimulator is rebuilt under its own StimulusID rather than shared,
                // so later edits to copyFrom's stimulators do not reach this instance.
                this.Stimulators.Clear();
                foreach (SettingsStimulator s in copyFrom.Stimulators.Values)
                {
                    SettingsStimulator newStimulator = new SettingsStimulator(s.StimulusID);
                    newStimulator.CopySettingsFrom(s);
                    this.Stimulators.Add(newStimulator.StimulusID, newStimulator);
                }

                this.ListModeEnabled = copyFrom.ListModeEnabled;
                this.ListModeData = copyFrom.ListModeData.Copy();
            }
            this.Notify = notify;

            // This overrides the restored value, so Notify is always true after the call, even if
            // it was false before.
            Notify = true;

            if (EvtResetFinished != null)
            {
                EvtResetFinished(this);
            }
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            {
                writer.WriteAttributeString("Version", writeVersion.ToString());
                writer.WriteElementString("BlankingMode", this.BlankingMode.ToString());

                writer.WriteElementString("BlockUserInputWhileRecording", BlockUserInputWhileRecording.ToString());

                writer.WriteStartElement("Stimulators");
                {
                    // Read loops exactly Count times, calling SettingsStimulator.Read once per
                    // pass, so this attribute has to match the number of child elements written
                    // below.
                    writer.WriteAttributeString("Count", this.Stimulators.Count.ToString());

                    foreach (SettingsStimulator stimulator in this.Stimulators.Values)
                    {
                        stimulator.Write(writer);
                    }
                }
                writer.WriteEndElement();

                writer.WriteStartElement("ListMode");
                {
                    // Lowercase text is written because Read treats only the exact string "true"
                    // as enabled.
                    writer.WriteElementString("ListModeEnabled", ListModeEnabled ? "true" : "false");
                    ListModeData.Write(writer);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            if (EvtResetStarting != null)
            {
                EvtResetStarting(this);
            }

            bool notify = this.Notify;
            this.Notify = false;
            {
                // This first Read moves to the root element. A different element name throws
                // FieldAccessException. A missing Version attribute is treated as version 1.
                reader.Read();
                if (reader.IsStartElement())
                {
                    if (name == reader.Name)
                    {
                        string value = reader.GetAttribute("Version");
                        if (value == null)
                        {
                            Version = 1;
                        }
                        else
                        {
                            Version = int.Parse(value);
                        }
                    }
                    else
                    {
                        throw new System.FieldAccessException("Cannot read SettingsStimulationTool");
                    }

                    // Files below version 3 default to not blocking input. A
                    // BlockUserInputWhileRecording element met later in the loop still overwrites
                    // this.
                    if (Version < 3)
                    {
                        BlockUserInputWhileRecording = false;
                    }
                }


                // The loop reads until the closing SettingsStimulationTool tag or the end of
                // input. Empty elements are skipped, so an empty Stimulators element leaves the
                // existing dictionary as it is.
                while (reader.Read() && (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == name)))
                {
                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if ("BlankingMode" == reader.Name)
                        {
                            // Enum.Parse throws on a name that enBlankingMode does not define.
                            this.BlankingMode = (enBlankingMode)Enum.Parse(typeof(enBlankingMode), reader.ReadString());
                        }
                        else if ("BlockUserInputWhileRecording" == reader.Name)
                        {
                            BlockUserInputWhileRecording = Boolean.Parse(reader.ReadString());
                        }
                        else if ("Stimulators" == reader.Name)
                        {
                            this.Stimulators.Clear();
                            // int.Parse throws if the Count attribute is missing or not numeric.
                            int count = int.Parse(reader.GetAttribute("Count"));
                            for (int i = 0;
                                 i < count;
                                 i++)
                            {
                                // The dictionary key comes from StimulusID after Read runs, not
                                // from the 0 passed here.
                                SettingsStimulator stimulationStimulator = new Branelor.StimulationTool.SettingsStimulator(0);
                                stimulationStimulator.Read(reader);
                                //for settings version 1: channel 1 is always the voltage channel
                                if (Version == 1 && stimulationStimulator.StimulusID == 1)
                                {
                                    stimulationStimulator.OutputMode = enOutputMode.Voltage;
                                }

                                // Current-output stimulators lose the dedicated part of artefact
                                // suppression. For example, DedicatedAndBlanking becomes Blanking
                                // and Dedicated becomes None; any other value is kept.
                                if (stimulationStimulator.OutputMode == enOutputMode.Current)
                                {
                                    if (stimulationStimulator.ArtefactSuppression == SettingsStimulator.enArtefactSuppression.Dedicated)
                                    {
                                        stimulationStimulator.ArtefactSuppression = SettingsStimulator.enArtefactSuppression.None;
                                    }
                                    else if (stimulationStimulator.ArtefactSuppression == SettingsStimulator.enArtefactSuppression.DedicatedAndBlanking)
                                    {
                                        stimulationStimulator.ArtefactSuppression = SettingsStimulator.enArtefactSuppression.Blanking;
                                    }
                                }
                                // Add throws if two stored stimulators end up with the same
                                // StimulusID.
                                this.Stimulators.Add(stimulationStimulator.StimulusID, stimulationStimulator);
                            }
                        }
                        else if ("ListMode" == reader.Name)
                        {
                            reader.ReadToDescendant("ListModeEnabled");
                            string state = reader.ReadElementContentAsString();
                            // The comparison is case-sensitive, so "True" or "TRUE" reads as
                            // disabled.
                            ListModeEnabled = (state == "true");

                            reader.ReadToDescendant("ListModeData");
                            ListModeData.Read(reader);
                        }
                    }
                }
            }
            Notify = notify;

            // As in CopySettingsFrom, Notify ends up true whatever value was saved before reading.
            Notify = true;

            // Subscribers receive this instance only after all stimulators and list-mode data have
            // been replaced.
            if (EvtResetFinished != null)
            {
                EvtResetFinished(this);
            }
        }
    }
}
