namespace ElleLix.Historian.InTouchTagImport.Tags
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Contains all analog tag info
    /// </summary>
    internal abstract class AnalogTagInfo : TagInfo
    {
        /// <summary>
        /// AlmPriHIField
        /// </summary>
        private int almPriHiField;

        /// <summary>
        /// AlmPriHiHiField
        /// </summary>
        private int almPriHiHiField;

        /// <summary>
        /// AlmPriLoField
        /// </summary>
        private int almPriLoField;

        /// <summary>
        /// AlmPriLoLoField
        /// </summary>
        private int almPriLoLoField;

        /// <summary>
        /// AlmPriMajorDevField
        /// </summary>
        private int almPriMajorDevField;

        /// <summary>
        /// AlmPriMinorDevField
        /// </summary>
        private int almPriMinorDevField;

        /// <summary>
        /// AlmPriROCField
        /// </summary>
        private int almPriROCField;

        /// <summary>
        /// EguField
        /// </summary>
        private string eguField;

        /// <summary>
        /// IsHighChecked
        /// </summary>
        private bool highCheckedField;

        /// <summary>
        /// IsHighHighChecked
        /// </summary>
        private bool highhighCheckedField;

        /// <summary>
        /// IsLowChecked
        /// </summary>
        private bool lowCheckedField;

        /// <summary>
        /// IsLowLowChecked
        /// </summary>
        private bool lowlowCheckedField;

        /// <summary>
        /// IsMajorDevChecked
        /// </summary>
        private bool majorDevCheckedField;

        /// <summary>
        /// IsMinorDevChecked
        /// </summary>
        private bool minorDevCheckedField;
        
        /// <summary>
        /// IsRocChecked
        /// </summary>
        private bool rocCheckedField;

        /// <summary>
        /// RocField
        /// </summary>
        private int rocField;

        /// <summary>
        /// RocUnitsField
        /// </summary>
        private Int16 rocUnitsField;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogTagInfo"/> class
        /// </summary>
        /// <param name="tagBuffer">Tag buffer data</param>
        /// <param name="fieldMap">Fields map</param>
        protected AnalogTagInfo(byte[] tagBuffer, Dictionary<string, FieldMap> fieldMap)
            : base(tagBuffer, fieldMap)
        {
            // All the alarm-enable flags come from one packed int. BitArray numbers its bits
            // starting from the lowest bit of the first byte.
            var section = fieldMap["RealInfoFlagSet"];
            BitArray bitArray = new BitArray(BitConverter.GetBytes(Extensions.GetData<int>(tagBuffer, section.Type, section.StartIndex)));
            
            // The bit order is 0 HiHi, 1 Hi, 2 Lo, 3 LoLo, 4 MinorDev, 5 MajorDev, 6 ROC. Example:
            // a flag value of 0x03 sets only HiHi and Hi.
            this.highCheckedField = bitArray[1];
            this.highhighCheckedField = bitArray[0];
            this.lowlowCheckedField = bitArray[3];
            this.lowCheckedField = bitArray[2];
            this.minorDevCheckedField = bitArray[4];
            this.majorDevCheckedField = bitArray[5];
            this.rocCheckedField = bitArray[6];

            section = fieldMap["AlmPriHiHiField"];
            // Priorities are stored as 16-bit values and widened to int. Every key used below must
            // be present in the map.
            this.almPriHiHiField = Extensions.GetData<Int16>(tagBuffer, section.Type, section.StartIndex);

            section = fieldMap["AlmPriHiField"];
            this.almPriHiField = Extensions.GetData<Int16>(tagBuffer, section.Type, section.StartIndex);

            section = fieldMap["AlmPriLoField"];
            this.almPriLoField = Extensions.GetData<Int16>(tagBuffer, section.Type, section.StartIndex);

            section = fieldMap["AlmPriLoLoField"];
            this.almPriLoLoField = Extensions.GetData<Int16>(tagBuffer, section.Type, section.StartIndex);

            section = fieldMap["AlmPriMinorDevField"];
            this.almPriMinorDevField = Extensions.GetData<Int16>(tagBuffer, section.Type, section.StartIndex);

            section = fieldMap["AlmPriMajorDevField"];
            this.almPriMajorDevField = Extensions.GetData<Int16>(tagBuffer, section.Type, section.StartIndex);

            section = fieldMap["AlmPriROCField"];
            this.almPriROCField = Extensions.GetData<Int16>(tagBuffer, section.Type, section.StartIndex);

            section = fieldMap["RocField"];
            this.rocField = Extensions.GetData<Int16>(tagBuffer, section.Type, section.StartIndex);

            section = fieldMap["RocUnitsField"];
            this.rocUnitsField = Extensions.GetData<Int16>(tagBuffer, section.Type, section.StartIndex);

            section = fieldMap["EguField"];
            // The engineering unit text is limited to the section length given in the map.
            this.eguField = Extensions.GetData<string>(tagBuffer, section.Type, section.StartIndex, section.Length);
        }

        /// <summary>
        /// Gets or sets AlmPriHi
        /// </summary>
        internal int AlmPriHi
        {
            get { return this.almPriHiField; }
            set { this.almPriHiField = value; }
        }

        /// <summary>
        /// Gets or sets AlmPriHiHi
        /// </summary>
        internal int AlmPriHiHi
        {
            get { return this.almPriHiHiField; }
            set { this.almPriHiHiField = value; }
        }

        /// <summary>
        /// Gets or sets AlmPriLow
        /// </summary>
        internal int AlmPriLow
        {
            get { return this.almPriLoField; }
            set { this.almPriLoField = value; }
        }

        /// <summary>
        /// Gets or sets AlmPriLowLow
        /// </summary>
        internal int AlmPriLowLow
        {
            get { return this.almPriLoLoField; }
            set { this.almPriLoLoField = value; }
        }

        /// <summary>
        /// Gets or sets AlmPriMajorDev
        /// </summary>
        internal int AlmPriMajorDev
        {
            get { return this.almPriMajorDevField; }
            set { this.almPriMajorDevField = value; }
        }

        /// <summary>
        /// Gets or sets AlmPriMinorDev
        /// </summary>
        internal int AlmPriMinorDev
        {
            get { return this.almPriMinorDevField; }
            set { this.almPriMinorDevField = value; }
        }

        /// <summary>
        /// Gets or sets AlmPriROC
        /// </summary>
        internal int AlmPriROC
        {
            get { return this.almPriROCField; }
            set { this.almPriROCField = value; }
        }

        /// <summary>
        /// Gets or sets EGU
        /// </summary>
        internal string EGU
        {
            get { return this.eguField; }
            set { this.eguField = value; }
        }

        /// <summary>
        /// Gets or sets HiChecked
        /// </summary>
        internal bool HiChecked
        {
            get { return this.highCheckedField; }
            set { this.highCheckedField = value; }
        }

        /// <summary>
        /// Gets or sets HiHiChecked
        /// </summary>
        internal bool HiHiChecked
        {
            get { return this.highhighCheckedField; }
            set { this.highhighCheckedField = value; }
        }

        /// <summary>
        /// Gets or sets LowChecked
        /// </summary>
        internal bool LowChecked
        {
            get { return this.lowCheckedField; }
            set { this.lowCheckedField = value; }
        }

        /// <summary>
        /// Gets or sets LowLowChecked
        /// </summary>
        internal bool LowLowChecked
        {
            get { return this.lowlowCheckedField; }
            set { this.lowlowCheckedField = value; }
        }

        /// <summary>
        /// Gets or sets MajorDevChecked
        /// </summary>
        internal bool MajorDevChecked
        {
            get { return this.majorDevCheckedField; }
            set { this.majorDevCheckedField = value; }
        }

        /// <summary>
        /// Gets or sets MinorDevChecked
        /// </summary>
        internal bool MinorDevChecked
        {
            get { return this.minorDevCheckedField; }
            set { this.minorDevCheckedField = value; }
        }

        /// <summary>
        /// Gets or sets Roc
        /// </summary>
        internal int Roc
        {
            get { return this.rocField; }
            set { this.rocField = value; }
        }

        /// <summary>
        /// Gets or sets RocChecked
        /// </summary>
        internal bool RocChecked
        {
            get { return this.rocCheckedField; }
            set { this.rocCheckedField = value; }
        }

        /// <summary>
        /// Gets RocUnits
        /// </summary>
        internal string RocUnits
        {
            // Gives the RocUnit name for the stored code, or an empty string when the code is not
            // a defined RocUnit.
            get
            {
                return Enum.IsDefined(typeof(Constants.RocUnit), this.rocUnitsField) ?
                    Enum.GetName(typeof(Constants.RocUnit), this.rocUnitsField) : string.Empty;
            }
        }

        /// <summary>
        /// Fills TagConfigurationInfo with the basic tag attributes common for all tag
        /// </summary>
        internal override void FillTagConfigurationInfo()
        {
            // The base fill runs first, so the type, unit and interpolation set here override
            // whatever it wrote.
            base.FillTagConfigurationInfo();
            this.ConfigurationInfo.TagType = (short)Constants.TagType.Analog;
            this.ConfigurationInfo.EngineeringUnit = this.eguField;
            this.ConfigurationInfo.Interpolation = (short)Constants.DefaultInterpolationType.InterpolationType_Continuous;
        }
    }
}
