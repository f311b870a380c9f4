using System;
using System.Collections.Generic;

namespace Zenlavik.Engine {
    public class SymClause {
        public static int multipleTypes;

        public SymClause(MathOnlyObj clause, int clauseId, int ownerNameId) {
            ID = clauseId;
            OwnerNameID = ownerNameId;
            Clause = new MathOnlyObj(clause);
        }
        /// <summary>
        /// A unique id for logic clause.
        /// By handling the clauses independently, they can be modified individually improving performance.
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// The internal name id of the function that contains this clause.
        /// </summary>
        public int OwnerNameID { get; private set; }

        /// <summary>
        /// Identifies if this clause can run (no type errors or missing object/variable definitions)
        /// Because clauses are modified and executed individually they don't all have the same validity.
        /// </summary>
        public bool IsValid = true;

        public MathOnlyObj Clause;

        public MathInfo ClauseInfo;

        public MathInfo ExeClauseInfo;

        public void BuildExeClauseList(MathInfo clause) {
            ExeClauseInfo = clause;
        }

        private void GetMatchParameterInstances(MathOnlyObj expr, List<MathOnlyObj> matchParamList, int functionNameId) {
            if (expr.NameID == NamesCode.MatchParameters) {
                MathOnlyObj parameterList = new MathOnlyObj(expr);
                parameterList.Rename(functionNameId);
                matchParamList.Add(parameterList);
            }
            else {
                foreach (MathOnlyObj child in expr)
                    GetMatchParameterInstances(child, matchParamList, functionNameId);
            }
        }

        #region ToString Methods
        public override string ToString() {
            return "SymClause - " + Clause.ToString();
        }
        #endregion
    }


    /// <summary>
    /// Maintains the list of clauses for a specific named object function.
    /// Validates and builds the clauses if they can be built to being executable.
    /// </summary>
    public class MathFunction {
        private const int prNumber = 7413463;

        #region Member Fields
        /// <summary>
        /// List of clauses for this function
        /// </summary>
        private readonly List<SymClause> clauseList;
        #endregion
        #region Member Properties
        public IEnumerable<SymClause> Clauses => clauseList;

        public IInternalFunction BuiltInFunction => Key.Info.BuiltInFunction;

        public bool IsCallByName { get; private set; }

        public bool IsCached {
            get {
                if (BuiltInFunction != null && !BuiltInFunction.IsCached)
                    return false;
                if (IsCallByName)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// The name id of the function.
        /// </summary>
        public int NameID { get; }

        public MathFunctionProcessingType ProcessingType => Key.ProcessingType;

        public MathFunctionKey Key { get; private set; }
        #endregion

        public bool IsBuilt = true;

        public MathFunction(MathFunctionKey key) {
            NameID = key.Info.FunctionNameID;
            IsCallByName = GetIsCallByName();
            clauseList = new List<SymClause>();
            Key = key;
        }
        private bool GetIsCallByName() {
            if (NameID == NamesCode.Assert)
                return true;
            else if (NameID == NamesCode.AssertList)
                return true;
            else if (NameID == NamesCode.ElseList)
                return true;
            else if (NameID == NamesInternal.LambdaAbstraction)
                return true;
            else if (NameID == NamesInternal.IsRedex)
                return true;
            else if (NameID == NamesCode.UnitTest)
                return true;
            else if (NameID == NamesInternal.ValueOf)
                return true;
            else if (NameID == NamesCode.Bindings)
                return true;
            return false;
        }

        public override int GetHashCode() {
            return NameID ^ (prNumber * (int)ProcessingType); 
        }

        public override bool Equals(object obj) {
            MathFunction mathFunc = obj as MathFunction;
            if (mathFunc == null)
                return false;
            return (NameID == mathFunc.NameID && ProcessingType == mathFunc.ProcessingType);
        }

        public void AddRange(IEnumerable<SymClause> objectClauses) {
            clauseList.AddRange(objectClauses);
        }

        internal bool IsSameAs(MathFunction fk) {
            if (NameID != fk.NameID || ProcessingType != fk.ProcessingType)
                return false;
            if (clauseList.Count != fk.clauseList.Count)
                return false;
            for (int i = 0; i < clauseList.Count; i++) {
                MathInfo one = clauseList[i].ExeClauseInfo;
                MathInfo two = fk.clauseList[i].ExeClauseInfo;
                if (!one.IsSameAs(two))
                    return false;
            }
            return true;
        }

        #region ToString Methods
        public override string ToString() {
            return "MathFunction: " + MathCommon.NameList.GetNamespaceName(NameID) + "." + MathCommon.NameList.GetName(NameID);
        }
        #endregion

    }

    /// <summary>
    /// MathOnlyObj = property of the object; (Position 0 = default property, position 1 = property one)
    /// Color = Property[option](one top left, two top right, three bottom left, four, bottom right)
    /// FontSize = Property (10, 12...) OR FontSize[Unit](10, 50%)
    /// </summary>
    public class ObjectProperty {
        /// <summary>
        /// The expression
        /// </summary>
        public MathOnlyObj Expression {
            get; private set;
        }

        public MathInfo ExprInfo {
            get; private set;
        }

        public ObjectProperty(MathOnlyObj property) {
            Expression = property;
        }

        public void ClearTypeInfo() {
            ExprInfo = null;
        }

        public void UpdateTypeInfo(ITypeComparer typeComparer) {
            ExprInfo = TypeInferencer.Inference(Expression, typeComparer, null);
        }

        #region ToString Methods
        public override string ToString() {
            return "ObjectProperty: " + ExprInfo?.ToString();
        }
        #endregion
    }
}
