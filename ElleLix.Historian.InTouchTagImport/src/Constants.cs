namespace ElleLix.Historian.InTouchTagImport
{
    /// <summary>
    /// Constant class for InTouch Application Publisher.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// Cached storage rates.
        /// </summary>
        private static uint[] storageRates;

        #region DDE File Specific Constants

        internal const string BEGINDDESOURCEDEF = "Begin DDE Source Definition.";
        internal const string BEGINDDEPOINTS = "Begin DDE Points";
        internal const string ENDDDEPOINTS = "End DDE Points";
        internal const string SECONDARYDATASOURCE = "Secondary Data Source";
        /// <summary>
        /// In seconds. GetStorageRate uses it when a requested rate is not in StorageRates, giving
        /// 10000 ms.
        /// </summary>
        internal const uint DEFAULTSTORAGERATE = 10;
        internal const string ENDDDESOURCEDEF = "End DDE Source Definition.";
        internal const int IOTYPEDDE = 2;
        internal const int PROCESSTAGS = 50;
        internal const int PROTOCOLDDE = 1;
        /// <summary>
        /// Same value as the ProtocolType that GetDefaultIOServer assigns.
        /// </summary>
        internal const int PROTOCOLSUITELINK = 2;
        internal const int TAGSIZE = 1024;
        internal const int TAGDESCRIPTIONLENGTH = 161;
        internal const int TAGNAMELENGTH = 129;
        /// <summary>
        /// The _VERSIONBELOW9 values pair with the three constants above for applications before
        /// version 9.
        /// </summary>
        internal const int TAGDESCRIPTIONLENGTH_VERSIONBELOW9 = 51;
        internal const int TAGNAMELENGTH_VERSIONBELOW9 = 33;
        internal const int TAGSIZE_VERSIONBELOW9 = 512;

        #endregion

        #region Export/ Import file Specifc Constants
        internal enum AlarmState
        {
            On = 120,
            Off = 121,
            None = 122
        }
        internal enum RocUnit : short
        {
            Sec = 260,
            /// <summary>
            /// Minutes.
            /// </summary>
            Min = 261,
            /// <summary>
            /// Hour.
            /// </summary>
            Hour = 262
        }

        /// <summary>
        /// Tag types of the IDAS configuration (tagType attribute).
        /// </summary>
        internal enum TagType
        {
            Analog = 1,
            Discrete = 2,
            String = 3
        }

        /// <summary>
        /// Interpolation of a tag's values, as InterpolationType numbers them.
        /// </summary>
        internal enum Interpolation
        {
            ZeroOrderHold = 0,
            Linear = 1
        }

        /// <summary>
        /// Interpolation of analog tags when they set none.
        /// </summary>
        internal enum DefaultInterpolationType
        {
            InterpolationType_Continuous = 1
        }

        /// <summary>
        /// Raw value types of analog tags.
        /// </summary>
        internal enum RawType
        {
            Floating = 1,
            Integer = 2
        }

        /// <summary>
        /// Integer sizes of analog tags in bits.
        /// </summary>
        internal enum IntSize
        {
            Bit = 1,
            ThirtyTwoBits = 32
        }

        /// <summary>
        /// Scaling of analog tags: 0 none, 1 raw to engineering units.
        /// </summary>
        internal enum ScaleCapabilities
        {
            NoScaling = 0
        }

        /// <summary>
        /// Storage rates with a meaning of their own.
        /// </summary>
        internal enum SfRATE
        {
            ON_CHANGE = 0
        }

        /// <summary>
        /// Gets all the predefined storage rates in seconds.
        /// </summary>
        internal static uint[] StorageRates
        {
            get
            {
                // Created on first use, and the same array instance is returned every time.
                // Changes made by a caller affect all later lookups.
                if (storageRates == null)
                {
                    // Values are in seconds and GetStorageRate multiplies them by 1000. The
                    // largest, 3600, gives 3600000 ms.
                    storageRates = new uint[] { 1, 2, 3, 5, 6, 10, 15, 30, 60, 120, 180, 300, 360, 600, 900, 1200, 1800, 3600 };
                }

                return storageRates;
            }
        }

        /// <summary>
        /// Maximum length of a tag string
        /// </summary>
        internal const short MAXSTRINGTAGLENGTH = 512;
        /// <summary>
        /// Maximum length of a tag alarm comment
        /// </summary>
        internal const int ALARMCOMMENTLENGHT = 132;
        internal const string FLATFILENAME = "FlatXMLFile.xml";
        internal const string XSLFULLNAME = "ElleLix.Historian.InTouchTagImport.TransformXml.IDASXSLConfiguration.xsl";
        internal const string LOCALHOST = "localhost";
        internal const string ITEMNAMEEXTENDEDPROPERTY = "Item";
        internal const string PrefixNameSpace = "ns1";
        /// <summary>
        /// Application Type as InTouch Application.
        /// </summary>
        internal const string InTouchMode = "InTouch Application";
        /// <summary>
        /// Application Type for file import.
        /// </summary>
        internal const string ImportMode = "Excel";

        internal const int UDT_35 = 53;
        internal const int UDT_12 = 18;
        internal const int UDT_CD = 205;
        internal const int UDT_AB = 171;

        #endregion
    }
}
