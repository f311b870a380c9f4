/*
 * Prepares and runs the clause build for object definitions. SymBuildData picks the definitions to
 * rebuild at construction. A full or initial build rebuilds everything, and so does a change to a
 * Sym or Build namespace function or to a function named in the call list; otherwise only changed
 * or uninitialized definitions are rebuilt and the rest are reused. Each rebuilt definition gets a
 * BuildClausesProcessorTask that reports to BuildClausesTask, which on Start queues the tasks
 * still pending and, when done, sends the completion and highlight commands. BuildSymFunctions
 * builds the Build and Sym namespace functions synchronously in two passes, first with the startup
 * type comparer and then with the build comparer, while the other aggregator tasks rebuild
 * generator-affected objects and update module type inference.
 */
using Pelvetro.Engine;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System;

namespace Pelvetro.DataController
{
    public class SymBuildData
    {
        /// <summary>
        /// Function definitions in the Build namespace; BuildSymFunctions builds this list before
        /// the Sym list in each of its passes.
        /// </summary>
        private readonly List<PelvetroObjectTypeList> buildItemList = new List<PelvetroObjectTypeList>();
        /// <summary>
        /// Functions in the Sym namespace, plus other functions named in the function call list; a
        /// non-empty list makes InferencingChanged true.
        /// </summary>
        private readonly List<PelvetroObjectTypeList> symItemList = new List<PelvetroObjectTypeList>();
        /// <summary>
        /// Every definition in this build keyed by NameID, whether rebuilt or reused;
        /// BuildClausesTask holds its Values view, so entries added after construction are still
        /// seen when that task starts.
        /// </summary>
        private readonly Dictionary<int, PelvetroObjectTypeList> itemList = new Dictionary<int, PelvetroObjectTypeList>();
        private readonly IDataProvider dataProvider;
        private readonly ObjectIndexer objectIndexer;
        private readonly SymFunctionCallList fnCallList;

        public IEnumerable<PelvetroObjectTypeList> ObjectList
        {
            get
            {
                return itemList.Values;
            }
        }
        public BuildClauseListTask BuildClausesTask { get; }
        public List<FindItem> DeprecatedResults = new List<FindItem>();
        public bool InferencingChanged
        {
            get
            {
                return symItemList.Count > 0;
            }
        }

        public SymBuildData(ObjectIndexer objectIndexer, SymTypeComparer typeComparer, IDataProvider dataProvider, BuildType whichBuild, Canceler cancel)
        {
            this.dataProvider = dataProvider;
            this.objectIndexer = objectIndexer;
            // Replaces the provider's BuildTypeComparer with a wrapper of the given comparer
            // before any definition is built.
            dataProvider.BuildTypeComparer = new BuildTypeComparer(typeComparer);
            // itemList.Values is a view of the dictionary, so the definitions added below become
            // visible to the task.
            BuildClausesTask = new BuildClauseListTask(itemList.Values, dataProvider, whichBuild, cancel, SynchronizationContext.Current);       
            fnCallList = new SymFunctionCallList(objectIndexer);
            // All and InitialBuild skip the incremental scan and go straight to the full rebuild
            // below.
            bool all = (whichBuild == BuildType.All || whichBuild == BuildType.InitialBuild);
            bool addAll = all;
            if (!addAll)
            {
                // The incremental scan stops at the first definition that forces a full rebuild.
                // Example: if the third definition is a changed Sym function, the first two have
                // already been added to the collections, and Clear below discards them before
                // everything is re-added.
                foreach (ObjectDefinitionTypeList objTypeList in objectIndexer)
                {
                    // A changed definition whose name appears in the function call list forces a
                    // full rebuild without being added itself.
                    if (objTypeList.Changed && fnCallList.FunctionNameList.Contains(objTypeList.NameID))
                    {
                        addAll = true;
                    }
                    else
                    {
                       addAll = AddObjectDefinition(objTypeList, all, cancel);
                    }
                    if (addAll)
                    {
                        break;
                    }
                }
            }
            if (addAll)
            {
                // Clear is needed because itemList.Add throws on a NameID already added during the
                // partial scan.
                Clear();
                foreach (ObjectDefinitionTypeList objTypeList in objectIndexer)
                {
                    // Passing true makes every definition build a fresh object and task; the
                    // returned flag is not needed here.
                    AddObjectDefinition(objTypeList, true, cancel);
                }
            }
        }

