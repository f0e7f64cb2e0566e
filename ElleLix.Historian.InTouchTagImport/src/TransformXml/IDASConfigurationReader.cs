namespace ElleLix.Historian.InTouchTagImport.TransformXml
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using ElleLix.Diagnostics;
    using ElleLix.Historian.InTouchTagImport.Properties;

    /// <summary>
    /// Implements methods to read the IDASConfiguration file and update the XML fields that needs tweaking
    /// </summary>
    internal class IDASConfigurationReader
    {
        /// <summary>
        /// Process options
        /// </summary>
        private readonly ImportProcessOptions processOptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="IDASConfigurationReader"/> class.
        /// </summary>
        /// <param name="processedOptions">Process Options</param>
        public IDASConfigurationReader(ImportProcessOptions processedOptions)
        {
            this.processOptions = processedOptions;
        }

        /// <summary>
        /// Integer value of the enumerated item that corresponds to the specified object.
        /// </summary>
        /// <param name="value">Value of the enum</param>
        /// <returns>integer value corresponding to the Enum</returns>
        internal static Int16 GetStorageType(string value)
        {
            // Turns a storage type name from the file into its numeric value. Any text that does
            // not parse as a StorageType throws an ArgumentException, which aborts the whole
            // import.
            StorageType storageType;
            if (!value.TryParseEnum(out storageType))
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidDeadbandType, value));
            }

            return (short)storageType;
        }

        /// <summary>
        /// Integer value of the enumerated item that corresponds to the specified object.
        /// </summary>
        /// <param name="value">Value of the enum</param>
        /// <returns>integer value corresponding to the Enum</returns>
        internal static Int16 GetInterpolationType(string value)
        {
            // Turns an interpolation name into its numeric value. Unparseable text throws an
            // ArgumentException, just as storage types do.
            InterpolationType interpolationType;
            if (!value.TryParseEnum(out interpolationType))
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidDeadbandType, value));
            }

            return (short)interpolationType;
        }

        /// <summary>
        /// updates XML fields with missing nodes that are added during import
        /// </summary>
        /// <param name="flatFileName">File that contains XML config information</param>
        internal void UpdateFlatXMLFile(string flatFileName)
        {
            // Setting XmlResolver to null keeps the loader from fetching any external resource the
            // file references. The reader is disposed only after the document has been saved to
            // flatFileName.
            using (XmlTextReader xmlTextReader = new XmlTextReader(this.processOptions.ImportFilePath) { XmlResolver = null })
            {
                List<string> invalidTag = new List<string>();

                XmlNamespaceManager nameSpaceManager = new XmlNamespaceManager(xmlTextReader.NameTable);
                // Every element lives in the Resources.XmlNameSpace namespace, so all XPath here
                // needs the "ns1" prefix. AddChildNode creates its elements in the same namespace
                // so that later lookups can find them.
                nameSpaceManager.AddNamespace("ns1", Resources.XmlNameSpace);

                /* Load the xml and handle namespace */
                XmlDocument xmlDocument = new XmlDocument { XmlResolver = null };
                xmlDocument.Load(xmlTextReader);
                // Every ns1:Tag anywhere in the document is processed, however deep it is nested.
                XmlNodeList tagNodes = xmlDocument.SelectNodes("//ns1:Tag", nameSpaceManager);

                /* iterate though tag information */
                foreach (XmlElement xmlNode in tagNodes)
                {
                    // ValidateTag changes the node as it checks it: it removes range and message
                    // elements and appends "scaling". These changes happen before the tag is
                    // accepted or rejected.
                    if (ValidateTag(xmlNode, xmlDocument, nameSpaceManager))
                    {
                        this.UpdateXMLProperties(xmlNode, xmlDocument, nameSpaceManager);
                    }
                    else
                    {
                        // The tag name is read before the node is detached, because it is needed
                        // for the warning. A tag without a tagName element throws here.
                        invalidTag.Add(SelectChildNode("tagName", xmlNode, nameSpaceManager).InnerText);
                        DeleteChildNode(xmlNode);
                    }
                }

                if (invalidTag.Count > 0)
                {
                    // The count covers every rejected tag, but at most five names are listed, to
                    // keep the log line short.
                    Logger.LogWarning(string.Format(CultureInfo.CurrentCulture, "{0} Tags are ignored because of invalid configuration. Tagname:{1}..", invalidTag.Count, string.Join(",", invalidTag.Take(5))));
                }

                // Error code 102 is raised when no tag survives. A file with no Tag elements also
                // throws, because 0 equals 0.
                if (invalidTag.Count == tagNodes.Count)
                {
                    throw new TagImportProcessorException(
                        string.Format(CultureInfo.CurrentCulture, "Xml file '{0}' contains all invalid tags. All Tags are rejected.", this.processOptions.ImportFilePath),
                        ErrorCodes.ImportTagsFailed);
                }

                // Connection details go on the root only after the tag pass, and only if at least
                // one tag survived. The input file is left as read unless flatFileName names the
                // same path.
                this.UpdateConnectionDetails(xmlDocument, nameSpaceManager);
                xmlDocument.Save(flatFileName);
            }
        }

        /// <summary>
        /// Validates the tag based on the tag type
        /// </summary>
        /// <param name="xmlNode">IDASConfiguration file created from intouch tag import</param>
        /// <param name="xmlDocument">XML Document of the IDASCofiguration file</param>
        /// <param name="xmlNamespaceManager">XML namespace manager</param>
        /// <returns>true if the tag is valid</returns>
        private static bool ValidateTag(XmlNode xmlNode, XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager)
        {
            // Every Tag must have a tagType element, or this throws. The switch below compares it
            // case-insensitively.
            string tagType = SelectChildNode("tagType", xmlNode, xmlNamespaceManager).InnerText;
            var minRaw = SelectChildNode("minRaw", xmlNode, xmlNamespaceManager);
            var maxRaw = SelectChildNode("maxRaw", xmlNode, xmlNamespaceManager);
            var minEu = SelectChildNode("minEU", xmlNode, xmlNamespaceManager);
            var maxEu = SelectChildNode("maxEU", xmlNode, xmlNamespaceManager);

            switch (tagType.ToUpperInvariant())
            {
                case "STRING":
                    {
                        var messageOn = SelectChildNode("messageOn", xmlNode, xmlNamespaceManager);
                        var messageOff = SelectChildNode("messageOff", xmlNode, xmlNamespaceManager);

                        // DeleteChildNode ignores nulls, so a string tag may lack any of these
                        // elements.
                        DeleteChildNode(messageOn);
                        DeleteChildNode(messageOff);
                        DeleteChildNode(minEu);
                        DeleteChildNode(maxEu);
                        DeleteChildNode(minRaw);
                        DeleteChildNode(maxRaw);
                        return true;
                    }

                // Boolean tags keep messageOn and messageOff, because UpdateDiscreteTag later
                // fills those in.
                case "BOOLEAN":
                    {
                        DeleteChildNode(minEu);
                        DeleteChildNode(maxEu);
                        DeleteChildNode(minRaw);
                        DeleteChildNode(maxRaw);
                        return true;
                    }

                default:
                    {
                        // Any other tag type must carry minEU and maxEU, or this throws. Parsing
                        // uses the current culture, so "1,5" reads as 1.5 under a comma-decimal
                        // culture but fails or misreads under others.
                        var eumin = Convert.ToDouble(minEu.InnerText, CultureInfo.CurrentCulture);
                        var eumax = Convert.ToDouble(maxEu.InnerText, CultureInfo.CurrentCulture);
                        // A missing raw limit falls back to the matching EU limit. With both
                        // missing, the raw range equals the EU range and scaling comes out 0.
                        double minimumScale = minRaw != null ? Convert.ToDouble(minRaw.InnerText, CultureInfo.CurrentCulture) : eumin;
                        double maximumScale = maxRaw != null ? Convert.ToDouble(maxRaw.InnerText, CultureInfo.CurrentCulture) : eumax;

                        // Add scaling to xml import file 0 : No scaling 1: Scaling
                        int scaling = !((Util.DoubleEq(eumin, minimumScale)) && (Util.DoubleEq(eumax, maximumScale))) ? 1 : 0;
                        // Example: EU 0..100 with raw 0..4095 gives scaling 1. EU 0..100 with no
                        // raw limits gives scaling 0. The element is appended even if the tag is
                        // then rejected.
                        AddChildNode("scaling", scaling.ToString(CultureInfo.CurrentCulture), xmlNode, xmlDocument);

                        // The tag is valid only when the raw range and the engineering unit range both have distinct limits.
                        return !Util.DoubleEq(minimumScale, maximumScale) && !Util.DoubleEq(eumin, eumax);
                    }
            }
        }

        /// <summary>
        /// updates XML Element and appends new XML element, in case element is not found
        /// </summary>
        /// <param name="xmlNode">A collection of nodes in the configuration file created from intouch tag import</param>
        /// <param name="xmlDocument">XML Document of the IDASCofiguration file</param>
        /// <param name="xmlNamespaceManager">XML name space manager</param>
        private static void UpdateDriverDefaultProperties(XmlNode xmlNode, XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager)
        {
            // If the Publisher Late property is not defined, add the default value as false
            // this property will ensure that any late data will be sent to IDAS
            // Refer to PRB-0000357590 
            if (SelectChildNode("publisherLatePackets", xmlNode, xmlNamespaceManager) == null)
            {
                // false.ToString() writes "False". The culture has no effect on Boolean text.
                AddChildNode("publisherLatePackets", false.ToString(), xmlNode, xmlDocument);
            }

            if (SelectChildNode("suiteLinkTimeSyncSecs", xmlNode, xmlNamespaceManager) == null)
            {
                // Zero seconds is written only when the element is absent. An existing value is
                // kept.
                AddChildNode("suiteLinkTimeSyncSecs", 0.ToString(CultureInfo.CurrentCulture), xmlNode, xmlDocument);
            }

            if (SelectChildNode("suiteLinkTimeSyncEnabled", xmlNode, xmlNamespaceManager) == null)
            {
                AddChildNode("suiteLinkTimeSyncEnabled", false.ToString(), xmlNode, xmlDocument);
            }

            // ioDriverName is name of the node where data needs to be imported.
            // It is the current Computer Name
            AddChildNode("ioDriverName", Environment.MachineName, xmlNode, xmlDocument);
        }

        /// <summary>
        /// updates XML IO server properties that are missing during import
        /// </summary>
        /// <param name="xmlNode">A collection of nodes in the configuration file created from intouch tag import</param>
        /// <param name="xmlDocument">XML Document of the IDASCofiguration file</param>
        /// <param name="xmlNamespaceManager">XML name space manager</param>
        private static void UpdateIOServerProperties(XmlNode xmlNode, XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager)
        {
            // This property is added to the function, so we can have loopback in none AC scenario
            if (SelectChildNode("computerName", xmlNode, xmlNamespaceManager) == null)
            {
                // When no computer name is given, "localhost" is used, so the server resolves to
                // the local machine.
                AddChildNode("computerName", Constants.LOCALHOST, xmlNode, xmlDocument);
            }

            if (SelectChildNode("altComputerName", xmlNode, xmlNamespaceManager) == null)
            {
                // An empty element is written so that the element is still present when there is
                // no alternate computer.
                AddChildNode("altComputerName", string.Empty, xmlNode, xmlDocument);
            }
        }

        /// <summary>
        /// updates XML topic properties that are missing during import.
        /// </summary>
        /// <param name="xmlNode">A collection of nodes in the configuration file created from intouch tag import</param>
        /// <param name="xmlDocument">XML Document of the IDASCofiguration file</param>
        /// <param name="xmlNamespaceManager">XML name space manager</param>
        private static void UpdateTopicProperties(XmlNode xmlNode, XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager)
        {
            if (SelectChildNode("publisherIdleSecs", xmlNode, xmlNamespaceManager) == null)
            {
                AddChildNode("publisherIdleSecs", 0.ToString(CultureInfo.CurrentCulture), xmlNode, xmlDocument);
            }

            if (SelectChildNode("lateData", xmlNode, xmlNamespaceManager) == null)
            {
                AddChildNode("lateData", false.ToString(), xmlNode, xmlDocument);
            }

            if (SelectChildNode("publisherProcessingSecs", xmlNode, xmlNamespaceManager) == null)
            {
                AddChildNode("publisherProcessingSecs", 0.ToString(CultureInfo.CurrentCulture), xmlNode, xmlDocument);
            }

            if (SelectChildNode("timeOutSecs", xmlNode, xmlNamespaceManager) == null)
            {
                // The default is written as the literal text "300000". Only an absent element gets
                // it.
                AddChildNode("timeOutSecs", "300000", xmlNode, xmlDocument);
            }
        }

        /// <summary>
        /// updates XML tag properties that are missing during import.
        /// </summary>
        /// <param name="xmlNode">A collection of nodes in the configuration file created from intouch tag import</param>
        /// <param name="xmlDocument">XML Document of the IDASCofiguration file</param>
        /// <param name="xmlNamespaceManager">XML name space manager</param>
        private static void UpdateTagProperties(XmlNode xmlNode, XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager)
        {
            // Defaults must be in place first, because UpdateDeadbandType at the end reads
            // deadbandType, rateDeadband, valueDeadband and timeDeadbandMSecs and expects them to
            // exist.
            UpdateTagDefaultProperties(xmlNode, xmlDocument, xmlNamespaceManager);

            // consolidating the timestamp resolution property to serverTimestamp in intouchtagimport, 
            // we get the property from msg_bfr file and use it if we have a value, otherwise use a default of 0
            // if serverTimeStamp is not defined, add it with default value
            if (SelectChildNode("serverTimeStamp", xmlNode, xmlNamespaceManager) == null)
            {
                // canDataLateMsg is a new field in Tag type of XML. This field will let the user know about the option he had
                // with the intouch tag (Can data be late). This property needs to disabled because late data will not be historized
                int canDataLateMessage = new int();
                // With no serverTimeStamp element present, the value written is 0.
                AddChildNode("serverTimeStamp", canDataLateMessage.ToString(CultureInfo.CurrentCulture), xmlNode, xmlDocument);
            }
            else
            {
                XmlNode oldTimeStampNode = SelectChildNode("serverTimeStamp", xmlNode, xmlNamespaceManager);
                // An existing value is treated as a Boolean text and stored as 1 or 0. The node is
                // replaced in place, which keeps its position among its siblings.
                int canDataLateMessage = SelectChildNode("serverTimeStamp", xmlNode, xmlNamespaceManager).InnerText.ToBoolean() ? 1 : 0;
                UpdateChildNode("serverTimeStamp", canDataLateMessage.ToString(CultureInfo.CurrentCulture), oldTimeStampNode, xmlNode, xmlDocument);
            }

            if (SelectChildNode("storageRateSecs", xmlNode, xmlNamespaceManager) == null)
            {
                // A missing storage rate defaults to 10 seconds.
                AddChildNode("storageRateSecs", 10.ToString(CultureInfo.CurrentCulture), xmlNode, xmlDocument);
            }

            // if storageType is not defined, add it with default value = Scan based.
            var parentNode = SelectChildNode("storageType", xmlNode, xmlNamespaceManager);
            if (parentNode == null)
            {
                // A missing storage type is written directly as the number 3. An existing one
                // holds a name, which is converted to its number below.
                AddChildNode("storageType", 3.ToString(CultureInfo.CurrentCulture), xmlNode, xmlDocument);
            }
            else
            {
                var temp = GetStorageType(parentNode.InnerText);
                // After this step storageType always holds a number. UpdateDeadbandType depends on
                // that, because it parses the text as Int16.
                UpdateChildNode("storageType", temp.ToString(CultureInfo.CurrentCulture), parentNode, xmlNode, xmlDocument);
            }

            parentNode = SelectChildNode("interpolation", xmlNode, xmlNamespaceManager);
            if (parentNode == null)
            {
                // A missing interpolation is written directly as the number 254, with no name
                // conversion.
                AddChildNode("interpolation", 254.ToString(CultureInfo.CurrentCulture), xmlNode, xmlDocument);
            }
            else
            {
                var temp = GetInterpolationType(parentNode.InnerText);
                UpdateChildNode("interpolation", temp.ToString(CultureInfo.CurrentCulture), parentNode, xmlNode, xmlDocument);
            }

            // This must run last, after storageType has become numeric and storageRateSecs is
            // known to exist.
            UpdateDeadbandType(xmlNode, xmlDocument, xmlNamespaceManager);
        }

        /// <summary>
        /// Updates the missing tag properties with a default value during import
        /// </summary>
        /// <param name="xmlNode">A collection of nodes in the configuration file created from intouch tag import</param>
        /// <param name="xmlDocument">XML Document of the IDASCofiguration file</param>
        /// <param name="xmlNamespaceManager">XML name space manager</param>
        private static void UpdateTagDefaultProperties(XmlNode xmlNode, XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager)
        {
            // Discrete messages are settled before the generic defaults. The "boolean" test there
            // ignores case, as the one in ValidateTag does.
            UpdateDiscreteTag(xmlNode, xmlDocument, xmlNamespaceManager);

            if (SelectChildNode("minRaw", xmlNode, xmlNamespaceManager) == null)
            {
                // String and boolean tags lost minRaw and maxRaw in ValidateTag. They get them
                // back here as empty elements.
                AddChildNode("minRaw", string.Empty, xmlNode, xmlDocument);
            }

            if (SelectChildNode("maxRaw", xmlNode, xmlNamespaceManager) == null)
            {
                AddChildNode("maxRaw", string.Empty, xmlNode, xmlDocument);
            }

            if (SelectChildNode("description", xmlNode, xmlNamespaceManager) == null)
            {
                AddChildNode("description", string.Empty, xmlNode, xmlDocument);
            }

            if (SelectChildNode("engineeringUnit", xmlNode, xmlNamespaceManager) == null)
            {
                AddChildNode("engineeringUnit", "None", xmlNode, xmlDocument);
            }

            if (SelectChildNode("deadbandType", xmlNode, xmlNamespaceManager) == null)
            {
                // A missing deadbandType is written as 1. Text names such as "value" or "rate" are
                // mapped to numbers later, in UpdateDeadbandType.
                AddChildNode("deadbandType", 1.ToString(CultureInfo.CurrentCulture), xmlNode, xmlDocument);
            }

            if (SelectChildNode("rateDeadband", xmlNode, xmlNamespaceManager) == null)
            {
                // Float zero is formatted with the current culture. For 0 this is "0" in every
                // culture.
                AddChildNode("rateDeadband", 0f.ToString(CultureInfo.CurrentCulture), xmlNode, xmlDocument);
            }

            if (SelectChildNode("rolloverValue", xmlNode, xmlNamespaceManager) == null)
            {
                AddChildNode("rolloverValue", 0.ToString(CultureInfo.CurrentCulture), xmlNode, xmlDocument);
            }

            // always consider this value = 0, as InTouchTagImport would consider deadband on seconds
            if (SelectChildNode("timeDeadbandMSecs", xmlNode, xmlNamespaceManager) == null)
            {
                // This default applies only when the element is absent. UpdateDeadbandType may
                // still reset it to 0.
                AddChildNode("timeDeadbandMSecs", 0f.ToString(CultureInfo.CurrentCulture), xmlNode, xmlDocument);
            }

            if (SelectChildNode("valueDeadband", xmlNode, xmlNamespaceManager) == null)
            {
                AddChildNode("valueDeadband", 0f.ToString(CultureInfo.CurrentCulture), xmlNode, xmlDocument);
            }

            if (SelectChildNode("acquisitionRateMSecs", xmlNode, xmlNamespaceManager) == null)
            {
                AddChildNode("acquisitionRateMSecs", 0.ToString(CultureInfo.CurrentCulture), xmlNode, xmlDocument);
            }
        }

        /// <summary>
        /// updates the Miss out setting that is missed out during import
        /// </summary>
        /// <param name="xmlNode">A collection of nodes in the configuration file created from intouch tag import</param>
        /// <param name="xmlDocument">XML Document of the IDASCofiguration file</param>
        /// <param name="xmlNamespaceManager">XML name space manager</param>
        private static void UpdateDiscreteTag(XmlNode xmlNode, XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager)
        {
            // Update the ON and OFF messages for Discrete tags
            var messageOn = SelectChildNode("messageOn", xmlNode, xmlNamespaceManager);
            var messageOff = SelectChildNode("messageOff", xmlNode, xmlNamespaceManager);
            string tagType = SelectChildNode("tagType", xmlNode, xmlNamespaceManager).InnerText;

            // Only a tagType of "boolean", in any case, gets On/Off defaults. Every other type has
            // its message elements removed.
            if (messageOff == null && tagType.Equals("boolean", StringComparison.OrdinalIgnoreCase))
            {
                AddChildNode("messageOff", "Off", xmlNode, xmlDocument);
            }
            else if (messageOff != null && !tagType.Equals("boolean", StringComparison.OrdinalIgnoreCase))
            {
                DeleteChildNode(messageOff);
            }

            if (messageOn == null && tagType.Equals("boolean", StringComparison.OrdinalIgnoreCase))
            {
                AddChildNode("messageOn", "On", xmlNode, xmlDocument);
            }
            else if (messageOn != null && !tagType.Equals("boolean", StringComparison.OrdinalIgnoreCase))
            {
                DeleteChildNode(messageOn);
            }
        }

        /// <summary>
        /// adds a new XML Element to the existing XML node
        /// </summary>
        /// <param name="nodeName">Name of the XML element that has to be added</param>
        /// <param name="nodeValue">Value that has to be assigned to the new XML element</param>
        /// <param name="parentNode">Node to which the new Element has to be added</param>
        /// <param name="xmlDocument">Input Xml file from intouch tag import</param>
        private static void AddChildNode(string nodeName, string nodeValue, XmlNode parentNode, XmlDocument xmlDocument)
        {
            // The element is created in the document namespace and appended last among its
            // parent's children. Existing siblings are never checked, so a caller must check first
            // to avoid duplicates.
            XmlElement childNode = xmlDocument.CreateElement(nodeName, Resources.XmlNameSpace);
            childNode.InnerText = nodeValue;

            parentNode.AppendChild(childNode);
        }

        private static void UpdateChildNode(string nodeName, string nodeValue, XmlNode oldNode, XmlNode parentNode, XmlDocument xmlDocument)
        {
            XmlElement newNode = xmlDocument.CreateElement(nodeName, Resources.XmlNameSpace);
            newNode.InnerText = nodeValue;

            // oldNode must be a current child of parentNode, or ReplaceChild throws. The new
            // element takes the old one's position.
            parentNode.ReplaceChild(newNode, oldNode);
        }

        /// <summary>
        /// select a child node of a given node, that contains a tag or value
        /// </summary>
        /// <param name="nodeName">name of the node</param>
        /// <param name="parentNode">parent node</param>
        /// <param name="xmlNamespaceManager">xml namespace manager</param>
        /// <returns>node that matched the given input</returns>
        private static XmlNode SelectChildNode(string nodeName, XmlNode parentNode, XmlNamespaceManager xmlNamespaceManager)
        {
            return parentNode.SelectSingleNode("ns1:" + nodeName, xmlNamespaceManager);
        }

        /// <summary>
        /// Deletes a child node from a XML tree
        /// </summary>
        /// <param name="oldNode">Child node that needs to be deleted</param>
        private static void DeleteChildNode(XmlNode oldNode)
        {
            // Null is ignored, so callers can pass the result of SelectChildNode without checking
            // it.
            if (oldNode != null)
            {
                // The node must still be attached to a parent. ParentNode is null for a detached
                // node.
                oldNode.ParentNode.RemoveChild(oldNode);
            }
        }

        /// <summary>
        /// For integer deadband, the deadband will be float by default. Update the deadband to int (HST-2356)
        /// </summary>
        /// <param name="xmlNode">Xml node</param>
        /// <param name="xmlDocument">Xml document</param>
        /// <param name="xmlNamespaceManager">XML name space manager</param>
        private static void UpdateDeadbandType(XmlNode xmlNode, XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager)
        {
            // By this point storageType must hold numeric text, or the conversion throws. It is
            // parsed with the current culture.
            Int16 storageType = System.Convert.ToInt16(SelectChildNode("storageType", xmlNode, xmlNamespaceManager).InnerText, CultureInfo.CurrentCulture);
            XmlNode rateDeadBand = SelectChildNode("rateDeadband", xmlNode, xmlNamespaceManager);
            XmlNode valueDeadBand = SelectChildNode("valueDeadband", xmlNode, xmlNamespaceManager);
            XmlNode timeDeadBand = SelectChildNode("timeDeadbandMSecs", xmlNode, xmlNamespaceManager);
            string tagType = SelectChildNode("tagType", xmlNode, xmlNamespaceManager).InnerText;
            // storageRateSecs must be an integer. A fractional or empty value throws here.
            Int64 storageRateInSeconds = System.Convert.ToInt64(SelectChildNode("storageRateSecs", xmlNode, xmlNamespaceManager).InnerText, CultureInfo.CurrentCulture);
            XmlNode deadbandType = SelectChildNode("deadbandType", xmlNode, xmlNamespaceManager);

            if (!tagType.Equals("boolean", StringComparison.CurrentCultureIgnoreCase) && !tagType.Equals("string", StringComparison.CurrentCultureIgnoreCase))
            {
                // If storageRate is zero and scan based is on, update with default value of 10
                if (storageRateInSeconds == 0)
                {
                    // A rate of 0 is replaced with 10 seconds. storageRateInSeconds keeps the old
                    // value of 0 for the rest of this method.
                    UpdateChildNode("storageRateSecs", 10.ToString(CultureInfo.CurrentCulture), SelectChildNode("storageRateSecs", xmlNode, xmlNamespaceManager), xmlNode, xmlDocument);
                }

                // The deadbandType variable still points to the original node after a replacement,
                // so the checks that follow read the text as it was in the file.
                if (deadbandType.InnerText.Equals("value", StringComparison.CurrentCultureIgnoreCase))
                {
                    UpdateChildNode("deadbandType", 1.ToString(CultureInfo.CurrentCulture), deadbandType, xmlNode, xmlDocument);
                }

                // "rate" is mapped to 2 only when storageType is 2.
                if (deadbandType.InnerText.Equals("rate", StringComparison.CurrentCultureIgnoreCase) && storageType == 2)
                {
                    UpdateChildNode("deadbandType", 2.ToString(CultureInfo.CurrentCulture), deadbandType, xmlNode, xmlDocument);
                }
            }

            // if deadband type is none, set all deadband fields with default value of 0f if not already 0f.
            if (storageType != 2 || deadbandType.InnerText.Equals(IDASConfiguration.DeadbandType.None.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                UpdateChildNode("valueDeadband", 0f.ToString(CultureInfo.CurrentCulture), valueDeadBand, xmlNode, xmlDocument);
                UpdateChildNode("timeDeadbandMSecs", 0f.ToString(CultureInfo.CurrentCulture), timeDeadBand, xmlNode, xmlDocument);
                UpdateChildNode("rateDeadband", 0f.ToString(CultureInfo.CurrentCulture), rateDeadBand, xmlNode, xmlDocument);
            }
            else
            {
                // Scan based data will not have any deadband value. Convert the data type to float 
                // Scan based storages will have its deadband as none. 
                if (storageType.Equals((Int16)2))
                {
                    // When storageType is 2, boolean and string tags keep their time deadband, but
                    // their value and rate deadbands are zeroed.
                    if (tagType.Equals("boolean", StringComparison.CurrentCultureIgnoreCase)
                        || tagType.Equals("string", StringComparison.CurrentCultureIgnoreCase))
                    {
                        UpdateChildNode("valueDeadband", 0f.ToString(CultureInfo.CurrentCulture), valueDeadBand, xmlNode, xmlDocument);
                        UpdateChildNode("rateDeadband", 0f.ToString(CultureInfo.CurrentCulture), rateDeadBand, xmlNode, xmlDocument);
                    }
                }
            }
        }

        /// <summary>
        /// updates the connection details onto the import file
        /// </summary>
        /// <param name="xmlDocument">input xml configuration document</param>
        /// <param name="xmlNamespaceManager">xml name space manager</param>
        private void UpdateConnectionDetails(XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager)
        {
            // The attribute is added only when the details are not blank. Otherwise the root
            // element is left as it is.
            if (!string.IsNullOrWhiteSpace(this.processOptions.HistorianParameters.ConnectionDetails))
            {
                // The root element must be ns1:idasConfiguration, or the Append below fails on a
                // null node.
                XmlNode idasConfiguration = xmlDocument.SelectSingleNode("ns1:idasConfiguration", xmlNamespaceManager);
                XmlAttribute connectionDetailsAttribute = xmlDocument.CreateAttribute("details");
                connectionDetailsAttribute.Value = this.processOptions.HistorianParameters.ConnectionDetails;

                idasConfiguration.Attributes.Append(connectionDetailsAttribute);
            }
        }

        /// <summary>
        /// updates the store forward settings onto the import file
        /// </summary>
        /// <param name="xmlNode">A collection of nodes in the configuration file created from intouch tag import</param>
        /// <param name="xmlDocument">Input xml configuration document</param>
        /// <param name="xmlNamespaceManager">xml name space manager</param>
        private void UpdateIODriverProperties(XmlNode xmlNode, XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager)
        {
            if (SelectChildNode("publisherStoreForwardPath", xmlNode, xmlNamespaceManager) == null)
            {
                // Store-and-forward values are taken from the historian parameters only when the
                // file does not already supply them.
                AddChildNode("publisherStoreForwardPath", this.processOptions.HistorianParameters.StoreForwardPath, xmlNode, xmlDocument);
            }

            if (SelectChildNode("publisherBufferMemory", xmlNode, xmlNamespaceManager) == null)
            {
                AddChildNode("publisherBufferMemory", this.processOptions.HistorianParameters.BufferMemory.ToString(CultureInfo.CurrentCulture), xmlNode, xmlDocument);
            }

            if (SelectChildNode("publisherStoreForwardThresholdMB", xmlNode, xmlNamespaceManager) == null)
            {
                AddChildNode("publisherStoreForwardThresholdMB", this.processOptions.HistorianParameters.StoreForwardThreshold.ToString(CultureInfo.CurrentCulture), xmlNode, xmlDocument);
            }

            if (SelectChildNode("publisherStoreForwardSecs", xmlNode, xmlNamespaceManager) == null)
            {
                AddChildNode("publisherStoreForwardSecs", this.processOptions.HistorianParameters.StoreForwardDuration.ToString(CultureInfo.CurrentCulture), xmlNode, xmlDocument);
            }

            // Driver defaults run after the store-and-forward fields and always append
            // ioDriverName.
            UpdateDriverDefaultProperties(xmlNode, xmlDocument, xmlNamespaceManager);
        }

        /// <summary>
        /// updates the missing tags & values onto the import file
        /// </summary>
        /// <param name="xmlNode">A collection of nodes in the configuration file created from intouch tag import</param>
        /// <param name="xmlDocument">Input xml configuration document</param>
        /// <param name="xmlNamespaceManager">XML name space manager</param>
        private void UpdateXMLProperties(XmlNode xmlNode, XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager)
        {
            // update IO Driver properties
            this.UpdateIODriverProperties(xmlNode, xmlDocument, xmlNamespaceManager);

            // update IO Server properties
            UpdateIOServerProperties(xmlNode, xmlDocument, xmlNamespaceManager);

            // update topic properties
            UpdateTopicProperties(xmlNode, xmlDocument, xmlNamespaceManager);

            // updating the tag properties
            UpdateTagProperties(xmlNode, xmlDocument, xmlNamespaceManager);
        }
    }
}
