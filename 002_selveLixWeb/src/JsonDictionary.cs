using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web.Script.Serialization;

namespace dalroTo
{
    // Any JSON object that DataContractJsonSerializer reads: its members are kept as extension data
    // and handed out as a dictionary (bool, int, decimal, string, nested dictionaries and arrays)
    [DataContract]
    public class JsonDictionary : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// The serializer writes the extension data back out as JSON text. JavaScriptSerializer
        /// then parses that text into plain dictionaries, arrays and values.
        /// </summary>
        public Dictionary<string, object> GetDictionary
        {
            get
            {
                // The class declares no data members, so every JSON member lands in ExtensionData.
                using (MemoryStream ms = new MemoryStream())
                {
                    new DataContractJsonSerializer(typeof(JsonDictionary)).WriteObject(ms, this);
                    Dictionary<string, object> members = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(ms.ToArray()));
                    // Mono writes an empty text of extension data as an empty object: hand it on as the text
                    foreach (string name in new List<string>(members.Keys))
                        if (members[name] is Dictionary<string, object> && ((Dictionary<string, object>)members[name]).Count == 0) members[name] = "";
                    return members;
                }
            }
        }
    }
}
