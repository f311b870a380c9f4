/*
 * Checks the type definitions of every object definition in a build and reports each problem as an
 * error message. Validate first fills two name-ID sets from the build's object lists: one of IDs
 * treated as explicit types, and one of list IDs not treated as types. It then runs each
 * definition through ValidateTypeDefinition. That method checks that a type definition exists and
 * that its inferred form is a type definition object. It also checks that its type expression uses
 * only To maps, variables and Types-namespace terms, and, when a second parameter is present, that
 * each condition has an accepted shape. Definitions that yield any error are marked invalid as the
 * errors are enumerated.
 */
using System.Collections.Generic;
using Pelvetro.Engine;
using System;
using System.Collections;
using System.Linq;

namespace Pelvetro.DataController
{
    internal class TypeDefinitionValidator : IBuildValidator
    {
        /// <summary>
        /// Supplies the object lists that are scanned both when filling the type sets and when
        /// validating definitions.
        /// </summary>
        readonly SymBuildData buildData;
        /// <summary>
        /// Provides the type comparer used during inference and the lookup of object definition
        /// lists by name ID for the right side of In conditions.
        /// </summary>
        readonly IDataProvider dataProvider;
        /// <summary>
        /// Name IDs of items flagged IsType; IsExplicitType reads only this set, so it is empty
        /// until Validate begins enumerating and BuildTypeObjectLists runs.
        /// </summary>
        readonly HashSet<int> isTypeObjectList = new HashSet<int>();
        /// <summary>
        /// IDs of object lists whose own NameID did not land in the type set;
        /// ValidateTypeExpression rejects any term whose ID is found here.
        /// </summary>
        readonly HashSet<int> isNotTypeObjectList = new HashSet<int>();

        public TypeDefinitionValidator(SymBuildData buildData, IDataProvider dataProvider)
        {
            this.buildData = buildData;
            this.dataProvider = dataProvider;
        }

        /// <summary>
        /// Being an iterator, nothing runs, including building the type sets, until the caller
        /// starts enumerating. Each error for a definition sets its IsValid to false just before
        /// that error is handed out, so a caller that stops early leaves later definitions
        /// untouched.
        /// </summary>
        public IEnumerable<IErrorMessage> Validate()
        {
            // Must come before the loop, because the sets it fills drive IsExplicitType and the
            // not-type check in ValidateTypeExpression.
            BuildTypeObjectLists();
            foreach (PelvetroObjectTypeList objList in buildData.ObjectList)
            {
                foreach (IObjectDefinition nxtDef in objList.Items)
                {
                    foreach (IErrorMessage nxtError in ValidateTypeDefinition(nxtDef))
                    {
                        nxtDef.IsValid = false;
                        yield return nxtError;
                    }
                }
            }
        }

        /// <summary>
        /// For each object list, the first item with IsType set contributes its NameID and the scan
        /// of that list stops, so later items are not examined. The list's own NameID is then
        /// looked up in the type set, and if missing it goes into the not-type set.
        /// </summary>
        void BuildTypeObjectLists()
        {
            isTypeObjectList.Clear();
            foreach (PelvetroObjectTypeList objList in buildData.ObjectList)
            {
                foreach (IObjectDefinition nxtDef in objList.Items)
                {
                    if (nxtDef.IsType)
                    {
                        isTypeObjectList.Add(nxtDef.NameID);
                        break;
                    }
                }

                if (!isTypeObjectList.Contains(objList.NameID))
                {
                    isNotTypeObjectList.Add(objList.NameID);
                }
            }
        }

