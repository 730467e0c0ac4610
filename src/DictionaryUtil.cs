using System;
using System.Collections.Generic ;

namespace Solvelin.Ace 
{
    public static class DictionaryUtil 
    {
        #region IEqualable<Dictionary> Members

        /// <summary>
        /// Determines whether the specified <see cref="Dictionary&lt;Tkey, Tvalue&gt;"/> is equal to the current <see cref="Dictionary&lt;Tkey,Tvalue&gt;"/>.
        /// </summary>
        /// <param name="dic2">The dictionary to compare.</param>
        /// <returns>Returns <c>true</c> if the values are equal.</returns>
        public static bool EqualsTo< Tkey, Tvalue >( this Dictionary< Tkey, Tvalue > dic1, Dictionary< Tkey, Tvalue > dic2 )
        {
            if ( dic1 == null && dic2 == null ) return true ;
            if ( dic1 == null || dic2 == null ) return false ;

            // With equal counts, every dic1 key found in dic2 means the key sets match, so dic2
            // need not be walked.
            if ( dic1.Count != dic2.Count ) return false ;

            foreach ( Tkey key in dic1.Keys )
            {
                Tvalue value ;
                if ( ! dic2.TryGetValue( key, out value ) )
                    return false ;

                Tvalue val = dic1[ key ] ;
                // A null value in dic1 matches only a null value in dic2; calling Equals on it
                // would throw.
                if ( val == null )
                {
                    if ( value != null ) return false ;
                }
                else if ( ! val.Equals( value ) ) return false ;
            }

            return true ;
        }
        #endregion
    }
}
