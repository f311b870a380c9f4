/*
 * Single-method contract, taking no arguments, for applying a highlight.
 */
namespace Pelvetro.DataController
{
    public interface IHighlightInfo
    {
        void SetHighlight();
    }
}