        /// <summary>
        /// Yields errors for one definition in a fixed order. It stops early when there is no type
        /// definition or when the inferred form is not a type definition, since later steps read
        /// parameters of those objects. Past those gates it can yield one type expression error
        /// followed by any number of condition errors.
        /// </summary>
        IEnumerable<IErrorMessage> ValidateTypeDefinition(IObjectDefinition def)
        {
            if (def.TypeDefinition.TypeDefinition == null)
            {
                yield return MissingTypeDefinitionError(def);
                yield break;
            }

            // Inference runs on the raw type definition with the provider's type comparer and a
            // null third argument; its result, not the raw object, decides whether the shape is
            // acceptable and supplies the type expression.
            var infResults = TypeInferencer.Inference(def.TypeDefinition.TypeDefinition, dataProvider.TypeComparer, null);
            // The result's name and its parameter count are judged together.
            if (!NamesCode.IsTypeDefinition(infResults.NameID, infResults.ParameterCount))
            {
                yield return InvalidTypeDefinitionError(def);
                yield break;
            }

            // Parameter indexes start at 1; the first parameter is the type expression itself.
            var typeExpr = infResults.Parameter(1);
            // ValidateTypeExpression returns at its first problem, so at most one expression error
            // is produced here.
            var err = ValidateTypeExpression(def, typeExpr);
            if (err != null)
                yield return err;

            var hasTypeDef = def.TypeDefinition.TypeDefinition;

            // Conditions are read from the raw, not the inferred, definition, and only when it has
            // exactly two parameters; a one-parameter definition has no conditions to check.
            if (hasTypeDef.ParameterCount == 2)
            {
                MathOnlyObj typeDef = hasTypeDef.Parameter(1);
                MathOnlyObj typeConditions = hasTypeDef.Parameter(2);
                foreach (var nxtMsg in ValidateTypeConditions(def, typeDef, typeConditions))
                    yield return nxtMsg;
            }
        }

        /// <summary>
        /// Walks a type expression and returns the first problem found, or null. A To map must have
        /// exactly two parameters, each validated in turn; because of the null-coalescing operator
        /// the right side is checked only when the left side passes. Otherwise the term is rejected
        /// if its ID is in the not-type set and accepted if it is in the Variables namespace. A
        /// Types term is accepted outright with no parameters, or else handed to
        /// ValidateTypeExprParameters. Anything else is an invalid term. A To with three parameters
        /// fails at once, without inspecting any of them.
        /// </summary>
        IErrorMessage ValidateTypeExpression(IObjectDefinition def, MathInfo typeExpr)
        {
            if (typeExpr.NameID == NamesTypes.To)
            {
                if (typeExpr.ParameterCount != 2)
                    return ToObjectMustHaveTwoParametersError(def);
                return ValidateTypeExpression(def, typeExpr.Parameter(1)) ?? ValidateTypeExpression(def, typeExpr.Parameter(2));
            }

            // This test precedes the namespace tests, so an ID in the not-type set gets the "is
            // not a type" message even if its namespace would otherwise be accepted.
            if (isNotTypeObjectList.Contains(typeExpr.NameID))
            {
                return InvalidTermError(def, typeExpr);
            }

            if (MathCommon.NameList.GetNamespaceName(typeExpr.NameID) == "Variables")
            {
                return null;
            }

            if (MathCommon.NameList.GetNamespaceName(typeExpr.NameID) == "Types")
            {
                if (typeExpr.ParameterCount == 0)
                    return null;
                return ValidateTypeExprParameters(def, typeExpr);
            }

            return InvalidTermError2(def, typeExpr);
        }

