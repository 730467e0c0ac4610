using System;

namespace Solvelin.Ace
{
    /// <summary>
    /// contains saveable objects, all of which are saved with empty ids.
    /// Conceptually this represents a list of name-attribute pairs where
    /// the name is the type of the inner object and the attributes
    /// are the properties that are explicitely marked <see cref="Attribute"/>
    /// with <see cref="AttributeStatus"/> <c>Saved</c>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class AnonymousAceCollection<T> : AceCollection<T>
        where T : ISaveable
    {
        //the id is overriden so it will not get exported
        [Saveable]
        public override string Id
        {
            get { return string.Empty; }
            protected internal set { }
        }
    }
}
