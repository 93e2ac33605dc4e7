/*
 * A recorded request held as GenericData: its values live in the property collection that
 * NewPropertyCollection declares, and each typed property reads or writes that collection through
 * the string indexer under the same name. Program prints these fields, maps the four scalar ones
 * to the Request table and filters on RequestType.
 */
using System;
using DataHolder.Containers;
using DataHolder.Containers.Property;

namespace fwptt.Data
{
    /// <summary>
    /// One recorded browser request: its place in the recording, the URL without its query, the
    /// port, the method and the parsed query and POST data.
    /// </summary>
    [Serializable]
    public class Request : GenericData
    {
        protected override PropertyCollection NewPropertyCollection
        {
            get
            {
                // Index and Port start at 0, so their (int) getters can unbox a value before one
                // is ever set. The names here are also the field names used in Program.Save and in
                // its filter.
                return new PropertyCollection(new GenericDataProperty[] {
                    new Property("Index", typeof(int), 0),
                    new Property("URL", typeof(string)),
                    new Property("Port", typeof(int), 0),
                    new Property("RequestType", typeof(string)),
                    new TypedProperty("QueryParams", typeof(GenericDataCollection<RequestParam>)),
                    new TypedProperty("PostParams", typeof(GenericDataCollection<RequestParam>)) });
            }
        }

        public int Index
        {
            get { return (int)this["Index"]; }
            set { this["Index"] = value; }
        }

        public string URL
        {
            get { return this["URL"] as string; }
            set { this["URL"] = value; }
        }

        public int Port
        {
            get { return (int)this["Port"]; }
            set { this["Port"] = value; }
        }

        public string RequestType
        {
            get { return this["RequestType"] as string; }
            set { this["RequestType"] = value; }
        }

        public GenericDataCollection<RequestParam> QueryParams
        {
            get { return (GenericDataCollection<RequestParam>)this["QueryParams"]; }
            set { this["QueryParams"] = value; }
        }

        public GenericDataCollection<RequestParam> PostParams
        {
            get { return (GenericDataCollection<RequestParam>)this["PostParams"]; }
            set { this["PostParams"] = value; }
        }
    }
}
