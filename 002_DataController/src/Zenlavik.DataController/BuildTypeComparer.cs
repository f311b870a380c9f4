/*
 * Builds a build-time type comparer from an existing one: it enables functions on the data
 * provider, copies Key and Declarations, reports itself as Build, and makes build-status
 * verification a no-op.
 */
using Zenlavik.Engine;

namespace Zenlavik.DataController
{
    public class BuildTypeComparer : SymTypeComparer
    {
        public BuildTypeComparer(SymTypeComparer symTypeComparer) : base(symTypeComparer)
        {
            this.dataProvider.Functions.Enabled = true;
            this.Key = symTypeComparer.Key;
            this.Declarations = symTypeComparer.Declarations;
        }

        public override WhichTypeComparer WhichComparer => WhichTypeComparer.Build;

        public override void VerifyObjectBuildStatus(int exeFunctionNameId, IObjectTypeList objDef)
        {
        }
    }
}
