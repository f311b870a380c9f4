/*
 * Wraps an existing SymTypeComparer for build use: it enables functions on the data provider,
 * copies Key and Declarations, and makes build-status verification do nothing.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController {
    public class BuildTypeComparer : SymTypeComparer {
        public BuildTypeComparer(SymTypeComparer symTypeComparer)
            : base(symTypeComparer) {
            dataProvider.Functions.Enabled = true;
            Key = symTypeComparer.Key;
            Declarations = symTypeComparer.Declarations;
        }

        public override WhichTypeComparer WhichComparer => WhichTypeComparer.BuildTypecomparer;

        public override void VerifyObjectBuildStatus(int exeFunctionNameId, IObjectTypeList objDef) { }
    }
}
