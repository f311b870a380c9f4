/*
 * Builds the key under which a built function is cached: function info, base library, processing
 * type and the call's argument types. Type variables in the argument types are renamed to a
 * standard sequence, so calls that differ only in those names yield equal keys. The hash is fixed
 * once in the constructor from parts that IsSameAs also compares.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    public class MathFunctionKey
    {
        private int hashCode;
        public FunctionInfo Info { get; private set; }
        public int BaseLibraryID { get; private set; }
        public List<MathInfo> ExprParamTypes;
        public MathFunctionProcessingType ProcessingType;
        public int ExprParamCount
        {
            get { return this.ExprParamTypes.Count; }
        }
        public MathFunctionKey(FunctionInfo info, MathInfo paramExpr, int libraryNameID)
        {
            this.Info = info;
            this.BaseLibraryID = libraryNameID;
            this.ProcessingType = info.ProcessingType;
            // Argument types are recorded only for functions without a built-in implementation.
            // Built-in keys carry an empty list, so ExprParamCount is zero for them.
            this.ExprParamTypes = (info.BuiltInFunction == null && paramExpr != null) ? paramExpr.GetParamTypeList() : new List<MathInfo>();
            this.NormalizeExprParaTypes();
            // A BuildAll marker on the call expression upgrades the key to BuildAll even when the
            // info is not BuildAll, so one function can be cached once per processing type.
            // MatchParameters calls are not inspected.
            if (paramExpr != null && paramExpr.NameID != NamesCode.MatchParameters && paramExpr.Properties != null)
            {
                foreach (MathInfoProperty pi in paramExpr.Properties.Where(p => p.Type == PropertyType.MathInfo).Cast<MathInfoProperty>())
                {
                    if (pi.Expression.NameID == NamesCode.BuildAll)
                    {
                        this.ProcessingType = MathFunctionProcessingType.BuildAll;
                    }
                }
            }
            this.CalculateHashCode();
        }
        /// <summary>
        /// Renames type variables to .L0, .L1 and so on, in order of first appearance across all
        /// argument types. Example: (List(.T5), .T2, .T5) becomes (List(.L0), .L1, .L0). The
        /// dictionary is created only once a type variable is found.
        /// </summary>
        private void NormalizeExprParaTypes()
        {
            int nextStdInt = 0;
            Dictionary<MathInfo, MathInfo> newVarList = null;
            foreach (MathInfo p in this.ExprParamTypes)
            {
                foreach (MathInfo dotVar in this.GetDotTVariables(p))
                {
                    if (newVarList == null)
                    {
                        newVarList = new Dictionary<MathInfo, MathInfo>();
                    }
                    if (!newVarList.ContainsKey(dotVar))
                    {
                        newVarList.Add(dotVar, this.NextStdVar(nextStdInt));
                        nextStdInt++;
                    }
                }
            }
            if (newVarList != null)
            {
                foreach (MathInfo key in newVarList.Keys)
                {
                    MathInfo newVar = newVarList[key];
                    for (int i = 0; i < this.ExprParamTypes.Count; i++)
                    {
                        MathInfo p = this.ExprParamTypes[i];
                        this.ExprParamTypes[i] = p.ReplaceMatching(key, newVar);
                    }
                }
            }
        }
        /// <summary>
        /// Walks depth first and yields each parameterless Types-namespace name that starts with .T
        /// but not with .Type. Compound expressions are searched through their parameters.
        /// </summary>
        private IEnumerable<MathInfo> GetDotTVariables(MathInfo expr)
        {
            if (expr != null)
            {
                if (expr.ParameterCount == 0 && expr.Namespace == "Types")
                {
                    string name = MathCommon.NameList.GetName(expr.NameID);
                    if (name.Length > 2 && name.Substring(0, 2) == ".T")
                    {
                        if (!(name.Length > 5 && name.Substring(0, 5) == ".Type"))
                        {
                            yield return expr;
                        }
                    }
                }
                else
                {
                    foreach (MathInfo p in expr.Parameters)
                    {
                        foreach (MathInfo t in this.GetDotTVariables(p))
                        {
                            yield return t;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Example: index 1 gives the name .L1 in the TypeVariables namespace, typed Type.
        /// </summary>
        private MathInfo NextStdVar(int stdVarIndex)
        {
            string name = ".L" + stdVarIndex.ToString();
            int nameId = MathCommon.NameList.RegisterName(name, "TypeVariables");
            return new MathInfo(nameId, NamesTypes.Type);
        }
        public override int GetHashCode()
        {
            return this.hashCode;
        }
        /// <summary>
        /// Example: info hash 42, library 7, two argument types, not BuildAll gives 42 + 1357*7 +
        /// 194731*2 = 399003. The argument types themselves stay out of the hash and are checked
        /// only in IsSameAs.
        /// </summary>
        private void CalculateHashCode()
        {
            int hashCode = this.Info.GetHashCode() + 1357 * this.BaseLibraryID;
            if (this.ProcessingType == MathFunctionProcessingType.BuildAll)
            {
                hashCode += 351751;
            }
            hashCode += 194731 * this.ExprParamCount;
            this.hashCode = hashCode;
        }
        public override bool Equals(object obj)
        {
            MathFunctionKey key = obj as MathFunctionKey;
            return key != null && this.IsSameAs(key);
        }
        /// <summary>
        /// The cheap scalar checks run first. Argument types are then compared pairwise in order
        /// with object.Equals, which treats two null entries as equal.
        /// </summary>
        public bool IsSameAs(MathFunctionKey key)
        {
            if (!this.Info.Equals(key.Info))
            {
                return false;
            }
            if (this.BaseLibraryID != key.BaseLibraryID)
            {
                return false;
            }
            if (this.ProcessingType != key.ProcessingType)
            {
                return false;
            }
            if (this.ExprParamCount != key.ExprParamCount)
            {
                return false;
            }
            for (int i = 0; i < this.ExprParamCount; i++)
            {
                if (!object.Equals(this.ExprParamTypes[i], key.ExprParamTypes[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