        private void Clear()
        {
            itemList.Clear();
            symItemList.Clear();
            buildItemList.Clear();
        }

        /// <summary>
        /// Acts only on a changed definition whose current built object has no task, such as one
        /// kept by the reuse branch of AddObjectDefinition. Unlike AddObjectDefinition it does not
        /// report whether Sym functions need rebuilding and leaves other functions out of
        /// symItemList.
        /// </summary>
        public void AddValidationObjectDefinition(ObjectDefinitionTypeList objTypeList, Canceler cancel)
        {
            if (objTypeList.Changed && objTypeList.BuiltObject.BuildTask == null)
            {
                PelvetroObjectTypeList builtObject = objTypeList.Build();
                objTypeList.BuiltObject = builtObject;
                builtObject.BuildTask = new BuildClausesProcessorTask(builtObject, dataProvider, BuildClausesTask, cancel);
                if (objTypeList.IsFunction)
                {
                    string ns = MathCommon.NameList.GetNamespaceName(builtObject.NameID);
                    switch (ns)
                    {
                        case "Sym":
                            symItemList.Add(builtObject);
                            break;
                        case "Build":
                            buildItemList.Add(builtObject);
                            break;
                    }
                }
                // The indexer assignment replaces the reused entry with the same NameID instead of
                // throwing as Add would.
                itemList[builtObject.NameID] = builtObject;
            }
        }

        /// <summary>
        /// Returns true only for a rebuilt function in the Sym or Build namespace, which tells the
        /// constructor to switch to a full rebuild.
        /// </summary>
        private bool AddObjectDefinition(ObjectDefinitionTypeList objTypeList, bool all, Canceler cancel)
        {
            bool needSymFn = false;
            // Rebuild when the definition changed, a full build was asked for, or its last clause
            // build did not reach SymInitialized, for example BuildError or TypesInitialized.
            if ((objTypeList.Changed || all || objTypeList.BuiltObject.ClauseStatus != SymObjectStatus.SymInitialized))
            {
                PelvetroObjectTypeList builtObject = objTypeList.Build();
                objTypeList.BuiltObject = builtObject;
              
                // The task reports to BuildClausesTask, which is what lets
                // BuildClauseListTask.Start queue it.
                builtObject.BuildTask = new BuildClausesProcessorTask(builtObject, dataProvider, BuildClausesTask, cancel);
              
                // Add throws if the NameID is already present, so the indexer must yield each
                // NameID once per pass after a Clear.
                itemList.Add(builtObject.NameID, builtObject);
                if (objTypeList.IsFunction)
                {
                    string ns = MathCommon.NameList.GetNamespaceName(builtObject.NameID);
                    switch (ns)
                    {
                        case "Sym":
                            symItemList.Add(builtObject);
                            needSymFn = true;
                            break;
                        case "Build":
                            buildItemList.Add(builtObject);
                            needSymFn = true;
                            break;
                        default:
                            {
                                // Other functions named in the call list join symItemList so
                                // BuildSymFunctions rebuilds them, but they do not force a full
                                // rebuild.
                                if (fnCallList.FunctionNameList.Contains(objTypeList.NameID))
                                {
                                    symItemList.Add(builtObject);
                                }
                            }
                            break;
                    }
                }
            }
            else
            {
                // Unchanged and already SymInitialized, so the previous built object is kept; a
                // null BuildTask marks it as reused, which AddValidationObjectDefinition checks
                // before rebuilding it.
                itemList.Add(objTypeList.BuiltObject.NameID, objTypeList.BuiltObject);
                objTypeList.BuiltObject.BuildTask = null;
            }
            return needSymFn;
        }

