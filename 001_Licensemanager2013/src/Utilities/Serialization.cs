/*
 * Converts licences and licence-server messages to and from JSON with DataContractJsonSerializer;
 * the DataMember property names become the JSON keys. Text is UTF-8 both ways. GetString gives a
 * licence as JSON text for storing, and GetBuffer gives a request as bytes for sending.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace License_Manager
{
    // The request sent to the licence server
    [DataContract]
    public class MessageOutObject
    {
        [DataMember]
        public string action { get; set; }
        [DataMember]
        public string key { get; set; }
        [DataMember]
        public string environmentkey { get; set; }
    }

    // The licence server's answer: "success" with the encrypted licence, or a refusal
    [DataContract]
    public class MessageInObject
    {
        [DataMember]
        public string message { get; set; }
        [DataMember]
        public string objectstring { get; set; }
    }

    public static class Serialization
    {
        public static LicenseObject GetLicenseObject(string json) { return Read<LicenseObject>(json); }

        public static MessageInObject GetMessageInObject(string json) { return Read<MessageInObject>(json); }

        public static string GetString(LicenseObject license) { return Encoding.UTF8.GetString(Write(license)); }

        public static byte[] GetBuffer(MessageOutObject m) { return Write(m); }

        static T Read<T>(string json)
        {
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
        }

        static byte[] Write<T>(T value)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(ms, value);
                return ms.ToArray();
            }
        }
    }
}
