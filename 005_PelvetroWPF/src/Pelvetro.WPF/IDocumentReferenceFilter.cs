using System.Collections.Generic;

using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// A filter over the document's reference list (full text, date, tag, or a list of filters).
    /// </summary>
    public interface IDocumentReferenceFilter
    {
        bool Enabled { get; }

        IEnumerable<MathOnlyObj> ApplyFilter(IEnumerable<MathOnlyObj> referenceList);
    }
}