        internal IObjectTypeList GetObjectDefinitionList(int nameId)
        {
            // Returns null when no definition with that NameID is in this build.
            if(itemList.TryGetValue(nameId, out PelvetroObjectTypeList typeList))
            {
                return typeList;
            }
            return null;
        }
        /// <summary>
        /// When needSymFnBuild is true, builds Build functions, then Predefined symbols, then Sym
        /// functions, first as TypesInitialized with StartupTypeComparer and again as
        /// SymInitialized with cleared clauses after UpdateTypeComparer; otherwise it only
        /// refreshes the type comparer.
        /// </summary>
        internal void BuildSymFunctions(bool needSymFnBuild)
        {
            if(needSymFnBuild)
            {   
                //Functions are not enabled while SymContentBuilder runs
                dataProvider.Functions.Enabled = false;

                //Have to replace all the Sym functions becasue the ExprBuilder caches functions
                foreach (PelvetroObjectTypeList item in buildItemList)
                {
                    BuildItem(item, SymObjectStatus.TypesInitialized);
                }

                // Predefined errors are added to the error list and do not stop the build.
                foreach(IErrorMessage msg in Predefined.InitializePredefined(dataProvider.StartupTypeComparer))
                {
                    dataProvider.AddErrorToErrorList(msg);
                }

                //Second pass using built-in symbols
                foreach (PelvetroObjectTypeList item in symItemList)
                {
                    BuildItem(item, SymObjectStatus.TypesInitialized);
                }

                // Cached inference results and Version5 cached functions from the first pass are
                // dropped so the second pass does not reuse them.
                TypeInferencer.ClearCache();
                ExprBuilder eb = dataProvider.GetExprBuilder(ExprBuilderVersion.Version5);
                eb.FunctionCache.Clear();

                dataProvider.UpdateTypeComparer();                              //rebuild again using type info.

                foreach (PelvetroObjectTypeList item in buildItemList)
                {
                    // Clauses from the TypesInitialized pass are removed before the item is
                    // rebuilt at SymInitialized.
                    ClearObjectClauses(item);
                    BuildItem(item, SymObjectStatus.SymInitialized);
                }

                foreach (IErrorMessage msg in Predefined.InitializePredefined(dataProvider.BuildTypeComparer))
                {
                    dataProvider.AddErrorToErrorList(msg);
                }

                //Second pass using built-in symbols
                foreach (PelvetroObjectTypeList item in symItemList)
                {
                    ClearObjectClauses(item);
                    BuildItem(item, SymObjectStatus.SymInitialized);
                    // Stops at the first Sym function that fails; the ones after it keep
                    // TypesInitialized status, so BuildClauseListTask.Start still treats them as
                    // pending.
                    if(item.ClauseStatus == SymObjectStatus.BuildError)
                    {
                        break;
                    }
                }

                dataProvider.Functions.Enabled = true;
                eb.FunctionCache.Clear();                   //remove functions, so IJL data is used             
            }
            else
            {
                dataProvider.UpdateTypeComparer();
            }
        }
       
        /// <summary>
        /// Creates a list effected by object generators
        /// </summary>
        /// <returns></returns>
        internal List<ObjectDefinitionTypeList> BuildObjectGeneratorList()
        {
            // Each type list is added at most once: the inner breaks stop at its first property
            // whose expression is an ObjectGenerator call with exactly one parameter.
            var effectedList = new List<ObjectDefinitionTypeList>();
            foreach (ObjectDefinitionTypeList item in objectIndexer)
            {
                bool added = false;
                foreach (IObjectDefinition entry in item.Items)
                {
                    foreach (ObjectProperty prop in entry.GetProperties())
                    {
                        if (prop.Expression.NameID == NamesCode.ObjectGenerator && prop.Expression.ParameterCount == 1)
                        {
                            if(item.NameID == NamesCore.GetLibraryDefinitions)
                            {   //treat as changed, because results imported before treegen wrong
                                item.Changed = true;
                            }
                            added = true;
                            break;
                        }
                    }
                    if (added)
                    {
                        break;
                    }
                }
                if (added)
                {
                    effectedList.Add(item);
                }
            }
            return effectedList;
        }

