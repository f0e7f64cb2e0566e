/*
 * Defines the JSON shapes of a URL list, where Required.Always makes deserialization fail if an
 * entry's URL, Location or AccessMandatory is missing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PublisherDiagnostics
{
    public class UrlList
    {
        [JsonProperty("URLs", Required = Required.Always)]
        public List<Url> Urls { get; set; }
    }

    public class Url
    {
        [JsonProperty("URL", Required = Required.Always)]
        public Uri Address { get; set; }

        [JsonProperty("Location", Required = Required.Always)]
        public string Location { get; set; }

        [JsonProperty("AccessMandatory", Required = Required.Always)]
        public bool AccessMandatory { get; set; }
    }
}
