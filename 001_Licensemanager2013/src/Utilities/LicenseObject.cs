/*
 * Data contract for one license, each field a string marked DataMember for serialization; Form1
 * builds it from decrypted text and files it under productkey.
 */
using System.Web;
using System.Runtime.Serialization;

namespace License_Manager
{
    [DataContract]
    public class LicenseObject
    {
        #region WCF Members
        [DataMember]
        public string key { get; set; }
        [DataMember]
        public string product { get; set; }
        [DataMember]
        public string productkey { get; set; }
        [DataMember]
        public string type { get; set; }
        [DataMember]
        public string environmentkey { get; set; }
        [DataMember]
        public string issued { get; set; }
        [DataMember]
        public string until { get; set; }
        [DataMember]
        public string expires { get; set; }
        #endregion
    }
}
