using System;

namespace Solvelin
{
    /// <summary>
    /// a struct of two items of type <see cref="T"/> and <see cref="U"/>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="U"></typeparam>
    [Serializable()]
    public struct Pair<T, U>
    {
        /// <summary>
        /// the first item
        /// </summary>
        public T One;
        /// <summary>
        /// the second item
        /// </summary>
        public U Two;

        /// <summary>
        /// creates a pair with specified elemnts
        /// </summary>
        /// <param name="t"></param>
        /// <param name="u"></param>
        public Pair(T t, U u)
        {
            One = t;
            Two = u;
        }

        /// <summary>
        /// determines equality of two pairs, returns true
        /// if <c>One.Equals(that.One) and Two.Equals(that.Two)</c>
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (!(obj is Pair<T, U>)) return false;

            return Equals((Pair<T, U>)obj);
        }

        /// <summary>
        /// determines equality of two pairs, returns true
        /// if <c>One.Equals(that.One) and Two.Equals(that.Two)</c>
        /// </summary>
        /// <param name="that"></param>
        /// <returns></returns>
        public bool Equals(Pair<T, U> that)
        {
            // A null field equals only null; otherwise T's Equals decides.
            if (this.One != null)
            {
                if (!this.One.Equals(that.One))
                    return false;
            }
            else if (that.One != null)
                return false;

            if (this.Two != null)
            {
                if (!this.Two.Equals(that.Two))
                    return false;
            }
            else if (that.Two != null)
                return false;

            return true;
        }

        /// <summary>
        /// gets the hash code of the item. Just <c>One.GetHashCode() ^ Two.GetHashCode()</c>
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // XOR is symmetric, so Pair(a,b) and Pair(b,a) hash alike when the types match; equal
            // fields cancel to 0.
            int val = 0;
            if (One != null)
                val = One.GetHashCode();
            if (Two != null)
                val ^= Two.GetHashCode();
            return val;
        }
    }

    /// <summary>
    /// An implementation of <see cref="IComparable&lt;Pair&lt;T,U&gt;&gt;"/>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="U"></typeparam>
    public struct CPair<T, U> : IComparable<CPair<T, U>>
        where T : IComparable<T>
        where U : IComparable<U>
    {
        /// <summary>
        /// the first item
        /// </summary>
        public T One;
        /// <summary>
        /// the second item
        /// </summary>
        public U Two;

        /// <summary>
        /// creates a pair with specified elemnts
        /// </summary>
        /// <param name="t"></param>
        /// <param name="u"></param>
        public CPair(T t, U u)
        {
            One = t;
            Two = u;
        }

        #region IComparable<Pair<T,U>> Members

        /// <summary>
        /// <inheritdoc cref="IComparable&lt;T&gt;.CompareTo"/>
        /// </summary>
        /// <param name="that"></param>
        /// <returns></returns>
        public int CompareTo(CPair<T, U> that)
        {
            // Null sorts before any non-null value; One decides first and Two breaks ties.
            bool d1 = this.One != null;
            bool d2 = that.One != null;
            
            if (d1 && !d2) return 1;
            if (!d1 && d2) return -1;
            if (d1 && d2)
            {
                // Ordering by One alone can disagree with Equals if T's CompareTo and Equals
                // disagree.
                int oneComp = this.One.CompareTo(that.One);
                if (oneComp != 0)
                    return oneComp;
            }

            bool e1 = this.Two != null;
            bool e2 = that.Two != null;

            if (e1 && !e2) return 1;
            if (!e1 && e2) return -1;

            if (e1 && e2)
                return Two.CompareTo(that.Two);

            return 0;
        }

        #endregion

        /// <summary>
        /// determines equality of two pairs, returns true
        /// if <c>One.Equals(that.One) and Two.Equals(that.Two)</c>
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (!(obj is CPair<T, U>)) return false;

            return Equals((CPair<T, U>)obj);
        }

        /// <summary>
        /// determines equality of two pairs, returns true
        /// if <c>One.Equals(that.One) and Two.Equals(that.Two)</c>
        /// </summary>
        /// <param name="that"></param>
        /// <returns></returns>
        public bool Equals(CPair<T, U> that)
        {
            if (this.One != null)
            {
                if (!this.One.Equals(that.One))
                    return false;
            }
            else if (that.One != null)
                return false;

            if (this.Two != null)
            {
                if (!this.Two.Equals(that.Two))
                    return false;
            }
            else if (that.Two != null)
                return false;

            return true;
        }

        /// <summary>
        /// gets the hash code of the item. Just <c>One.GetHashCode() ^ Two.GetHashCode()</c>
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            int val = 0;
            if (One != null)
                val = One.GetHashCode();
            if (Two != null)
                val ^= Two.GetHashCode();
            return val;
        }
    }

    /// <summary>
    /// a struct of three items of type <see cref="T"/>, <see cref="U"/>, <see cref="V"/>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="U"></typeparam>
    /// <typeparam name="V"></typeparam>
    public struct Triplet<T, U, V>
    {
        /// <summary>
        /// the first item
        /// </summary>
        public T One;
        /// <summary>
        /// the second item
        /// </summary>
        public U Two;
        /// <summary>
        /// the third item
        /// </summary>
        public V Three;

        /// <summary>
        /// creates a pair with specified elemnts
        /// </summary>
        /// <param name="t"></param>
        /// <param name="u"></param>
        /// <param name="v"></param>
        public Triplet(T t, U u, V v)
        {
            One = t;
            Two = u;
            Three = v;
        }

        /// <summary>determines equality of two pairs, returns true
        /// if <c>One.Equals(that.One), Two.Equals(that.Two) and Three.Equals(that.Three)</c>
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (!(obj is Triplet<T, U, V>)) return false;

            return Equals((Triplet<T, U, V>)obj);
        }

        /// <summary>
        /// determines equality of two pairs, returns true
        /// if <c>One.Equals(that.One), Two.Equals(that.Two) and Three.Equals(that.Three)</c>
        /// </summary>
        /// <param name="that"></param>
        /// <returns></returns>
        public bool Equals(Triplet<T, U, V> that)
        {
            if (this.One != null)
            {
                if (!this.One.Equals(that.One))
                    return false;
            }
            else if (that.One != null)
                return false;

            if (this.Two != null)
            {
                if (!this.Two.Equals(that.Two))
                    return false;
            }
            else if (that.Two != null)
                return false;

            if (this.Three != null)
            {
                if (!this.Three.Equals(that.Three))
                    return false;
            }
            else if (that.Three != null)
                return false;

            return true;
        }

        /// <summary>
        /// gets the hash code of the item. Just <c>One.GetHashCode() ^ Two.GetHashCode() ^ Three.GetHashCode()</c>
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // XOR of three hashes; equal fields cancel, for example (x,x,y) hashes the same as y
            // alone.
            int val = 0;
            if (One != null)
                val = One.GetHashCode();
            if (Two != null)
                val ^= Two.GetHashCode();
            if (Three != null)
                val ^= Three.GetHashCode();
            return val;
        }
    }
}
