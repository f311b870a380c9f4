/*
 * Graph vertex whose value is a type expression; ToString shows that expression after a
 * "SymVertex" prefix.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    public class SymVertex : Vertex<MathOnlyObj>
    {
        public SymVertex( MathOnlyObj typeExpr ) : base( typeExpr )
        {
        }

        public override string ToString()
        {
            return $"SymVertex - {Value.ToString()}";
        }
    }
}
