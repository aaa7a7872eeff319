using System;

namespace Branelor.DataStream
{
    [Serializable()]
    public class InfoMarker : InfoBase
    {
        #region Properties
        /// <summary>
        /// Set only here, so every marker carries String data.
        /// </summary>
        public enRawDataType RawDataType { get; private set; }        
        #endregion

        /// <summary>
        /// Creates an empty InfoMarker
        /// </summary>
        public InfoMarker()
        {
            this.writeVersion = 1;
            this.name = "InfoMarker";
            this.RawDataType = enRawDataType.String;
        }

        /// <summary>
        /// Copies the InfoMarker
        /// </summary>
        /// <param name="copyFrom"></param>
        public override void Copy(InfoBase copyFrom)
        {
            // Any object that is not an InfoMarker, null included, is ignored and leaves this
            // instance unchanged.
            InfoMarker infoMarker = copyFrom as InfoMarker;
            if (infoMarker != null)
            {
                base.Copy(infoMarker);
                this.RawDataType = infoMarker.RawDataType;
            }
        }

        /// <summary>
        /// Copies the InfoMarker member-by-member and returns a cloned InfoMarker
        /// </summary>
        /// <returns>a copy of the InfoMarker</returns>
        public InfoMarker Copy()
        {
            InfoMarker result = new InfoMarker();
            result.Copy(this);
            return result;
        }
    }
}
