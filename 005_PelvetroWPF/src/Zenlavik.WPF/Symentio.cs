/*
 * Defines two internal expression functions. BuildTest takes one type name and finds its object
 * definition list. Using a fresh build comparer and a cleared inference cache, it initializes and
 * then builds the clauses of each definition, timing both phases into a log that is returned as an
 * expression. GetDynamicTypeDetails takes one MatchParameters expression whose type has a
 * definition list and returns a Tree holding the type setting and the parameters; other input
 * returns null.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;

namespace Zenlavik.WPF {
  internal class BuildTestFunction : FunctionBase {
    public BuildTestFunction() : base(NamesInternal.BuildTest) {
    }

    protected override System.Collections.Generic.IEnumerable<MathOnlyObj> GetTypes() {
      yield return new MathOnlyObj(NamesTypes.Object);
      yield return new MathOnlyObj(NamesTypes.Object);
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details) {
      // A parameter count other than one records an error in the context and returns null.
      if(exprInfo.ParameterCount != 1) {
        context.AddError(new ErrorMessage($"The BuildTest function must have one parameter."));
        return null;
      }
      MathInfo parameterExpr        = exprInfo.Parameter(1);
      SymLog log                    = new SymLog();
      BuildLogInfo logInfo          = new BuildLogInfo(parameterExpr.NameID, log);
      double startTime              = SymLogs.Elapsed;

      MathContext mathContext       = new MathContext(null, context.DataProvider, context.TypeComparer,
                                        ExecDetailStatus.ThisLevel, ExprBuilderVersion.Nordero3);
      mathContext.Builder.FunctionCache.Clear();

      BuildTypeComparer typeComparer= new BuildTypeComparer((SymTypeComparer)context.TypeComparer);
      // The shared inference cache is cleared before any clause is initialized or built.
      TypeInferencer.ClearCache();

      // When no list exists, both phases are skipped and the log is converted without timings.
      SymObjectTypeList typeList    = (SymObjectTypeList)context.TypeComparer.GetObjectDefinitionList(parameterExpr.NameID);
      if(typeList != null) {
        double typeStart            = SymLogs.Elapsed;

        // Every definition is initialized in one pass before a second pass builds them. Items that
        // are not SymObjectDefinition are skipped in both passes.
        foreach(IObjectDefinition item in typeList.Items) {
          SymObjectDefinition obj   = item as SymObjectDefinition;
          if(obj != null) {
            obj.InitializeClauses(typeComparer, logInfo);
          }
        }
        // InitializeTime covers only the first pass. TotalTime runs from before the context setup
        // to the end of the build pass.
        logInfo.InitializeTime      = SymLogs.Elapsed - typeStart;

        foreach(IObjectDefinition item in typeList.Items) {
          SymObjectDefinition obj   = item as SymObjectDefinition;
          if(obj != null) {
            obj.BuildClauses(context.DataProvider, typeComparer, false, logInfo);
          }
        }
        logInfo.TotalTime           = SymLogs.Elapsed - startTime;
      }
      return logInfo.ToSym(parameterExpr.NameID, context.TypeComparer);
    }
  }

  internal class GetDynamicTypeDetailsFunction : FunctionBase {
    public GetDynamicTypeDetailsFunction() : base(NamesInternal.GetDynamicTypeDetails) {
      IsCached = false;
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details) {
      if(exprInfo.ParameterCount != 1) {
        context.AddError(new ErrorMessage($"The GetDynamicTypeDetails function must have one parameter."));
        return null;
      }
      // An expression with duplicate instances is rebuilt from a plain copy before its types are
      // reset to TypeNone.
      if(exprInfo.HasDuplicateInstances()) {
        exprInfo                    = new MathInfo(new MathOnlyObj(exprInfo), context.TypeComparer);
      }
      exprInfo                      = exprInfo.SetTypes(Predefined.TypeNone);
      return BuildDynamicTypeDetails(exprInfo, context.TypeComparer, details);
    }

    private MathInfo BuildDynamicTypeDetails(MathInfo exprInfo, ITypeComparer typeComparer, DetailBuilder details) {
      MathInfo tree     = null;

      // Only MatchParameters with a first parameter that names a type with a definition list
      // produces a tree. Any other input returns null.
      if(exprInfo.NameID == NamesCode.MatchParameters) { 
        MathInfo typeExpr = exprInfo.Parameter(1);

        if(typeComparer.GetObjectDefinitionList(typeExpr.NameID) != null) {
          MathInfo typeDefinition = DynamicTypeFunctions.GetTypeDefinition(typeExpr, typeComparer.Declarations,
                                        typeComparer, details);

          // The definition is normalized as follows. A missing one becomes CoreNone, a
          // TypeDefinition is unwrapped to its first parameter, a TypeDefinition1 is renamed to
          // TypeCondition, and anything else is kept.
          if(typeDefinition == null) {
            typeDefinition          = Predefined.CoreNone;
          }
          else if(typeDefinition.NameID == NamesCode.TypeDefinition) {
            typeDefinition          = typeDefinition.Parameter(1);
          }
          else if(typeDefinition.NameID == NamesCode.TypeDefinition1) {
            typeDefinition          = typeDefinition.Rename(NamesCore.TypeCondition);
          }

          MathInfo name             = new MathInfo(typeExpr.NameID, null, null, typeExpr.ExpressionType,
                                        typeComparer);
          // Produces TypeSetting(name, definition). This is the two-parameter shape that
          // ModuleTypeComparer accepts as a declared object.
          typeDefinition            = new MathInfo(NamesCore.TypeSetting,
                                        MathCommon.GetParameters(name, typeDefinition, null, null, null), null,
                                        Predefined.TypeVoid, typeComparer);

          MathInfo paramDefinitions = DynamicTypeFunctions.GetDynamicTypeParameters(typeExpr, typeComparer);
          MathInfo paramList        = new MathInfo(NamesCore.PlainList,
                                        MathCommon.GetParameters(paramDefinitions, typeComparer.Declarations,
                                        null, null, null), null, Predefined.TypeVoid, typeComparer);

          // The Tree has two parameters: the type setting, and a plain list holding the dynamic
          // type parameters and the comparer's declarations.
          tree                      = new MathInfo(NamesCore.Tree,
                                        MathCommon.GetParameters(typeDefinition, paramList, null, null, null), null,
                                        Predefined.TypeObject, typeComparer);
        }
      }
      return tree;
    }
  }
}
