using System;

namespace Solvelin.Ace
{
    /// <summary>
    /// A collection of <see cref="NamedProperty"/>
    /// </summary>
    public class NamedPropertyCollection : AnonymousAceCollection<NamedProperty>, ICloneable
    {
        public NamedPropertyCollection()
        {
        }

        /// <summary>
        /// sets the value of the (first) property with the specified name
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public void SetValue(string propertyName, Object value)
        {
            foreach (NamedProperty np in this)
            {
                // Case-insensitive, as in GetValue; a missing name is ignored.
                if (string.Compare(np.Name, propertyName, true) == 0)
                {
                    np.Value = value;
                    return;
                }
            }
        }

        /// <summary>
        /// gets the value of the (first) property with the specified name
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public Object GetValue(string propertyName)
        {
            foreach (NamedProperty np in this)
            {
                // Case-insensitive; the first match wins when names repeat.
                if (string.Compare(np.Name, propertyName, true) == 0)
                    return np.Value;
            }

            //return null if doesnt exist
            return null;
        }

        /// <summary>
        /// clones this collection, and all the inner properties, and returns it
        /// </summary>
        /// <returns></returns>
        public Object Clone()
        {
            NamedPropertyCollection clone = new NamedPropertyCollection();
            foreach (NamedProperty np in this)
            {
                // Each property is cloned, so values that implement ICloneable are independent of
                // the source.
                clone.Add(np.Clone() as NamedProperty);
            }
            return clone;
        }
    }
}
