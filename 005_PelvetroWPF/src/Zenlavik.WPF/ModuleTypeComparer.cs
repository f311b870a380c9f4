/*
 * Extends a base type comparer with object types that a content's module declares. It builds
 * declarations from the content, runs a defined-types command against the content's data provider,
 * and records each valid name-to-type pairing as a dynamic object definition. UpdateDeclarations
 * does this work only when the declarations have changed. Lookups search the base object index
 * first and fall back to the recorded definitions, which are cleared and refilled on every
 * defined-types rebuild.
 */
using System.Collections.Concurrent;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using Zenlavik.WPF;

namespace Zenlavik.WPF {
  public class ModuleTypeComparer : SymTypeComparer {
    private readonly ContentBase content;
    private readonly ConcurrentDictionary<int, DynamicObjectDefinition> declaredObjects =
                                        new ConcurrentDictionary<int, DynamicObjectDefinition>();
    private MathOnlyObj declarationsOnly;

    public ModuleTypeComparer(SymTypeComparer symTypeComparer, ContentBase content) : base(symTypeComparer) {
      this.content = content;
    }

// Public Methods 

    public override void UpdateDeclarations() {
      MathOnlyObj newDeclarations = content.BuildDeclarations();

      // All work is skipped when the newly built declarations match the copy stored at the end of
      // this block.
      if(!newDeclarations.IsSameAs(declarationsOnly)) {
        // Inference runs three times, with a defined-types rebuild between passes. Each pass is
        // given this comparer, so later passes run with the definitions gathered by the preceding
        // rebuild. The content receives the types from the second rebuild.
        Declarations = TypeInferencer.Inference(newDeclarations, this);
        UpdateDefinedTypes();
        Declarations = TypeInferencer.Inference(newDeclarations, this);
        MathInfo definedTypes = UpdateDefinedTypes();
        content.UpdateDefinedTypes(definedTypes);
        Declarations = TypeInferencer.Inference(newDeclarations, this);
        declarationsOnly = newDeclarations;
      }
    }

// Private Methods 

    private MathInfo UpdateDefinedTypes() {
      MathInfo definedTypes = BuildDefinedTypes();
      Key = DefinedTypeCache.Lookup(definedTypes);
      declaredObjects.Clear();

      if(definedTypes != null) {
        // A List result contributes each of its elements, and any other result is treated as a
        // single entry.
        if(definedTypes.NameID == NamesCode.List) {
          foreach(MathInfo item in definedTypes) {
            AddInferredObjectDefinition(item);
          }
        }
        else {
          AddInferredObjectDefinition(definedTypes);
        }
      }
      return definedTypes;
    }

    private MathInfo BuildDefinedTypes() {
      MathInfo definedType              = null;
      SymCommand command                = content.DataProvider.GetCommand(NamesCommands.DefinedTypes);

      if(command != null) {
        CommandFunctionInfo exec        = new CommandFunctionInfo(command, content.DataProvider, this);
        MathOnlyObj settings            = content.BuildModuleSettings();

        exec.UpdateModuleSettings(settings);
        exec.CalculationDetailsStatus   = ExecDetailStatus.ThisLevel;
        definedType                     = exec.ProcessExpression(null, content.DataProvider);

        // Warnings alone keep the computed result. Only an error discards it, and the fallback
        // below then substitutes CoreNone.
        if(exec.ErrorMessage.HasError || exec.ErrorMessage.HasWarnings) {
          if(exec.ErrorMessage.HasError) {
            definedType                 = null;
          }
        }
      }
      if(definedType == null) {
        definedType = Predefined.CoreNone;
      }
      return definedType;
    }

    private void AddInferredObjectDefinition(MathInfo typeSettingExpr) {
      // Only TypeSetting expressions with exactly two parameters, a name and a type, are recorded.
      // When a name is already present, the first definition stays.
      if(typeSettingExpr.NameID == NamesCore.TypeSetting && typeSettingExpr.ParameterCount == 2) {
        MathInfo nameExpr = typeSettingExpr.Parameter(1);
        MathInfo typeExpr = typeSettingExpr.Parameter(2);

        if(IsValidType(typeExpr)) {
          DynamicObjectDefinition objDefinition = DynamicObjectDefinition.Get(nameExpr.NameID, typeExpr);

          if(!declaredObjects.ContainsKey(nameExpr.NameID)) {
            declaredObjects.TryAdd(nameExpr.NameID, objDefinition);
          }
        }
      }
    }

    private bool IsValidType(MathInfo typeExpr) {      
      // A two-parameter TypeCondition is accepted as it is. Any other type must have its name in
      // the Types namespace.
      if(typeExpr.NameID == NamesCore.TypeCondition && typeExpr.ParameterCount == 2) {
        return true;
      }
      return MathCommon.NameList.GetNamespaceName(typeExpr.NameID) == "Types";
    }

// Type Definitions 

    public override IObjectTypeList GetObjectDefinitionList(int nameId) {
      // The base index is searched by the root namespace of the name, while the fallback checks
      // the full name ID against the declared map.
      int rootID                        = MathCommon.NameList.RootNamespace(nameId);

      IObjectTypeList objList           = objectIndex.GetObjectDefinitionList(rootID);
      if (objList == null && declaredObjects.ContainsKey(nameId)) {
        objList                         = new DynamicObjectTypeList(declaredObjects[nameId]);
      }
      else if(objList != null) {
        bool check =                      objList.IsDynamic;
      }
      return objList;
    }

    public override IObjectDefinition GetObjectDefinition(MathInfo expr) {
      IObjectDefinition objDefinition = null;
      IObjectTypeList list              = GetObjectDefinitionList(expr.NameID);

      if(list != null) {
        objDefinition                   = list.GetTypeDefinition(expr.Key);
      }
      // Falls back to the declared definition for the name when there is no list or the list has
      // no entry for the expression's key.
      if(objDefinition == null && declaredObjects.ContainsKey(expr.NameID)) {
        objDefinition                   = declaredObjects[expr.NameID];
      }
      return objDefinition;
    }
  }
}
