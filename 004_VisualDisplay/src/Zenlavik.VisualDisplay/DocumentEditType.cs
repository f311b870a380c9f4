/*
 * Records how a document was edited: not at all, in document mode, or in expression mode.
 */
namespace Zenlavik.VisualDisplay;

public enum DocumentEditType
{
    Unchanged, DocumentMode, ExpressionMode
}