        /// <summary>
        /// Builds one function definition synchronously for BuildSymFunctions. The status is set
        /// before building so a thrown exception can overwrite it with BuildError; on success
        /// ClearChanged runs, on failure the error is logged and the changed flag stays set.
        /// </summary>
        private void BuildItem(PelvetroObjectTypeList nxtObject, SymObjectStatus status)
        {
            try
            {
                // Always null here, so no build log is passed to BuildClauses.
                BuildLogInfo logInfo = null;
                ITypeComparer typeComparer = dataProvider.BuildTypeComparer;
                // The status only chooses the comparer for clause initialization; BuildClauses
                // below always gets BuildTypeComparer.
                if (status == SymObjectStatus.TypesInitialized)
                {
                    typeComparer = dataProvider.StartupTypeComparer;
                }

                InitializeObjectClauses(nxtObject, typeComparer);
                nxtObject.ClauseStatus = status;

                // Only the TypesInitialized pass builds clauses with wellknownObject set.
                bool wellknownObject = false;
                if (status == SymObjectStatus.TypesInitialized)
                {
                    wellknownObject = true;            //must be in Build or Sym namespace
                }

                foreach (var childItem in nxtObject.Items)
                {
                    if(childItem is PelvetroObjectDefinition item)
                    {
                        item.BuildClauses(dataProvider, dataProvider.BuildTypeComparer, wellknownObject, logInfo);
                    }
                }
                nxtObject.ClearChanged();
            }
            catch (Exception ex)
            {
                nxtObject.ClauseStatus = SymObjectStatus.BuildError;
                var error = new ObjectListValidationError("Build", "Exception: " + ex.Message, nxtObject, ErrorMessageLevel.Error); 
                dataProvider.AddErrorToErrorList(error);
            }          
        }

        /// <summary>
        /// Clears clauses on PelvetroObjectDefinition items only; other item kinds are skipped.
        /// </summary>
        private static void ClearObjectClauses(PelvetroObjectTypeList selectedObjDef)
        {
            foreach (PelvetroObjectDefinition expression in selectedObjDef.Items.Where((item) => item is PelvetroObjectDefinition).Cast<PelvetroObjectDefinition>())
            {
                expression.ClearClauses();
            }
        }

        /// <summary>
        /// Initializes clauses with the given comparer and no log info, on PelvetroObjectDefinition
        /// items only.
        /// </summary>
        private static void InitializeObjectClauses(PelvetroObjectTypeList selectedObjDef, ITypeComparer typeComparer)
        {
            foreach (PelvetroObjectDefinition expression in selectedObjDef.Items.Where((item) => item is PelvetroObjectDefinition).Cast<PelvetroObjectDefinition>())
            {
                expression.InitializeClauses(typeComparer, null);
            }
        }

        /// <summary>
        /// Rebuilds one definition outside the constructor's selection: cancels and drops the old
        /// task, builds a fresh object from the indexer, and returns its task reporting to
        /// parentTask instead of BuildClausesTask, so BuildClauseListTask.Start leaves it to that
        /// parent.
        /// </summary>
        internal BuildClausesProcessorTask Update(int objectNameId, INotifyTask parentTask, Canceler cancel)
        {
            if(itemList.TryGetValue(objectNameId, out PelvetroObjectTypeList oldTypeList))
            {
                if(oldTypeList != null)
                {
                    oldTypeList.BuildTask?.Cancel();
                    itemList.Remove(objectNameId);
                }
            }

            // The indexer must hold an ObjectDefinitionTypeList for this id; the cast throws for
            // any other type.
            ObjectDefinitionTypeList objTypeList = (ObjectDefinitionTypeList)objectIndexer.GetObjectDefinitionList(objectNameId);
            PelvetroObjectTypeList builtObject = objTypeList.Build();
            objTypeList.BuiltObject = builtObject;
            builtObject.BuildTask = new BuildClausesProcessorTask(builtObject, dataProvider, parentTask, cancel);
            // Any non-null earlier entry for this id was removed above, so Add does not collide
            // with it.
            itemList.Add(builtObject.NameID, builtObject);
            return builtObject.BuildTask;
        }
    }

    /// <summary>
    /// Updates type inference for one content module; BuildTypeInferenceModulesTask creates one of
    /// these per module and is passed in as the notify task.
    /// </summary>
    internal class TypeInferenceModuleProcessorTask : SymTaskBase
    {
        private readonly IObjectDataProvider dataProvider;
        private readonly ContentModule contentModule;

        public TypeInferenceModuleProcessorTask(ContentModule contentModule, IObjectDataProvider dataProvider, INotifyTask notifyTask, Canceler cancel) :
            base(cancel)
        {
            this.contentModule = contentModule;
            this.dataProvider = dataProvider;
            NotifyTask = notifyTask;
        }

