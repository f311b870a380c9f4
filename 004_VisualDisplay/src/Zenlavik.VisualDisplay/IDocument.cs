/*
 * The minimal document contract, which exposes only the document's module settings.
 */
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay
{
    public interface IDocument
    {
        ModuleSettings ModuleSettings { get; }
    }
}
