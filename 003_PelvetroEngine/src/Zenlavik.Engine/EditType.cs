/*
 * Kinds of edit: Unchanged, or a change to an expression, a name or text.
 */
namespace Zenlavik.Engine
{
    public enum EditType { Unchanged, Expression, Name, Text}
}
