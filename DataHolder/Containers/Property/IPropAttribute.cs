using System;

namespace DataHolder.Containers.Property
{
    /// <summary>
    /// Interface for the Attribute object of the generic property
    /// the object uses this interface to discover the Attributes and to
    /// use them for his own purposes, not the programmer.
    /// A programmer can create CUSTOM Attributes for his own objects (Properties);
    /// </summary>
    public interface IPropAttribute
    {
        /// <summary>
        /// The name property of the attribute.
        /// We recommend that the name to be unique for an instance of a class. 
        /// </summary>
        String Name
        {
            // Only a getter is declared, so each implementation fixes its own name. Nothing here
            // enforces the recommended uniqueness.
            get;
        }


    }
}
