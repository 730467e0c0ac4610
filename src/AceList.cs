/*
 * A List<T> that can write itself into an XmlElement and rebuild itself from one. The static
 * constructor decides, for each closed T, how items are stored. If T implements ISaveable, each
 * item writes and loads its own element; otherwise T must have a public static Parse(string), and
 * each item is stored as an Item element holding its ToString text. The list's own properties go
 * through SaveableHelper, and Clone makes a shallow copy through the runtime type's parameterless
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace Solvelin.Ace 
{
    [Serializable]
    public class AceList<T> : List<T>, IMziObject, ISaveable, ICloneable
    {
        private string m_Id ;
        /// <summary>
        /// Runs once per closed type; ISaveable types return early and leave m_ParseMethod null,
        /// which IsSaveable reads as the saveable case.
        /// </summary>
        static AceList()
        {
            if ( typeof( ISaveable ).IsAssignableFrom( typeof( T ) ) ) return;

            Type type = typeof( T ); 
            // FlattenHierarchy lets an inherited public static Parse count; the signature must
            // take exactly one string, e.g. int.Parse(string) for AceList<int>.
            m_ParseMethod = type.GetMethod( "Parse", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy, null,
                new Type[] { typeof( string ) }, null );

            // Because this throws inside the type initializer, the first use of AceList<T> for
            // such a T throws TypeInitializationException wrapping this exception.
            if ( null == m_ParseMethod )
                throw new Lanralin.AceException( "No parse method for type T and T is not ISaveable" );
        }

        private static bool IsSaveable
        {
            get
            {
                return null == m_ParseMethod;
            }
        }

        protected AceList() : base() {}
        #region IMziObject Members

        public virtual string Id
        {
            get 
            {
                // Lazily builds a fallback id from the runtime type's full name and its hash code,
                // then caches it so that later reads return the same string.
                if ( string.IsNullOrEmpty( m_Id ) )
                    m_Id = string.Format( "{0}.{1}", GetType().FullName, GetHashCode() );
                return m_Id;
            } 
            protected internal set { m_Id = value; }
        }


    	public event EventHandler PropertyChanged;

        /// <summary>
        /// Returns null rather than an empty list, so callers must check for null.
        /// </summary>
        public virtual List<ICommand> GetCurrentCommands(object caller)
        {
            return null;
        }

        protected void OnPropertyChanged()
        {
            if ( null != PropertyChanged )
                PropertyChanged( this, EventArgs.Empty );
        }

        #endregion

        #region ISaveable Members

        public string Caption
        {
            get { return "רשימת אובייקטים"; }
            set { }
        }

        public bool DoSave
        {
            get { return true; }
        }

        public virtual XmlElement GetXmlElement(XmlDocument doc, SaveableOption saveableOption)
        {
            SaveableHelper sh = new SaveableHelper( this );

            switch ( saveableOption )
            {
                case SaveableOption.IdentityOnly:
                    // The callback marks every property other than Id as handled, and goto default
                    // then reuses the shared path below.
                    sh.PropertyCallback = new SaveableHelper.SaveablePropertyCallback( IdentityOnlyPropertyCallback );
                    goto default;
                case SaveableOption.Explicit:
                    throw new NotImplementedException( "SaveableOption.Explicit" );
                case SaveableOption.Default:
                default:
                    sh.WhiteList.Add( "Id" );
                    // Serializing fires before the helper reads the properties, so a handler can
                    // adjust state that ends up in the element.
                    if ( null != Serializing )
                        Serializing( this, EventArgs.Empty );
                    XmlElement listElement = sh.GetXmlElement( doc );

                    // Only the id is needed. Skip the items
                    if ( saveableOption == SaveableOption.IdentityOnly )
                        return listElement;

                    // Saveable items each append their own element and receive the same option.
                    // Other items become Item elements holding their ToString text, which
                    // LoadFromElement turns back into values through Parse.
                    if ( IsSaveable )
                    {
                        foreach ( T sa in this )
                        {
                            XmlElement itemElement = ( sa as ISaveable ).GetXmlElement( doc, saveableOption );
                            listElement.AppendChild( itemElement );
                        }
                    }
                    else
                    {
                        foreach ( T t in this )
                        {
                            XmlElement ele = doc.CreateElement( "Item" );
                            XmlText txt = doc.CreateTextNode( t.ToString() );
                            ele.AppendChild( txt );
                            listElement.AppendChild( ele );
                        }
                    }
                    return listElement;
            }
        }

        /// <summary>
        /// Shortcut for the Default option.
        /// </summary>
        public virtual XmlElement GetXmlElement(XmlDocument doc)
        {
            return GetXmlElement( doc, SaveableOption.Default );
        }


        private void IdentityOnlyPropertyCallback( SaveableHelper.SaveablePropertyInfo spi )
        {
            if (spi.PropertyName != "Id")
                spi.Handled = true;
        }

    	public event EventHandler Serializing;

        public virtual void LoadFromElement(XmlElement xmlElement)
        {
            var sh = new SaveableHelper(this) ;
            // Loading replaces the contents rather than appending to them, so existing items are
            // dropped first.
            Clear();

            foreach (XmlNode node in xmlElement.ChildNodes)
            {
                // Text, whitespace and comment nodes between the children are ignored.
                if ( node.NodeType != XmlNodeType.Element) continue ;

                var element = node as XmlElement;

                if (IsSaveable)
                {
                    object o = SaveableHelper.CreateBareFromElement(element);

                    // A child element that does not produce a T is skipped instead of failing the
                    // load.
                    if ( !( o is T ) ) continue ;

                    T t = (T)o;

                    (t as ISaveable).LoadFromElement(element);
                    Add( t );
                }
                else
                {
                    string txt = element.InnerText;
                    // Invokes the Parse method found by the static constructor; a parse failure
                    // surfaces as a TargetInvocationException wrapping the parser's own exception.
                    object o = m_ParseMethod.Invoke(null, new object[] { txt });
                    T t = (T)o;
                    Add(t);
                }
            }

            // Once the items are in, the helper restores the list's own properties from the same
            // element.
            sh.LoadProperties( xmlElement ) ;
        }

        #endregion


        /// <summary>
        /// Set by the static constructor only when T is not ISaveable; it stays null otherwise.
        /// </summary>
        private static MethodInfo m_ParseMethod;
        #region ICloneable Members

        /// <summary>
        /// The copy is shallow, so its items are shared with the source rather than cloned, and the
        /// copy builds its own Id. The runtime type must declare a public parameterless
        /// constructor, because GetConstructor(Type.EmptyTypes) finds only public constructors and
        /// AceList's own constructor is protected.
        /// </summary>
        public virtual object Clone()
        {
            var ci = GetType().GetConstructor( Type.EmptyTypes ) ;
            AceList<T> l = ci.Invoke( new object[ 0 ] ) as AceList<T>;
            foreach ( T t in this )
                l.Add( t ) ;
            return l ;
        }

        #endregion
    }
}
