/*
 * One name/value pair stored as GenericData: NewPropertyCollection declares the string properties
 * ParamName and ParamValue, and the typed properties read and write them through the indexer under
 * those names. A getter gives null when the stored value is not a string.
 */
using System;
using DataHolder.Containers;
using DataHolder.Containers.Property;

namespace fwptt.Data
{
    /// <summary>
    /// One name/value pair of a request's query string or POST data.
    /// </summary>
    [Serializable]
    public class RequestParam : GenericData
    {
        protected override PropertyCollection NewPropertyCollection
        {
            get
            {
                return new PropertyCollection(new GenericDataProperty[] {
                    new Property("ParamName", typeof(string)),
                    new Property("ParamValue", typeof(string)) });
            }
        }

        public string ParamName
        {
            get { return this["ParamName"] as string; }
            set { this["ParamName"] = value; }
        }

        public string ParamValue
        {
            get { return this["ParamValue"] as string; }
            set { this["ParamValue"] = value; }
        }
    }
}
