/*
 * Ordered list of MetaItems with an optional name. The protocol parser builds one for each
 * bracketed list, and ToString writes the list back in bracket form.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BriraTor.InformantAPI
{
    public class MetaList:MetaItem, IEnumerable<MetaItem>
    {
        Identifier fIdentifier;

        /// <summary>
        /// The getter returns the identifier's text, and the setter replaces the identifier.
        /// </summary>
        public string Name 
        { 
            get {return fIdentifier.ToString();}
            set { fIdentifier = new Identifier(value); }
        }

        List<MetaItem> MetaValues;
        
        /// <summary>
        /// An unnamed list has an empty name, which ToString treats as no name.
        /// </summary>
        public MetaList():this("")
        {
        }

        public MetaList(string name)
        {
            fIdentifier = new Identifier(name);
            MetaValues = new List<MetaItem>();
        }

        /// <summary>
        /// Counts only direct items, so a nested list counts as one item.
        /// </summary>
        public int Length()
        {
            return MetaValues.Count();
        }

        public void SetName(Identifier name)
        {
            fIdentifier = name;
        }

        public void Add(MetaItem item)
        {
            MetaValues.Add(item);
        }

        public void RemoveAt(int index)
        {
            MetaValues.RemoveAt(index);
        }

        IEnumerator<MetaItem> IEnumerable<MetaItem>.GetEnumerator()
        {
            return MetaValues.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return MetaValues.GetEnumerator();
        }

        public MetaItem this[int index]
        {
            get { return MetaValues[index]; }
        }

        /// <summary>
        /// An empty name gives '[' alone, while any other name gives the name's Build output
        /// followed by '=['. Each item's Build output is followed by '~', so items A and B give
        /// [A~B].
        /// </summary>
        public override string ToString()
        {
            string StrResult = "";

            if (fIdentifier.Value == "")
                StrResult = "[";
            else
                StrResult = fIdentifier.Build() + "=[";

            MetaValues.ForEach(delegate(MetaItem MetaI)
            {
                StrResult += MetaI.Build() + "~";
            });

            // Only the trailing separator goes, not a '~' that ends the last item's own text.
            return StrResult.Substring(0, StrResult.Length - (MetaValues.Count > 0 ? 1 : 0)) + "]";
        }
    }
}
