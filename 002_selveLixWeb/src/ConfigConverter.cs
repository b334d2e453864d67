/*
 * Lets JavaScriptSerializer turn a ConfigHandler into JSON by reflecting over its public
 * properties; unless FullSerialization is set, three of them are left out.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Collections.ObjectModel;


namespace dalroTo
{
    /// <summary>
    /// Holds one web part setting as three strings, each starting as empty rather than null.
    /// </summary>
    class ConfigItem
    {
        public string WebPart = "";
        public string Property = "";
        public string Value = "";
    }

    class ConfigConverter : JavaScriptConverter
    {
        /// <summary>
        /// When false, StylesOuterArea, ExcludeFilter and ExcludeFilterURL are skipped during
        /// serialization.
        /// </summary>
        public bool FullSerialization { get; set; }
        public override IEnumerable<Type> SupportedTypes
        {
            get { return new ReadOnlyCollection<Type>(new List<Type>(new Type[] { typeof(ConfigHandler) })); }
        }

        /// <summary>
        /// Copies each public property's name and current value into the dictionary the serializer
        /// writes out; an object that is not a ConfigHandler yields an empty dictionary, so an
        /// empty JSON object.
        /// </summary>
        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            ConfigHandler config = obj as ConfigHandler;

            if (config != null)
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                foreach (var property in config.GetType().GetProperties())
                {
                    if (!FullSerialization)
                    {
                        if (property.Name.Equals("StylesOuterArea"))
                            continue;

                        if (property.Name.Equals("ExcludeFilter"))
                            continue;

                        if (property.Name.Equals("ExcludeFilterURL"))
                            continue;

                    }
                    dictionary.Add(property.Name, property.GetValue(config, null));
                }
                return dictionary;
            }

            return new Dictionary<string, object>();
        }

        public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
        {
            return null;
        }
    }
}
