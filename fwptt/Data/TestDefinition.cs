using System;
using DataHolder.Containers;
using DataHolder.Containers.Property;

namespace fwptt.Data
{
    /// <summary>
    /// A recorded test: the requests made, in the order they were made.
    /// </summary>
    [Serializable]
    public class TestDefinition : GenericData
    {
        protected override PropertyCollection NewPropertyCollection
        {
            get
            {
                return new PropertyCollection(new GenericDataProperty[] {
                    new TypedProperty("Requests", typeof(GenericDataCollection<Request>)) });
            }
        }

        public GenericDataCollection<Request> Requests
        {
            get { return (GenericDataCollection<Request>)this["Requests"]; }
        }
    }
}
