using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The expression of a unit test, edited inside its unit test item.
    /// </summary>
    public class UnitTestExpressionContent : MathExpressionContent
    {
        public UnitTestExpressionContent(MathOnlyObj expr, SymContextMenu menu, ContentBase parentContent)
            : base(expr, menu, parentContent)
        {
        }

        internal override bool Enter()
        {
            return ParentContent.Enter();
        }

        internal override bool Insert()
        {
            return ParentContent.Insert();
        }
    }

    /// <summary>
    /// The result a unit test gave when it last ran, shown under its expression; it can't be edited.
    /// </summary>
    public class UnitTestActualResult : MathExpressionContent
    {
        public UnitTestActualResult(MathOnlyObj expr, SymContextMenu menu, ContentBase parentContent)
            : base(expr, menu, parentContent)
        {
            SetEditable(false);
        }
    }
}