        public override SymTaskType TaskType => SymTaskType.TypeInference;

        public override void Run(SynchronizationContext uiContext)
        {
            if (!WasCanceled)
            {
                // A canceled task skips the update entirely.
                contentModule.UpdateTypeInferencing(dataProvider);
            }
        }

        /// <summary>
        /// Reports the stored exception as an application-level error under the Build source.
        /// </summary>
        public override void UpdateUIError(object state)
        {
            var error = new ExceptionErrorMessage(ErrorMessageLevel.ApplicationException, "Build", Error);
            dataProvider.AddErrorToErrorList(error);
        }
    }

    /// <summary>
    /// Builds the clauses of one PelvetroObjectTypeList and reports to its NotifyTask, which is
    /// either BuildClausesTask or the parent passed to SymBuildData.Update.
    /// </summary>
    public class BuildClausesProcessorTask : SymTaskBase
    {
        private readonly PelvetroObjectTypeList selectedObjDef;
        private readonly IDataProvider dataProvider;

        /// <summary>
        /// Passed through to InitializeClauses and BuildClauses; null unless a caller sets it.
        /// </summary>
        public BuildLogInfo LogInfo;

        public int NameID
        {
            get { return selectedObjDef.NameID; }
        }

        public BuildClausesProcessorTask(PelvetroObjectTypeList selectedObjDef, IDataProvider dataProvider, INotifyTask notifyTask, Canceler cancel) :
            base(cancel)
        {
            this.selectedObjDef = selectedObjDef;
            this.dataProvider = dataProvider;
            NotifyTask = notifyTask;
        }

        public override SymTaskType TaskType => SymTaskType.BuildItem;

        public override void Run(SynchronizationContext uiContext)
        {
            if(WasCanceled)
            {
                return;
        }

            // Objects already built to SymInitialized, such as Sym functions finished by
            // BuildSymFunctions, are skipped.
            if (selectedObjDef.ClauseStatus != SymObjectStatus.SymInitialized)
            {
                foreach(var childItem in selectedObjDef.Items)
                {
                    // Invalid definitions are neither initialized here nor built below.
                    if(childItem is PelvetroObjectDefinition item && item.IsValid)
                    {
                        item.InitializeClauses(dataProvider.BuildTypeComparer, LogInfo);
                    }
                }
                // Status changes only on success, so a canceled or failed object stays below
                // SymInitialized.
                if(BuildClauses(selectedObjDef))
                {
                    selectedObjDef.ClauseStatus = SymObjectStatus.SymInitialized;
                }
            }
        }

        /// <summary>
        /// Returns false if cancellation is seen after any child or an exception is thrown; the
        /// exception is kept in Error for UpdateUIError, and ClearChanged runs only when every
        /// child was processed.
        /// </summary>
        private bool BuildClauses(PelvetroObjectTypeList selectedObjDef)
        {
            bool success = true;
            try
            {
                foreach (var childItem in selectedObjDef.Items)
                {
                    if (childItem is PelvetroObjectDefinition item)
                    {
                        if(item.IsValid)
                        {
                            item.BuildClauses(dataProvider, dataProvider.BuildTypeComparer, false, LogInfo);
                        }
                    }
                    // Cancellation is checked after each child, so the current child always
                    // finishes first.
                    if(WasCanceled)
                    {
                        success = false;
                        break;
                    }
                }
                if(success)
                {
                    selectedObjDef.ClearChanged();
                }
            }
            catch (Exception ex)
            {
                Error = ex;
                success = false;
            }
            return success;
        }

        public override void UpdateUIError(object state)
        {
            var error = new ExceptionErrorMessage(ErrorMessageLevel.ApplicationException, "Build", Error);
            dataProvider.AddErrorToErrorList(error);
        }
    }

    /// <summary>
    /// Aggregates the clause tasks of one SymBuildData and sends progress and completion commands
    /// to the data provider.
    /// </summary>
    public class BuildClauseListTask : AggregatorTaskBase
    {
        private readonly IDataProvider dataProvider;
        /// <summary>
        /// The itemList.Values view from SymBuildData, read only when Start runs.
        /// </summary>
        private readonly IEnumerable<PelvetroObjectTypeList> objDefList;
        private readonly BuildType whichBuild;

