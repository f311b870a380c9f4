/*
 * Maps each variable name ID to a generated variable a0, a1, and so on, registered in the
 * "MapTypeVariables" namespace, and returns the same object on repeated requests. Example: x, y, x
 * give a0, a1, a0; numbering restarts with each new instance.
 */
using System.Collections.Generic;
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    internal class NormalizedVariables
    {
        private readonly Dictionary<int, MathOnlyObj> variables = new Dictionary<int, MathOnlyObj>();
        private int variableIndex;

        internal MathOnlyObj GetNormalizedVariable( MathOnlyObj variable )
        {
            if ( variables.ContainsKey( variable.NameID ) )
            {
                return variables[variable.NameID];
            }

            string variableName = "a" + variableIndex;
            variableIndex++;
            MathOnlyObj normalizedVariable = new MathOnlyObj( MathCommon.NameList.RegisterName( variableName, "MapTypeVariables" ) );
            variables.Add( variable.NameID, normalizedVariable );
            return normalizedVariable;
        }
    }
}
