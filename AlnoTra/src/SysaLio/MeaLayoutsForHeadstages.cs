using System.Collections.Generic;
using GalteLio.Layout;

namespace AlnoTra.SysaLio
{
    /// <summary>
    /// Per-headstage MEA layout selection keyed by headstage serial number, plus the identifier
    /// given to headstages seen for the first time.
    /// </summary>
    public class MeaLayoutsForHeadstages
    {
        private Dictionary<string, MeaLayoutInfo> _meaLayoutInfos;
        /// <summary>
        /// Null until SetDefaultLayout runs or the value is deserialized; AddDefault and Copy throw
        /// while it is null.
        /// </summary>
        private MeaIdentifier _defaultMeaID; //the default Mea ID is used, when a new headstage is connected without a previous assigned MEA
        
        /// <summary>
        /// Gets or sets the headstage specific Mea layout ids.
        /// Points to the selected Mea layout for each headstage identified by a provided headstage header serial number.
        /// </summary>
        /// <value>
        /// The headstage specific layout ids.
        /// </value>
        public Dictionary<string, MeaLayoutInfo> MeaLayoutInfos
        {
            get { return _meaLayoutInfos; }
            set { _meaLayoutInfos = value; }
        }

        public MeaIdentifier DefaultMeaID
        {
            get { return _defaultMeaID; }
            set { _defaultMeaID = value; }
        }


        /// <summary>
        /// Sets the default layout. The id is used for every new headstage
        /// </summary>
        /// <param name="defaultID">The default identifier.</param>
        public void SetDefaultLayout(MeaIdentifier defaultID)
        {
            // Stores a new identifier built from the given values, so later changes to defaultID
            // do not affect the default.
            this.DefaultMeaID = new MeaIdentifier(defaultID.MeaID, defaultID.MeaName);
        }

        public MeaLayoutsForHeadstages()
        {
            this.MeaLayoutInfos = new Dictionary<string, MeaLayoutInfo>();
        }

        /// <summary>
        /// Adds an entry using the current default MEA. Throws if the serial number is already
        /// present or if no default has been set.
        /// </summary>
        public void AddDefault(string headstageItemSerialNumber, int connectorIndex, int numChannels)
        {         
            this._meaLayoutInfos.Add(headstageItemSerialNumber, new 
                MeaLayoutInfo(this.DefaultMeaID.MeaID, this.DefaultMeaID.MeaName, connectorIndex, numChannels));
        }

        /// <summary>
        /// Deep copy: each entry and the default identifier are copied, so editing the result
        /// leaves this instance unchanged.
        /// </summary>
        public MeaLayoutsForHeadstages Copy()
        {
            var result = new MeaLayoutsForHeadstages();
            // Replaces the dictionary the constructor already created; the result is the same.
            result.MeaLayoutInfos = new Dictionary<string, MeaLayoutInfo>();
            foreach(var kvp in this.MeaLayoutInfos)
            {
                result.MeaLayoutInfos.Add(kvp.Key, kvp.Value.Copy());
            }
            result.DefaultMeaID = this.DefaultMeaID.Copy();
            return result;
        }
    }
}