        public override SymTaskType TaskType => SymTaskType.BuildList;

        public BuildClauseListTask(IEnumerable<PelvetroObjectTypeList> objDefList, IDataProvider dataProvider,
            BuildType whichBuild, Canceler cancel, SynchronizationContext uiContext) : base(uiContext, cancel)
        {
            this.objDefList = objDefList;
            this.dataProvider = dataProvider;
            this.whichBuild = whichBuild;
            progressNotification = true;        //need for package builds so it doesn't complete without all package tasks. Adds slight progress jitter when multi-threaded.
        }

        public override void Start()
        {
            // Only objects still below SymInitialized whose task reports to this aggregator are
            // queued; tasks given another parent by SymBuildData.Update are left to that parent,
            // and TryAdd ignores an ID already queued.
            foreach (PelvetroObjectTypeList selectedObjDef in objDefList)
            {
                if (selectedObjDef.ClauseStatus != SymObjectStatus.SymInitialized) 
                {  //if selected object has changed, then its task would be one of the changed objects
                    // Every object below SymInitialized got a task when it was built, so this is
                    // expected to be non-null.
                    BuildClausesProcessorTask buildDefinitionTask = selectedObjDef.BuildTask;
                    if (buildDefinitionTask.NotifyTask == this)
                    {
                        taskList.TryAdd(buildDefinitionTask.ID, buildDefinitionTask);
                    }
                }
            }
            base.Start();
        }

        protected override void UpdateUIProgress(object state)
        {
            var command = new NotifyBuildProgressCommand(PercentComplete, BuildProgress.InProgress, true);
            dataProvider.ProcessCommand(command);
        }

        protected override void UpdateUICompleted(object state)
        {
            System.Console.WriteLine("Build clauses UpdateUICompleted (start)");
            // The flag is set by any object still marked Changed, since successful builds call
            // ClearChanged; GetLibraryDefinitions is ignored because BuildObjectGeneratorList
            // forces its Changed flag on.
            bool anyObjectsChanged = false;
            // The data provider must also implement IContentEditor; the cast throws otherwise.
            var contentEditor = (IContentEditor)dataProvider;
            foreach (ObjectDefinitionTypeList objectDef in contentEditor.IndexManager.ObjectIndex)
            {
                if(objectDef.NameID != NamesCore.GetLibraryDefinitions && objectDef.Changed)
                {
                    anyObjectsChanged = true;
                }
            }

            var command = new NotifyBuildProgressCommand(100, BuildProgress.Completed, anyObjectsChanged)
            {
                BuildType = whichBuild
            };
            dataProvider.ProcessCommand(command);

            //The delete list is kept for an immutable transformation build
            if (whichBuild != BuildType.InitialBuild)
            {
                HashSet<int> tempSet = new HashSet<int>();
                foreach (var completeItem in completedList.Values)
                {
                    if (completeItem is BuildClausesProcessorTask taskItem)
                    {
                        tempSet.Add(taskItem.NameID);
                    }
                }
                contentEditor.IndexManager.ObjectIndex.ClearDeleteList();
            }
            dataProvider.ProcessCommand(new NotifyHighlightChange(false));
            System.Console.WriteLine("Build clauses UpdateUICompleted (end)");
        }
    }

    /// <summary>
    /// Rebuilds the objects affected by object generators: the constructor asks the generator
    /// builder for the name ids to rebuild and creates one clause task per id through
    /// SymBuildData.Update, each reporting to this aggregator.
    /// </summary>
    public class BuildAutogeneratedObjectsTask : AggregatorTaskBase
    {
        private readonly SymBuild builder;
        private readonly IDataProvider dataProvider;

        public override SymTaskType TaskType => SymTaskType.BuildAutogenerated;
        public List<SymObjectModule> ObjectModuleList;
        
