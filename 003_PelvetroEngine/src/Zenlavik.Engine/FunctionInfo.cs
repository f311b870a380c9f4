/*
 * Describes one function name for lookup and caching: its object definitions, its built-in
 * implementation if the registry has one, and whether it is processed as BuildAll. The constructor
 * fills these in and then fixes the hash. Two infos with the same name ID and processing type are
 * equal.
 */
namespace Zenlavik.Engine
{
    public class FunctionInfo
    {
        private int hashCode;
        public int FunctionNameID;
        public IInternalFunction BuiltInFunction;
        public IObjectTypeList ObjectDefinition;
        public MathFunctionProcessingType ProcessingType;

        public FunctionInfo(int nameId, ITypeComparer typeComparer)
        {
            this.FunctionNameID = nameId;
            this.ObjectDefinition = typeComparer.GetObjectDefinitionList(this.FunctionNameID);
            // The built-in registry may not exist yet. In that case BuiltInFunction stays null and
            // the function depends on its object definitions.
            if (MathCommon.BuiltInFunctions != null)
            {
                this.BuiltInFunction = MathCommon.BuiltInFunctions.GetBuiltInFunction(this.FunctionNameID);
            }
            this.ProcessProperties(typeComparer);
            this.CalculateHashCode();
        }
        /// <summary>
        /// Any property of any definition whose expression is BuildAll switches the function to
        /// BuildAll, and nothing switches it back. A name without definitions keeps the default
        /// processing type.
        /// </summary>
        private void ProcessProperties(ITypeComparer typeComparer)
        {
            IObjectTypeList list = typeComparer.GetObjectDefinitionList(this.FunctionNameID);
            if (list != null)
            {
                foreach (IObjectDefinition def in list.Items)
                {
                    foreach (ObjectProperty p in def.GetProperties())
                    {
                        ProcessProperty(p.Expression.NameID);
                    }
                }
            }
        }
        public void ProcessProperty(int exprNameID)
        {
            if (exprNameID == NamesCode.BuildAll)
            {
                this.ProcessingType = MathFunctionProcessingType.BuildAll;
            }
        }
        /// <summary>
        /// Example: name ID 42 hashes to 42, or to 42 + 351751 = 351793 with BuildAll. Equals
        /// compares the same two inputs, so equal infos hash alike.
        /// </summary>
        private void CalculateHashCode()
        {
            int hashCode = this.FunctionNameID;
            if (this.ProcessingType == MathFunctionProcessingType.BuildAll)
            {
                hashCode += 351751;
            }
            this.hashCode = hashCode;
        }
        public override int GetHashCode()
        {
            return this.hashCode;
        }
        public override bool Equals(object obj)
        {
            FunctionInfo info = obj as FunctionInfo;
            if (info != null)
            {
                if (this.FunctionNameID != info.FunctionNameID)
                {
                    return false;
                }
                if (this.ProcessingType != info.ProcessingType)
                {
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}