        /// <summary>
        /// Iterates the expression's parameters depth-first, descending only into parameters that
        /// themselves have parameters. It returns the first non-null result from a nested call, or
        /// null once all are visited.
        /// </summary>
        private IErrorMessage ValidateTypeExprParameters(IObjectDefinition def, MathInfo typeExpr)
        {
            foreach (var param in typeExpr)
            {
                if (param.ParameterCount > 0)
                {
                    var msg = ValidateTypeExprParameters(def, param);
                    if (msg != null)
                        return msg;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true as soon as the expression or any nested parameter, searched depth-first,
        /// lies in the Variables namespace.
        /// </summary>
        bool ContainsVariables(MathInfo typeExpr)
        {
            if (MathCommon.NameList.GetNamespaceName(typeExpr.NameID) == "Variables")
                return true;
            foreach (var param in typeExpr)
                if (ContainsVariables(param))
                    return true;
            return false;
        }

        /// <summary>
        /// A Code.List of conditions is validated element by element in order, so an empty list
        /// yields nothing; any other object is treated as a single condition.
        /// </summary>
        IEnumerable<IErrorMessage> ValidateTypeConditions(IObjectDefinition def, MathOnlyObj typeDef, MathOnlyObj typeConditions)
        {
            if (typeConditions.NameID == NamesCode.List)
            {
                foreach (MathOnlyObj nxtCond in typeConditions)
                {
                    foreach (var nxtMsg in ValidateTypeCondition(def, nxtCond))
                        yield return nxtMsg;
                }
                yield break;
            }

            foreach (var nxtMsg in ValidateTypeCondition(def, typeConditions))
                yield return nxtMsg;
        }

        /// <summary>
        /// Collects variable nodes depth-first, left to right. A variable is yielded whole and its
        /// own parameters are not searched; a non-variable node with no parameters yields nothing.
        /// </summary>
        IEnumerable<MathOnlyObj> GetVariables(MathOnlyObj typeExpr)
        {
            if (MathCommon.NameList.GetNamespaceName(typeExpr.NameID) == "Variables")
            {
                yield return typeExpr;
                yield break;
            }

            foreach (MathOnlyObj nxtParam in typeExpr)
                foreach (var nxtVar in GetVariables(nxtParam))
                    yield return nxtVar;
        }

        /// <summary>
        /// Accepts two-parameter Equal, Subtype, IsMember, In and DefaultValue objects, and a
        /// DynamicTyping object that has no parameters; any other object is an invalid condition.
        /// Each two-sided branch first reports a variable shared by both sides, naming only the
        /// first one the set returns. It can then add a shape error, so one condition may yield two
        /// errors.
        /// </summary>
        IEnumerable<IErrorMessage> ValidateTypeCondition(IObjectDefinition def, MathOnlyObj condition)
        {
            if (condition.NameID == NamesLogic.Equal && condition.ParameterCount == 2)
            {
                var eqL = condition.Parameter(1);
                var eqR = condition.Parameter(2);
                // HashSet intersection uses MathOnlyObj's own Equals and GetHashCode, so what
                // counts as the same variable on both sides depends on that type's equality.
                var commonVariables = new HashSet<MathOnlyObj>(GetVariables(eqL));
                commonVariables.IntersectWith(GetVariables(eqR));
                if (commonVariables.Count > 0)
                    yield return InvalidVariableInCondition(def, commonVariables.First());

                // The left side is tried first. When it is a variable, the right side is checked
                // with IsValidOppositeSideEqual and the branch ends, so the right side is never
                // also tried as the variable side.
                if (IsValidVariable(eqL))
                {
                    if (!IsValidOppositeSideEqual(eqR))
                        yield return InvalidEqualConstraintError(def);
                    yield break;
                }

                if (IsValidVariable(eqR))
                {
                    if (!IsValidOppositeSideEqual(eqL))
                        yield return InvalidEqualConstraintError(def);
                    yield break;
                }
                
                // Reached only when neither side is a variable or the ResultType of a variable.
                yield return InvalidEqualConstraintError(def);
                yield break;
            }

            if (condition.NameID == NamesCore.Subtype && condition.ParameterCount == 2)
            {
                var lhs = condition.Parameter(1);
                var rhs = condition.Parameter(2);
                var commonVariables = new HashSet<MathOnlyObj>(GetVariables(lhs));
                commonVariables.IntersectWith(GetVariables(rhs));
                if (commonVariables.Count > 0)
                    yield return InvalidVariableInCondition(def, commonVariables.First());

                // Unlike Equal, the right side is tested first. Subtype(T, R) with only T a
                // variable skips this test, passes the next one, and is then accepted only if R is
                // an explicit type or a variable.
                if (IsValidVariable(rhs))
                {
                    if (!IsExplicitType(lhs) && !IsValidVariable(lhs))
                        yield return InvalidSubtypeConstraintError(def);
                    yield break;
                }

                if (IsValidVariable(lhs))
                {
                    if (!IsExplicitType(rhs) && !IsValidVariable(rhs))
                        yield return InvalidSubtypeConstraintError(def);
                    yield break;
                }

                yield return InvalidSubtypeConstraintError(def);
                yield break;
            }

            if (condition.NameID == NamesCore.IsMember && condition.ParameterCount == 2)
            {
                var lhs = condition.Parameter(1);
                var rhs = condition.Parameter(2);

                var commonVariables = new HashSet<MathOnlyObj>(GetVariables(lhs));
                commonVariables.IntersectWith(GetVariables(rhs));
                if (commonVariables.Count > 0)
                    yield return InvalidVariableInCondition(def, commonVariables.First());

                // Only one ResultType wrapper with exactly one parameter is removed, so
                // ResultType(x) is checked as x.
                if (lhs.NameID == NamesCore.ResultType && lhs.ParameterCount == 1)
                    lhs = lhs.Parameter(1);
                // Only the left side is checked for shape; the right side takes part only in the
                // shared-variable check.
                if (lhs.MemberNamespace != "Variables")
                    yield return MustBeVariableError(def, lhs);
                yield break;
            }

            if (condition.NameID == NamesCore.In && condition.ParameterCount == 2)
            {
                var lhs = condition.Parameter(1);
                var rhs = condition.Parameter(2);
                
                var commonVariables = new HashSet<MathOnlyObj>(GetVariables(lhs));
                commonVariables.IntersectWith(GetVariables(rhs));
                if (commonVariables.Count > 0)
                    yield return InvalidVariableInCondition(def, commonVariables.First());

                // Same single-unwrap and Variables namespace rule as the IsMember branch.
                if (lhs.NameID == NamesCore.ResultType && lhs.ParameterCount == 1)
                    lhs = lhs.Parameter(1);
                if (lhs.MemberNamespace != "Variables")
                    yield return MustBeVariableError(def, lhs);

                // A Code.List right side must be non-empty, and every element must be an explicit
                // type that is not a To map. The two element checks run independently, so one
                // element may yield two errors.
                if (rhs.NameID == NamesCode.List)
                {
                    if (rhs.ParameterCount == 0)
                        yield return MustBeFunctionOrListError(def, rhs);

                    foreach (MathOnlyObj nxtType in rhs)
                    {
                        if (IsExplicitType(nxtType) == false)
                            yield return MustBeExplicitTypeError(def, nxtType);
                        if (IsMapType(nxtType))
                            yield return CantBeMapTypeError(def, nxtType);
                    }
                }
                else
                {
                    // Any other right side is resolved by name ID through the data provider and
                    // must name a function whose MemberNamespace is exactly "Pelvetro". A failed
                    // lookup and a non-function both produce the same function-or-list error.
                    var objDef = dataProvider.GetObjectDefinitionList(rhs.NameID);
                    if (objDef == null)
                        yield return MustBeFunctionOrListError(def, rhs);
                    else
                    {
                        if (objDef.IsFunction)
                        {
                            if (rhs.MemberNamespace != "Pelvetro")
                                yield return InvalidFunctionError(objDef, rhs);
                        }
                        else
                            yield return MustBeFunctionOrListError(def, rhs);
                    }
                }
                yield break;
            }

            // A two-parameter DefaultValue is accepted without further checks. A DefaultValue with
            // any other parameter count falls through to the DynamicTyping test and then to the
            // invalid-condition error.
            if (condition.NameID == NamesCore.DefaultValue && condition.ParameterCount == 2)
            {
            }
            else if (condition.NameID == NamesCore.DynamicTyping)
            {
                // DynamicTyping is recognised at any parameter count, so one that has parameters
                // gets this specific error instead of the generic invalid-condition one.
                if (condition.ParameterCount != 0)
                    yield return InvalidDynamicTyping(def);
            }
            else
            {
                yield return InvalidConditionErrorMessage(def, condition);
            }
        }

        /// <summary>
        /// Tries, in order, a variable or ResultType of a variable, an explicit type, then a type
        /// function, returning true at the first match.
        /// </summary>
        bool IsValidOppositeSideEqual(MathOnlyObj typeExpr)
        {
            if (IsValidVariable(typeExpr))
                return true;
            if (IsExplicitType(typeExpr))
                return true;
            if (IsTypeFunction(typeExpr))
                return true;
            return false;
        }

        bool IsTypeFunction(MathOnlyObj typeExpr)
        {
            //...in this case it doesn't matter what namespace the object is from...!!
            return true;
        }

        /// <summary>
        /// Strips a single ResultType wrapper and then requires the Variables namespace.
        /// ResultType(ResultType(x)) is therefore judged by the inner ResultType object, not by x.
        /// </summary>
        bool IsValidVariable(MathOnlyObj lhs)
        {
            if (lhs.NameID == NamesCore.ResultType && lhs.ParameterCount == 1)
                lhs = lhs.Parameter(1);
            if (lhs.MemberNamespace != "Variables")
                return false;
            return true;
        }

        /// <summary>
        /// True only for IDs gathered by BuildTypeObjectLists, so nothing counts as explicit before
        /// Validate has started enumerating.
        /// </summary>
        bool IsExplicitType(MathOnlyObj expr)
        {
            return isTypeObjectList.Contains(expr.NameID);
        }

        /// <summary>
        /// Any To object counts as a map, whatever its parameters.
        /// </summary>
        bool IsMapType(MathOnlyObj typeExpr)
        {
            return typeExpr.NameID == NamesTypes.To;
        }

        /// <summary>
        /// Builds both names as namespace.name from the name list, so the message can spell out the
        /// one- and two-parameter forms it describes.
        /// </summary>
        static ErrorMessage InvalidTypeDefinitionError(IObjectDefinition def)
        {
            var ns1D = MathCommon.NameList.GetNamespaceName(NamesCode.TypeDefinition);
            ns1D += "." + MathCommon.NameList.GetName(NamesCode.TypeDefinition);
            var ns2D = MathCommon.NameList.GetNamespaceName(NamesCode.TypeDefinition1);
            ns2D += "." + MathCommon.NameList.GetName(NamesCode.TypeDefinition1);


            var defName = MathCommon.NameList.GetName(def.NameID);
            var defNs = MathCommon.NameList.GetNamespaceName(def.NameID);

            var msg = $"Object definition {defName} in namespace {defNs}: The type definition must be a 1 parameter object with name {ns1D} or 2 parameter object with name {ns2D}";
            // Each builder in this class tags its message with the validator's class name as the
            // source.
            return new ErrorMessage(nameof(TypeDefinitionValidator), msg);
        }

        static ErrorMessage MissingTypeDefinitionError(IObjectDefinition def)
        {
            var defNs = MathCommon.NameList.GetNamespaceName(def.NameID);
            var defName = MathCommon.NameList.GetName(def.NameID);
            var msg = $"The object definition {defName} in namespace {defNs} does not have a type definition";
            return new ErrorMessage(nameof(TypeDefinitionValidator), msg);
        }

        static ErrorMessage InvalidConditionErrorMessage(IObjectDefinition def, MathOnlyObj condition)
        {
            var defName = MathCommon.NameList.GetName(def.NameID);
            var defNs = MathCommon.NameList.GetNamespaceName(def.NameID);
            var msg = $"Object definition {defName} in namespace {defNs}: ";
            msg += $"Invalid condition found, conditions must be Equal, In, IsMember, or Subtype statements - {condition}";
            return new ErrorMessage(nameof(TypeDefinitionValidator), msg);
        }

        IErrorMessage CantBeMapTypeError(IObjectDefinition def, MathOnlyObj typeExpr)
        {
            var defName = MathCommon.NameList.GetName(def.NameID);
            var defNs = MathCommon.NameList.GetNamespaceName(def.NameID);
            var msg = $"Object definition {defName} in namespace {defNs}: ";
            msg += $"Invalid type found in condition, types in conditions can't be map types - {typeExpr}";
            return new ErrorMessage(nameof(TypeDefinitionValidator), msg);
        }

        static IErrorMessage MustBeExplicitTypeError(IObjectDefinition def, MathOnlyObj expr)
        {
            var defName = MathCommon.NameList.GetName(def.NameID);
            var defNs = MathCommon.NameList.GetNamespaceName(def.NameID);
            var msg = $"Object definition {defName} in namespace {defNs}: Invalid type found, \"{expr}\" is not a type";
            return new ErrorMessage(nameof(TypeDefinitionValidator), msg);
        }

        static IErrorMessage MustBeFunctionOrListError(IObjectDefinition def, MathOnlyObj expr)
        {
            var defName = MathCommon.NameList.GetName(def.NameID);
            var defNs = MathCommon.NameList.GetNamespaceName(def.NameID);
            var msg = $"Object definition {defName} in namespace {defNs}: ";
            msg += "Invalid type definition condition found, right hand side of this condition must be a function in the Pelvetro namespace or a Code.List object - ";
            msg += $"{expr} is invalid.";
            return new ErrorMessage(nameof(TypeDefinitionValidator), msg);
        }

        /// <summary>
        /// Takes the function's own object definition list, so the reported definition name belongs
        /// to the function found on the right side of In, not to the definition being validated.
        /// </summary>
        static IErrorMessage InvalidFunctionError(IObjectTypeList objDef, MathOnlyObj expr)
        {
            var defName = MathCommon.NameList.GetName(objDef.NameID);
            var defNs = MathCommon.NameList.GetNamespaceName(objDef.NameID);
            var msg = $"Object definition {defName} in namespace {defNs}: ";
            msg += "Type functions used on the RHS of \"in\" expressions must be in the Pelvetro namespace. ";
            msg += $"The function {expr.Name} is in the {expr.MemberNamespace} namespace.";
            return new ErrorMessage(nameof(TypeDefinitionValidator), msg);
        }

        IErrorMessage InvalidDynamicTyping(IObjectDefinition objDef)
        {
            var defName = MathCommon.NameList.GetName(objDef.NameID);
            var defNs = MathCommon.NameList.GetNamespaceName(objDef.NameID);
            var msg = $"Object definition {defName} in namespace {defNs}: ";
            msg += "The dynamic typing object can't have parameters";
            return new ErrorMessage(nameof(TypeDefinitionValidator), msg);
        }

        static IErrorMessage MustBeVariableError(IObjectDefinition def, MathOnlyObj expr)
        {
            var defName = MathCommon.NameList.GetName(def.NameID);
            var defNs = MathCommon.NameList.GetNamespaceName(def.NameID);
            var msg = $"Object definition {defName} in namespace {defNs}: Invalid condition found, left hand side of conditions must be a variable - {expr}";
            return new ErrorMessage(nameof(TypeDefinitionValidator), msg);
        }

        static IErrorMessage InvalidTermError(IObjectDefinition def, MathInfo typeExpr)
        {
            var defName = MathCommon.NameList.GetName(def.NameID);
            var defNs = MathCommon.NameList.GetNamespaceName(def.NameID);
            // The offending term is shown as namespace.name, looked up through the name list from
            // its ID.
            var badName = MathCommon.NameList.GetNamespaceName(typeExpr.NameID) + "." + MathCommon.NameList.GetName(typeExpr.NameID);

            var msg = $"The object definition {defName} in namespace {defNs} has a type definition with an invalid term - {badName} is not a type.";
            return new ErrorMessage(nameof(TypeDefinitionValidator), msg);
        }

        static IErrorMessage InvalidTermError2(IObjectDefinition def, MathInfo typeExpr)
        {
            var defName = MathCommon.NameList.GetName(def.NameID);
            var defNs = MathCommon.NameList.GetNamespaceName(def.NameID);
            var badName = MathCommon.NameList.GetNamespaceName(typeExpr.NameID) + "." + MathCommon.NameList.GetName(typeExpr.NameID);
            var msg = $"Object definition {defName} in namespace {defNs}: The terms in a type definition must be either types or variables. {badName} is invalid";
            return new ErrorMessage(nameof(TypeDefinitionValidator), msg);
        }

        static IErrorMessage ToObjectMustHaveTwoParametersError(IObjectDefinition def)
        {
            var defNs = MathCommon.NameList.GetNamespaceName(def.NameID);
            var defName = MathCommon.NameList.GetName(def.NameID);
            var msg = $"Object definition {defName} in namespace {defNs}: The \"To\" object must have 2 parameters";
            return new ErrorMessage(nameof(TypeDefinitionValidator), msg);
        }

        static IErrorMessage InvalidEqualConstraintError(IObjectDefinition def)
        {
            var defNs = MathCommon.NameList.GetNamespaceName(def.NameID);
            var defName = MathCommon.NameList.GetName(def.NameID);

            //One side has to be a type variable or a ResultType of a type variable
            var msg = "One side of an equal constraint has to be a type variable or ResultType of a type variable. ";
            msg += "The other side must be a type variable, a ResultType of a type variable, or an explicit type.";
            // The definition prefix is prepended only after both sentences are assembled.
            msg = $"Object definition {defName} in namespace {defNs}: " + msg;
            return new ErrorMessage(nameof(TypeDefinitionValidator), msg);
        }

        static IErrorMessage InvalidSubtypeConstraintError(IObjectDefinition def)
        {
            var defNs = MathCommon.NameList.GetNamespaceName(def.NameID);
            var defName = MathCommon.NameList.GetName(def.NameID);

            //One side has to be a type variable or a ResultType of a type variable
            var msg = " One or both sides of a subtype constraint has to be a type variable or ResultType of a type variable. ";
            msg += "If the other side is not a type variable, it must be an explicit type.";
            msg = $"Object definition {defName} in namespace {defNs}: " + msg;
            return new ErrorMessage(nameof(TypeDefinitionValidator), msg);
        }

        IErrorMessage InvalidVariableInCondition(IObjectDefinition def, MathOnlyObj variable)
        {
            var defNs = MathCommon.NameList.GetNamespaceName(def.NameID);
            var defName = MathCommon.NameList.GetName(def.NameID);
            var msg = 
                " Invalid variable in type condition. The variable {0} appears in the type definition for the object {1} in namespace {2}.";
            msg += "It can't also appear on the right-hand side of the condition.";
            // Placeholders fill in order: the variable object's string form, then the definition
            // name, then its namespace.
            msg = string.Format(msg, variable, defName, defNs);
            return new ErrorMessage(nameof(TypeDefinitionValidator), msg);

        }
    }
}