        public BuildAutogeneratedObjectsTask(SymBuild builder, AutogeneratedObjectBuilder objectBuilder,
            SymBuildData buildData, IDataProvider dataProvider, Canceler cancel, SynchronizationContext uiContext) : base(uiContext, cancel) 
        {
            this.builder = builder;
            this.dataProvider = dataProvider;
            ObjectModuleList = objectBuilder.ObjectModuleList;
          
            // BuildObjectGeneratorList may mark GetLibraryDefinitions as changed before the
            // generator builder runs.
            foreach (int item in objectBuilder.Build(buildData.BuildObjectGeneratorList()))
            {
                BuildClausesProcessorTask task = buildData.Update(item, this, cancel);
                taskList.TryAdd(task.ID, task);
            }       
        }

        protected override void UpdateUICompleted(object state)
        {
            builder.NotifyComplete(this);
            if (dataProvider.AutogeneratedObjectLibrary != null)
            {
                var command = new UpdateGeneratedObjectModules(dataProvider.AutogeneratedObjectLibrary, ObjectModuleList);
                dataProvider.ProcessCommand(command);
            }
        }
    }

    /// <summary>
    /// Queues one TypeInferenceModuleProcessorTask per ContentModule in the module list on the
    /// standard queue.
    /// </summary>
    public class BuildTypeInferenceModulesTask : AggregatorTaskBase
    {
        private readonly SymBuild builder;

        public override SymTaskType TaskType => SymTaskType.BuildAutogenerated;

        public BuildTypeInferenceModulesTask(SymBuild builder, ContainerDictionary moduleList,
            Canceler cancel, SynchronizationContext uiContext) : base(uiContext, cancel) 
        {
            this.builder = builder;
            whichQueue = ThreadedTaskProcessorQueue.Standard;

            foreach (var item in moduleList)
            {
                // Members that are not ContentModule are skipped.
                if(item.Member is ContentModule contentModule)
                {
                    var task = new TypeInferenceModuleProcessorTask(contentModule, builder.DataProvider, this, cancel);
                    taskList.TryAdd(task.ID, task);
                }
            }
            cancelOnError = true;
        }

        protected override void UpdateUICompleted(object state)
        {
            System.Console.WriteLine("Build type inference modules UpdateUICompleted (start)");
            builder.NotifyComplete(this);
            System.Console.WriteLine("Build type inference modules UpdateUICompleted (end)");
        }
    }

    /// <summary>
    /// Holds the clauses and properties of one object, taken either from a module item container or
    /// from two expression lists.
    /// </summary>
    public class SymObjectItem
    {
        private readonly List<SymClause> clauses = new List<SymClause>();
        private readonly List<ObjectProperty> properties = new List<ObjectProperty>();

        public SymObjectItem(ModuleItemContainer item)
        {
            // Every clause created below carries the owner's NameID.
            OwnerNameID = item.Owner.Member.NameID;

            // Without a function the object has properties only.
            if (item.Item.Function != null)
            {
                foreach(ObjectClause objClause in item.Item.Function.GetClauses())
                {
                    clauses.Add(new SymClause(objClause.Clause, objClause.ID, OwnerNameID));
                }
            }
            foreach (ObjectProperty prop in item.Item.Properties)
            {
                prop.ClearTypeInfo();
                properties.Add(prop);
            }
        }
        /// <summary>
        /// Only validates the clause list: clauses stay empty and OwnerNameID keeps its default of
        /// 0. A null list of either kind is accepted; a list with the wrong head NameID throws.
        /// </summary>
        public SymObjectItem(MathInfo propertiesList, MathInfo clauseList)
        {
            if (propertiesList != null)
            {
                if (propertiesList.NameID == NamesProperties.Properties)
                {
                    foreach (MathInfo prop in propertiesList)
                    {
                        // Each child expression is wrapped in a new ObjectProperty.
                        var prop2 = new ObjectProperty(new MathOnlyObj(prop));
                        properties.Add(prop2);
                    }
                }
                else
                {
                    throw new Exception("Invalid object definition expression");
                }
            }
            if (clauseList != null && clauseList.NameID != NamesCore.ClauseList)
            {
                throw new Exception("Invalid object definition expression");
            }
        }

        public IEnumerable<SymClause> Clauses 
        {
            get
            {
                return clauses;
            }
        }
        public IEnumerable<ObjectProperty> Properties
        {
            get
            {
                return properties;
            }
        }
        public int OwnerNameID { get; private set; }
    }
}
