using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace BriraTor.ReportGui
{
    // Kombinerer ObservabelCollection og IComperable for å få sortert en visnings-liste.
    // Bind til den ordnede listen, vil gi automatisk sortering.
    internal static class Extensions
    {
        public static void Sort<T>(this ObservableCollection<T> collection) where T : IComparable
        {
            // Moves items in place instead of replacing the collection, so bindings stay attached.
            var sorted = collection.OrderBy(x => x).ToList();

            for (int i = 0; i < sorted.Count(); i++)
                collection.Move(Array.IndexOf(collection.ToArray(), sorted[i], i), i);
        }
    }
}
