namespace ElleLix.Historian.InTouchTagImport.Tags
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Contains all discrete DDE tag info
    /// </summary>
    internal class DiscreteDDETagInfo : DiscreteTagInfo
    {
        /// <summary>
        /// Initializes a new instance of the DiscreteDDETagInfo class
        /// </summary>
        /// <param name="tagBuffer">Tag buffer data</param>
        /// <param name="fieldMap">Fields map</param>
        internal DiscreteDDETagInfo(byte[] tagBuffer, Dictionary<string, FieldMap> fieldMap)
            : base(tagBuffer, fieldMap)
        {
            // The source, item name and conversion are read after the base DiscreteTagInfo fields.
            // All three keys must exist in the map.
            var section = fieldMap["DiscreteDDETagInfo-Source"];
            this.Source = Extensions.GetData<int>(tagBuffer, section.Type, section.StartIndex);

            section = fieldMap["DiscreteDDETagInfo-ItemName"];
            this.ItemName = Extensions.GetData<string>(tagBuffer, section.Type, section.StartIndex, section.Length);

            section = fieldMap["DiscreteDDETagInfo-InputConversion"];
            this.InputConversion = Extensions.GetData<int>(tagBuffer, section.Type, section.StartIndex, section.Length);
        }

        /// <summary>
        /// Gets or sets the input conversion field.
        /// </summary>
        internal int InputConversion
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets item name.
        /// </summary>
        internal string ItemName
        {
            get; set;
        }

        /// <summary>
        /// Fills TagConfigurationInfo with the basic tag attributes common for all tag
        /// </summary>
        internal override void FillTagConfigurationInfo()
        {
            base.FillTagConfigurationInfo();
            this.ConfigurationInfo.ItemName = this.ItemName;
            // The DDE input conversion value is passed through unchanged as the tag's scaling.
            this.ConfigurationInfo.Scaling = this.InputConversion;
        }

        /// <summary>
        /// base extended properties
        /// </summary>
        internal override void FillExtendedProperties()
        {
            base.FillExtendedProperties();
            // Item and AccessName extended properties are added only when their values are not
            // blank. The base properties always come first.
            if (!string.IsNullOrWhiteSpace(this.ItemName))
            {
                this.ConfigurationInfo.TagExtendedProperties.Add(new IDASConfiguration.TagExtendedPropertyInfo()
                {
                    Name = Constants.ITEMNAMEEXTENDEDPROPERTY,
                    ExtendedPropertyType = TagExtendedPropertyType.String.ToString(),
                    Value = this.ItemName
                });
            }

            if (!string.IsNullOrWhiteSpace(AccessName))
            {
                this.ConfigurationInfo.TagExtendedProperties.Add(new IDASConfiguration.TagExtendedPropertyInfo()
                {
                    Name = "AccessName",
                    ExtendedPropertyType = TagExtendedPropertyType.String.ToString(),
                    Value = this.AccessName
                });
            }
        }
    }
}
