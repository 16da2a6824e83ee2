namespace MelbeNix.Licensing
{
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Text;
    
    /// <summary>
    /// Data contract sent as JSON; member names become JSON keys, so renaming a property changes
    /// the wire format.
    /// </summary>
    [DataContract]
    class ActivatedLicense
    {
        internal ActivatedLicense()
        {
        }

        [DataMember]
        public string SerialCode {get; set;}
        [DataMember]
        public string MachineCode { get; set; }
        [DataMember]
        public string IPAddress { get; set; }
        [DataMember]
        public string UserData { get; set; }

        public string ToJson()
        {
            MemoryStream stream1 = new MemoryStream();
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ActivatedLicense));
            ser.WriteObject(stream1, this);
            byte[] json = stream1.ToArray();
            stream1.Close();
            // The serializer writes UTF-8, so decoding with the same encoding returns the text
            // unchanged.
            return Encoding.UTF8.GetString(json, 0, json.Length);
        }

        public static ActivatedLicense FromJson(string json)
        {
            ActivatedLicense tmp = new ActivatedLicense();
            MemoryStream stream1 = new MemoryStream(Encoding.UTF8.GetBytes(json));
            // Returns null if the JSON does not deserialize to this type, and invalid JSON throws.
            ActivatedLicense license = new DataContractJsonSerializer(tmp.GetType()).ReadObject(stream1) as ActivatedLicense;
            stream1.Close();
            return license;
        }
    }
}
