/*
 * Typed wrapper over the non-generic GenericDataCollection: items are cast to GD on read, list
 * calls are forwarded to the base, and a default view is created on first use and disposed with
 * the collection.
 */
using System;
using System.ComponentModel;

using System.Runtime.Serialization;

using DataHolder.Containers.ParentActions;

namespace DataHolder.Containers
{
    public class GenericDataCollection<GD> : GenericDataCollection where GD : GenericData
    {
        protected GenericDataCollectionView<GD> l_defaultView = null;
        
        public GenericDataCollection()
            : base()
        {}

        public GenericDataCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// The getter casts, so an item that is not a GD throws on read.
        /// </summary>
        public GD this[int index]
        {
            get { return (GD)GetObjectAt(index); }
            set { SetObjectAt(index, value); }
        }

        public void Add(GD value)
        {
            base.Add(value);
        }

        public int IndexOf(GD value)
        {
            return base.IndexOf(value);
        }

        public void Insert(int index, GD value)
        {
            base.Insert(index, value);
        }

        public void Remove(GD value)
        {
            base.Remove(value);
        }

        public bool Contains(GD value)
        {
            return base.Contains(value);
        }

        public override Type GenericDataType
        {
            get { return typeof(GD); }
        }

        protected override BaseGenericDataCollectionView GetDefaultView()
        {
            return DefaultView;
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            if (l_defaultView != null)
                l_defaultView.Dispose();
            l_defaultView = null;
            
        }

        [Browsable(false)]
        public GenericDataCollectionView<GD> DefaultView
        {
            // Created on first access and cached until OnDispose disposes and clears it.
            get
            {
                if (l_defaultView == null)
                    l_defaultView = new GenericDataCollectionView<GD>(this, true, true, true);
                return l_defaultView;
            }
        }

     

    }

}
