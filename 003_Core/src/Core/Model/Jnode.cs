/*
 * Serializable tree node for data-contract serializers, with single-letter member names to keep
 * the output short; children nest further Jnodes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace selveLix
{
    [DataContract]
    public class Jnode
    {
        /// <summary>
        /// id, title and href leave EmitDefaultValue at its default, so they are written even when
        /// null.
        /// </summary>
        [DataMember(Name = "A")]
        public string id { get; set; }

        [DataMember(Name = "B")]
        public string title { get; set; }

        [DataMember(Name = "C")]
        public string href { get; set; }

        /// <summary>
        /// With EmitDefaultValue false, unset members are left out of the output: null strings and
        /// lists, and ints equal to 0.
        /// </summary>
        [DataMember(Name = "D", IsRequired = false, EmitDefaultValue = false)]
        public string icon { get; set; }

        [DataMember(Name = "E", IsRequired = false, EmitDefaultValue = false)]
        public int state { get; set; }

        [DataMember(Name = "F", IsRequired = false, EmitDefaultValue = false)]
        public int selected { get; set; }

        [DataMember(Name = "G", IsRequired = false, EmitDefaultValue = false)]
        public int postback { get; set; }

        [DataMember(Name = "H", IsRequired = false, EmitDefaultValue = false)]
        public List<Jnode> children { get; set; }

        [DataMember(Name = "I", IsRequired = false, EmitDefaultValue = false)]
        public string description { get; set; }
    }
}
