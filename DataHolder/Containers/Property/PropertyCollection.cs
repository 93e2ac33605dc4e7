/*
 * Holds an array of generic data properties together with a dictionary from property name to array
 * position, so a property can be read by index or by name. Both constructors copy the given arrays
 * into a new array and then build the name index. The integer indexer's setter rebuilds that index
 * after each replacement. Clone builds a new collection over a copy of the current array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DataHolder.Containers.Property;
using DataHolder.Interfaces;
using DataHolder.Exceptions;

namespace DataHolder.Containers.Property
{
    public sealed class PropertyCollection : ICollection, ICloneable
    {
        #region Variables
        private GenericDataProperty[] _Properties;
        private Dictionary<string, int> PropNamesSpeeder;
        #endregion

        #region PropertyCollection constructors
        public PropertyCollection(GenericDataProperty[] initProp)
        {
            // A null array is rejected before any copying; an empty array is accepted and gives an
            // empty collection.
            if (initProp == null)
                throw new DataHolderPropertyException("PropertyCollection Constructor parameter Error, Properties are not set");

            this._Properties = new GenericDataProperty[initProp.Length];
            initProp.CopyTo(this._Properties, 0);

            this.InitPropNamesSpeeder();
        }

        public PropertyCollection(PropertyCollection ExistingProperty, GenericDataProperty[] newProp)
        {
            if (newProp == null)
                throw new DataHolderPropertyException("PropertyCollection Constructor parameter Error, Properties are not set");

            // The new array holds both sets: with 3 existing and 2 new properties it has 5 slots,
            // the existing ones at 0 to 2 and the new ones at 3 and 4.
            _Properties = new GenericDataProperty[ExistingProperty.Count + newProp.Length];
            ExistingProperty.CopyTo(_Properties, 0);
            newProp.CopyTo(this._Properties, ExistingProperty.Count);

            this.InitPropNamesSpeeder();
        }

        private void InitPropNamesSpeeder()
        {
            this.PropNamesSpeeder = new Dictionary<string, int>(_Properties.Length);

            for (int i = 0; i < this._Properties.Length; i++)
            {
                // Assigning through the indexer instead of Add means a repeated name does not
                // throw; the later position wins, so for names A, B, A the name A maps to index 2.
                PropNamesSpeeder[this._Properties[i].PropertyName] = i;
            }
        }
        #endregion

        #region ICollection Members

        public bool IsSynchronized
        {
            get { return false; }
        }

        public int Count
        {
            get { if (this._Properties == null) return 0; return this._Properties.Length; }
        }

        public void CopyTo(Array array, int index)
        {
            if (this._Properties == null)
                return;

            _Properties.CopyTo(array, index);
        }

        public object SyncRoot
        {
            get { if (this._Properties == null) return null; return this._Properties.SyncRoot; }
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return _Properties.GetEnumerator();
        }

        #endregion        

        #region Alegator To Interface
        public GenericDataProperty this[string PropName]
        {
            get
            {
                // An unknown name gives null, while IndexOf throws KeyNotFoundException for a
                // missing name and the integer indexer throws for an out-of-range position.
                if (PropNamesSpeeder.ContainsKey(PropName))
                    return _Properties[PropNamesSpeeder[PropName]];
                else
                    return null;
            }
        }

        public GenericDataProperty this[int index]
        {
            get { return _Properties[index]; }
            // The name index is rebuilt, so name lookups follow the replaced property.
            set { _Properties[index] = value; InitPropNamesSpeeder(); }
        }

        #endregion

        #region Public Method
        public bool Contains(String value)
        {
            return PropNamesSpeeder.ContainsKey(value);
        }

        public int IndexOf(String value)
        {
            return PropNamesSpeeder[value];
        }

        public Object Clone()
        {
            PropertyCollection ESchemaClone = new PropertyCollection(this._Properties);

            return ESchemaClone;
        }
        #endregion
    }


}
