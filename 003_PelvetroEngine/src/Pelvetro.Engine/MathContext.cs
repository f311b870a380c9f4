/*
 * Runs functions against match-parameter expressions and memoizes their results. MathContext looks
 * up a MathFunction through the data provider and asks the builder's FunctionCache for a stored
 * FunctionResult. On a miss it has the builder execute the function, and it stores the result only
 * when no error was recorded and the run was not canceled. Memoizer keeps one FunctionResultList
 * per function key. TrimMemoizerTask calls ShrinkInTask, which scores entries by node size, hit
 * count and age, then evicts those above a threshold found by bisection. ObjectFunction and
 * ObjectClause hold editable, XML-serialized clause lists, and the binding classes pair variables
 * with eager or lazily built values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;


namespace Pelvetro.Engine
{
	/// <summary>
	/// Holds the state of one execution run: its status, result, errors, details and cancel flag.
	/// Clear resets this state so the context can be reused.
	/// </summary>
	public class MathContext
	{
		/// <summary>
		/// Captured from SynchronizationContext.Current by both constructors, so it is null when
		/// the context is built on a thread that has none.
		/// </summary>
		public SynchronizationContext UIContext;
		/// <summary>
		/// Both constructors assign a Canceler, so this is not null after construction.
		/// </summary>
		public Canceler Cancel { get; private set; }
		public int StackDepth;
		public List<IErrorMessage> ErrorMessages { get; private set; } = new List<IErrorMessage>();
		public bool HasError { get { return ErrorMessages.Count > 0; } }
		/// <summary>
		/// The first recorded error, or null when ErrorMessages is empty.
		/// </summary>
		public IErrorMessage Error { get { return ErrorMessages.FirstOrDefault(); } }
		public bool Processing;
		public bool Aborted;
		public MathTaskStatus Status;
		public MathInfo ProcessExpr;
		public MathInfo Result;
		public DetailBuilder Details;
		/// <summary>
		/// Stays null until SetStackOverflow creates it, and AddStackError appends to it.
		/// </summary>
		public List<OverflowEntry> OverflowStack;
		public int MaxExecutedStackDepth { get; set; }
		public IObjectDataProvider DataProvider { get; }
		public ExprBuilder Builder { get; }
		public ITypeComparer TypeComparer { get; }

		public bool BuildUnitTest;

		public int ClauseOwnerNameID = -1;
		/// <summary>
		/// Starts off, and the two-argument constructor leaves it off. ExecuteTypeFunction switches
		/// it on when a DetailBuilder is passed, and nothing here switches it back.
		/// </summary>
		public ExecDetailStatus DetailsStatus = ExecDetailStatus.DetailsOff;

		/// <summary>
		/// Wraps paramList in a match-parameters expression and runs it in a fresh context with
		/// details off. It returns only Result, so errors added through AddError still reach the
		/// data provider, while anything else recorded in the context is dropped with it.
		/// </summary>
		public static MathInfo ProcessFunction(int functionNameId, IEnumerable<MathInfo> paramList, IObjectDataProvider dataProvider, ITypeComparer typeComparer)
		{
			MathInfo matchParamExpr = MathCommon.NewMatchParametersExpr(paramList, typeComparer);
			MathContext context = new MathContext(dataProvider, typeComparer);
			context.ExecuteFunction(functionNameId, matchParamExpr);
			return context.Result;
		}

		public MathContext(Canceler cancel, IObjectDataProvider dataProvider, ITypeComparer typeComparer, ExecDetailStatus detailsStatus)
		{
			Cancel = cancel;
			// A null cancel is replaced so Cancel always has a value.
			if (Cancel == null) Cancel = new Canceler();
			DataProvider = dataProvider;
			TypeComparer = typeComparer;
			// Both constructors request the same builder version from the provider.
			Builder = dataProvider.GetExprBuilder(ExprBuilderVersion.Version5);
			Clear();
			DetailsStatus = detailsStatus;
			MaxExecutedStackDepth = 0;
			UIContext = SynchronizationContext.Current;
		}

		public MathContext(IObjectDataProvider dataProvider, ITypeComparer typeComparer)
		{
			Cancel = new Canceler();
			DataProvider = dataProvider;
			TypeComparer = typeComparer;
			Builder = dataProvider.GetExprBuilder(ExprBuilderVersion.Version5);
			Clear();
			MaxExecutedStackDepth = 0;
			UIContext = SynchronizationContext.Current;
		}

		/// <summary>
		/// Converts each parameter into the data namespace, finds the matching function and either
		/// reuses a cached result or executes it. A non-null result is converted back with
		/// FromDataNamespace before it is returned. Passing details forces a real execution and
		/// leaves DetailsStatus on for this context.
		/// </summary>
		public MathInfo ExecuteTypeFunction(int fnNameId, IEnumerable<MathInfo> paramList, DetailBuilder details = null)
		{
			if(details != null)
			{
				DetailsStatus = ExecDetailStatus.DetailsOn;
			}
			CompareExecutable comparer = new CompareExecutable(TypeComparer);
			IEnumerable<MathInfo> paramDataList = null;
			// Select is lazy, so each ToDataNamespace conversion runs when NewMatchParametersExpr
			// enumerates the sequence.
			if (paramList != null) paramDataList = paramList.Select(item => item.ToDataNamespace(comparer));
			MathInfo paramExpr = MathCommon.NewMatchParametersExpr(paramDataList, TypeComparer);
			Counters.SymTypeComparer_ExecuteTypeFunction++;
			MathInfo result = null;
			MathFunction function = DataProvider.Functions.Get(paramExpr, fnNameId, -1, TypeComparer);
			try
			{
				if (function						!= null)
				{

					FunctionResult cached = Builder.FunctionCache.FunctionResultLookup(function, paramExpr);
					// A cached hit is used only when no details are requested. A detailed call
					// executes again so the DetailBuilder gets filled, and its result is still
					// stored afterwards.
					if (cached != null && details == null)
					{
						Counters.SymTypeComparer_ExecuteTypeFunctionCache++;
						result = cached.Expr;
					}
					else
					{
						Counters.SymTypeComparer_ExecuteTypeFunctionProcess++;
						result = Builder.ExecuteFunction(function, paramExpr, null, this, details);
						// A Null-named result is turned into C# null before caching, so the cache
						// stores a null Expr for such calls.
						if (result != null && result.NameID == NamesCode.Null) result = null;

						// HasError counts every error on this context, including errors from
						// earlier calls. A previous error therefore blocks caching here until
						// Clear runs. A canceled run is not stored either.
						if (!HasError && (Cancel == null || !Cancel.Canceled))
						{
							Builder.FunctionCache.AddFunctionResult(function, paramExpr, result);
						}
					}
				}
			}
			catch (SymStackOverflowException ex)
			{
				// The wrapped exception carries the original paramList, not the data-namespace
				// copies, so the reported call matches what the caller passed.
				MathInfo paramExprFull = new MathInfo(function.NameID, paramList, null, Predefined.TypeObject, TypeComparer);
				throw new FunctionException("Execution of a type function resulted in a stack overflow", ex, paramExprFull);
			}
			// The cached path can return a Null-named expression, so it is checked again before
			// converting back.
			if (result != null)
			{
				if (result.NameID == NamesCode.Null) result = null;
				else result = result.FromDataNamespace(comparer);
			}
			return result;
		}

		/// <summary>
		/// Sets Status for the run: NoResult when no function matches, Error when the function has
		/// no clauses or an exception escapes, otherwise whatever ExecuteMatchFunction decides.
		/// </summary>
		public void ExecuteFunction(int functionNameId, MathInfo matchParamExpr)
		{
			try
			{
				MathFunction function = DataProvider.Functions.Get(matchParamExpr, functionNameId, -1, TypeComparer);
				if (function != null)
				{
					if (function.Clauses.Any()) ExecuteMatchFunction(function, matchParamExpr);
					else
					{
						Status = MathTaskStatus.Error;
						AddError(new ErrorMessage($"The function {MathCommon.NameList.GetName(function.NameID)} has no clauses.  This can be caused if the function assigned to a command has a different number of parameters from the definition of the command"));
					}
				}
				else
				{
					Status = MathTaskStatus.NoResult;	//Unhandled message
				}
			}
			catch (Exception ex)
			{
				Status = MathTaskStatus.Error;
				AddError(new ExceptionErrorMessage("Exception", ex));
			}
		}

		/// <summary>
		/// Executes the function and leaves its outcome in Result and Status. The cache is used
		/// only when Details is null, so runs that collect details never read from or write to it.
		/// The final Status is Error if any error exists, else Completed for a non-null Result,
		/// else NoResult.
		/// </summary>
		private void ExecuteMatchFunction(MathFunction function, MathInfo matchExpr)
		{
			// Each detailed call starts a new DetailBuilder, replacing details from an earlier
			// call.
			if (DetailsStatus == ExecDetailStatus.DetailsOn) Details = new DetailBuilder(null);
			try
			{
				if (Details == null)
				{
					FunctionResult functionResult = Builder.FunctionCache.FunctionResultLookup(function, matchExpr);
					if (functionResult != null) Result = functionResult.Expr;
					else
					{
						// The third argument to MathBindingList is false here and true on the
						// detailed path below.
						Result = Builder.ExecuteFunction(function, matchExpr, new MathBindingList(DataProvider, TypeComparer, false), this, Details);
						if (Result != null && Result.NameID == NamesCode.Null) Result = null;

						if (!HasError && (Cancel == null || !Cancel.Canceled))
						{
							Builder.FunctionCache.AddFunctionResult(function, matchExpr, Result);
						}
					}
				}
				else
				{
					//Do not save the result if detailed runs are not being saved
					Result = Builder.ExecuteFunction(function, matchExpr, new MathBindingList(DataProvider, TypeComparer, true), this, Details);
					if (Result != null && Result.NameID == NamesCode.Null) Result = null;
				}
			}
			catch (Exception ex)
			{
				// Caught exceptions go straight into ErrorMessages rather than through AddError,
				// so they are not forwarded to the data provider. Status is set from HasError just
				// below.
				ErrorMessages.Add(new ErrorMessage(ex.Message));
			}
			if (HasError)
			{
				Status = MathTaskStatus.Error;
				return;
			}

			Status = (Result != null) ? MathTaskStatus.Completed : MathTaskStatus.NoResult;
			return;
		}

		/// <summary>
		/// Resets the per-run fields only. Cancel, OverflowStack, MaxExecutedStackDepth and
		/// DetailsStatus keep their values.
		/// </summary>
		public void Clear()
		{
			Status = MathTaskStatus.New;
			Result = null;
			Details = null;
			StackDepth = 0;
			Processing = false;
			Aborted = false;
			ErrorMessages.Clear();
		}

		/// <summary>
		/// Records the error locally, forwards it to the provider's error list and forces Status to
		/// Error, whatever it was before.
		/// </summary>
		public void AddError(IErrorMessage errMsg)
		{
			ErrorMessages.Add(errMsg);
			DataProvider.AddErrorToErrorList(errMsg);
			Status = MathTaskStatus.Error;
		}

		/// <summary>
		/// Creates the list only once, so repeated calls keep the entries already recorded.
		/// </summary>
		internal void SetStackOverflow()
		{
			if (OverflowStack == null)
			{
				OverflowStack = new List<OverflowEntry>();
			}
		}

		/// <summary>
		/// Expects SetStackOverflow to have created OverflowStack first.
		/// </summary>
		internal void AddStackError(int nameId, MathInfo matchExpr)
		{
			OverflowStack.Add(new OverflowEntry(nameId, matchExpr));
		}
	}

	/// <summary>
	/// One frame recorded for a stack overflow: the function name ID and the expression it was
	/// matched with. ToString prints "namespace.name: expr", or "null" for a missing expression.
	/// </summary>
	public class OverflowEntry
	{
		public int Function;
		public MathInfo MatchExpr;

		public OverflowEntry(int function, MathInfo matchExpr)
		{
			Function = function;
			MatchExpr = matchExpr;
		}

		public override string ToString()
		{

			string functionName = MathCommon.NameList.GetName(Function);
			string namespaceName = MathCommon.NameList.GetNamespaceName(Function);
			string matchExpr = MatchExpr == null ? "null" : MatchExpr.ToString();
			return $"{namespaceName}.{functionName}: {matchExpr}";
		}
	}

	/// <summary>
	/// An executable clause owned by a function name. Clause is a new MathOnlyObj built from the
	/// source, and ExeClauseInfo holds the form that MathFunction.IsSameAs compares.
	/// </summary>
	public class SymClause
	{
		public int ID { get; private set; }
		public int OwnerNameID { get; private set; }
		public MathOnlyObj Clause;

		public MathInfo ClauseInfo;
		public MathInfo ExeClauseInfo;
		public bool IsValid = true;
		public static int multipleTypes;

		public SymClause(MathOnlyObj clause, int clauseId, int ownerNameId)
		{
			ID = clauseId;
			OwnerNameID = ownerNameId;
			Clause = new MathOnlyObj(clause);
		}

		public void BuildExeClauseList(MathInfo clause)
		{
			ExeClauseInfo = clause;
		}

		/// <summary>
		/// Walks expr depth-first and collects every MatchParameters node, renamed to
		/// functionNameId. It does not descend into a MatchParameters node it has already taken.
		/// </summary>
		private static void GetMatchParameterInstances(MathOnlyObj expr, List<MathOnlyObj> matchParamList, int functionNameId)
		{
			if (expr.NameID == NamesCode.MatchParameters)
			{
				MathOnlyObj unitFunction = new MathOnlyObj(expr);
				unitFunction.Rename(functionNameId);
				matchParamList.Add(unitFunction);
			}
			else
			{
				foreach (MathOnlyObj subExpr in expr)
				{
					GetMatchParameterInstances(subExpr, matchParamList, functionNameId);
				}
			}
		}

		public override string ToString()
		{
			return "SymClause - " + Clause.ToString();
		}
	}

	/// <summary>
	/// A function identified by name ID and processing type. Equals and GetHashCode use only those
	/// two fields, while IsSameAs also compares the clauses.
	/// </summary>
	public class MathFunction
	{
		private readonly List<SymClause> clauseList;
		public IEnumerable<SymClause> Clauses => clauseList;
		public IInternalFunction BuiltInFunction => Key.Info.BuiltInFunction;
		public bool IsCallByName { get; private set; }
		/// <summary>
		/// Results are memoized unless the built-in implementation reports itself as uncached or
		/// the name is one of the call-by-name names.
		/// </summary>
		public bool IsCached
		{
			get
			{
				if (BuiltInFunction != null && !BuiltInFunction.IsCached) return false;
				if (IsCallByName) return false;
				return true;
			}
		}
		private const int prNumber = 7413463;
		public int NameID { get; }
		public MathFunctionProcessingType ProcessingType => Key.ProcessingType;
		public MathFunctionKey Key { get; private set; }
		public bool IsBuilt = true;

		/// <summary>
		/// A fixed set of names treated as call-by-name. Their results are never cached, because
		/// IsCached returns false for them.
		/// </summary>
		static bool GetIsCallByName(int nameId)
		{
			if (nameId == NamesCode.Assert) return true;
			if (nameId == NamesCode.AssertList) return true;
			if (nameId == NamesCode.ElseList) return true;
			if (nameId == NamesInternal.LambdaAbstraction) return true;
			if (nameId == NamesInternal.IsRedex) return true;
			if (nameId == NamesCode.UnitTest) return true;
			if (nameId == NamesInternal.ValueOf) return true;
			if (nameId == NamesCode.Bindings) return true;
			return false;
		}


		public MathFunction(MathFunctionKey key)
		{
			NameID = key.Info.FunctionNameID;
			IsCallByName = MathFunction.GetIsCallByName(NameID);
			clauseList = new List<SymClause>();
			Key = key;
		}

		/// <summary>
		/// Uses the same two fields as Equals. When the processing type's integer value is 0, the
		/// product is 0 and the hash is just NameID.
		/// </summary>
		public override int GetHashCode()
		{
			return NameID ^ (prNumber * (int)ProcessingType);
		}

		public override bool Equals(object obj)
		{
			MathFunction mobj = obj as MathFunction;
			if (mobj == null) return false;
			return NameID == mobj.NameID && ProcessingType == mobj.ProcessingType;
		}

		public void AddRange(IEnumerable<SymClause> objectClauses)
		{
			clauseList.AddRange(objectClauses);
		}

		/// <summary>
		/// Requires the same name, processing type and clause count, plus pairwise equal
		/// ExeClauseInfo in the same order. Reordering the clauses makes two functions differ, and
		/// every clause needs ExeClauseInfo set.
		/// </summary>
		internal bool IsSameAs(MathFunction fk)
		{
			if (NameID != fk.NameID) return false;
			if (ProcessingType != fk.ProcessingType) return false;
			if (clauseList.Count != fk.clauseList.Count) return false;
			for (int i = 0; i < clauseList.Count; i++)
			{
				MathInfo clause = clauseList[i].ExeClauseInfo;
				MathInfo clauseCompare = fk.clauseList[i].ExeClauseInfo;
				if (!clause.IsSameAs(clauseCompare)) return false;
			}
			return true;
		}

		public override string ToString()
		{
			return ("MathFunction: " + MathCommon.NameList.GetNamespaceName(NameID) + "." + MathCommon.NameList.GetName(NameID));
		}
	}

	/// <summary>
	/// A property expression with its inferred type info. ExprInfo stays null until UpdateTypeInfo
	/// runs, and ToString then prints only the prefix.
	/// </summary>
	public class ObjectProperty
	{
		public MathOnlyObj Expression { get; private set; }
		public MathInfo ExprInfo { get; private set; }

		public ObjectProperty(MathOnlyObj property)
		{
			Expression = property;
		}

		public void ClearTypeInfo()
		{
			ExprInfo = null;
		}

		public void UpdateTypeInfo(ITypeComparer typeComparer)
		{
			ExprInfo = TypeInferencer.Inference(Expression, typeComparer, null);
		}

		public override string ToString()
		{
			return ("ObjectProperty: " + ExprInfo?.ToString());
		}
	}

	/// <summary>
	/// A stored clause that can be disabled. Every constructor, including the one used before
	/// FromXml, takes the next value of a static counter starting at 0, so IDs follow construction
	/// order.
	/// </summary>
	public class ObjectClause : XMLRegistered
	{
		public int ID { get; private set; }
		private static int clauseID = 0;
		public MathOnlyObj Clause;
		public bool Enabled = true;

		public ObjectClause()
		{
			ID = clauseID++;
		}
		public ObjectClause(MathOnlyObj clause)
		{
			ID = clauseID++;
			Clause = clause;
		}

		/// <summary>
		/// Clause XML is expected to be in the following format:
		/// <Clause [enabled="bool"]>
		///		<!— expression —!> the first child element holds the clause expression.
		/// </Clause>
		/// </summary>
		public override void FromXml(System.Xml.Linq.XElement xml)
		{
			base.FromXml(xml);			

			//addded in release 0.32 to allow disabling of a clause.
			var en = xml.Attribute("enabled");
			// A missing attribute means enabled. bool.Parse accepts true or false in any case and
			// throws on any other text.
			Enabled = en == null ? true : bool.Parse(en.Value);

			// ElementAt(0) throws when the Clause element has no child elements.
			Clause = XMLHelper.BuildObject<MathOnlyObj>(xml.Elements().ElementAt(0));
		}

		public override System.Xml.Linq.XElement ToXml()
		{
			System.Xml.Linq.XElement ret = base.ToXml();
			// The attribute is written only for disabled clauses. Enabled clauses round-trip
			// without it and FromXml falls back to true.
			if (Enabled == false)
			{
				ret.Add(new System.Xml.Linq.XAttribute("enabled", Enabled));
			}
			ret.Add(Clause.ToXml());
			return ret;
		}

		public override string ToString()
		{
			return ("ObjectClause: " + Clause.ToString());
		}
	}

	/// <summary>
	/// An editable, serializable list of clauses for one function name. Count, the indexer and
	/// GetEnumerator include disabled clauses, and only GetClauses filters them out.
	/// </summary>
	public class ObjectFunction : XMLRegistered
	{
		public int Count => this.clauseList.Count;
		public int NameID { get; set; }
		private List<ObjectClause> clauseList = new List<ObjectClause>();
		private const string clauseListXmlElement = "ClauseList";
		public MathFunctionProcessingType FunctionType;

		public ObjectFunction() { }

		public ObjectFunction(int nameId)
		{
			NameID = nameId;
		}

		public IEnumerable<ObjectClause> GetClauses()
		{
			return clauseList.Where(c => c.Enabled);
		}

		public override void FromXml(System.Xml.Linq.XElement xml)
		{
			base.FromXml(xml);
			var clauseListElement = (xml.Element(clauseListXmlElement));
			// A missing ClauseList element loads as an empty list rather than keeping the previous
			// one.
			clauseList = (clauseListElement != null) ? XMLHelper.DeserializeList<ObjectClause>(clauseListElement) : new List<ObjectClause>();
		}

		public override System.Xml.Linq.XElement ToXml()
		{
			System.Xml.Linq.XElement ret = base.ToXml();
			ret.Add(XMLHelper.SerializeList<ObjectClause>(clauseList, clauseListXmlElement));
			return ret;
		}

		/// <summary>
		/// Builds a starter clause: an Assert whose first child autocompletes a match-parameters
		/// expression with the definition's parameter count, followed by an empty box.
		/// </summary>
		public static MathOnlyObj GenerateTemplate(ModuleItem definition)
		{
			return new MathOnlyObj(NamesCode.Assert)
			{
				MathCommon.NewAutocompleteExpression(NamesCode.MatchParameters, definition.NumberOfParameters),
				MathCommon.NewEmptyBox()
			};
		}

		/// <summary>
		/// A public GetEnumerator is enough for foreach over an ObjectFunction, and it yields
		/// disabled clauses too.
		/// </summary>
		public IEnumerator<ObjectClause> GetEnumerator()
		{
			return this.clauseList.GetEnumerator();
		}

		public ObjectClause this[int index]
		{
			get
			{
				return this.clauseList[index];
			}
		}

		public void Add(MathOnlyObj expr)
		{
			this.clauseList.Add(new ObjectClause(expr));
		}

		public void Insert(int index, ObjectClause newClause)
		{
			this.clauseList.Insert(index, newClause);
		}

		/// <summary>
		/// Inserts next to selectedClause and returns the new clause's index. For [A,B,C] with
		/// selected B and after set, the clause goes to index 2. When selectedClause is not in the
		/// list, the clause is appended if after is set and otherwise put at index 0.
		/// </summary>
		public int Insert(ObjectClause newClause, ObjectClause selectedClause, bool after)
		{
			if (this.clauseList.Contains(selectedClause))
			{
				int insertPosition = this.clauseList.IndexOf(selectedClause);
				if (after) insertPosition++;
				else if (insertPosition < 0) insertPosition = 0;

				this.clauseList.Insert(insertPosition, newClause);
				return insertPosition;
			}
			else
			{
				if (after)
				{
					this.clauseList.Add(newClause);
					return clauseList.Count - 1;
				}
				else
				{
					this.clauseList.Insert(0, newClause);
					return 0;
				}
			}
		}

		/// <summary>
		/// Returns the index the clause had, or -1 when it was absent, in which case nothing is
		/// removed.
		/// </summary>
		public int Remove(ObjectClause clause)
		{
			int ret = this.clauseList.IndexOf(clause);
			this.clauseList.Remove(clause);
			return ret;
		}

		public override string ToString()
		{
			return "MathFunction : " + MathCommon.NameList.GetName(this.NameID);
		}
	}

	/// <summary>
	/// A cached mapping from parameters to result, with a hit count and the minute it was added.
	/// These three feed the eviction score.
	/// </summary>
	public class FunctionResult
	{
		public MathInfo Expr;
		public MathInfo Parameters;
		public int HitCount;
		private readonly int addTime;
		private int nodeSize = -1;

		public FunctionResult(MathInfo parameters, MathInfo result)
		{
			this.Parameters = parameters;
			this.Expr = result;
			// Stores whole minutes of SymTimer.CurrentMilliseconds, so every age computed from it
			// is in minutes.
			this.addTime =
				(int)(SymTimer.CurrentMilliseconds / 60000d);  //set the add time to the age minute of the function

		}

		/// <summary>
		/// The age must exceed MinimumLifeTime. An entry added at minute 10 becomes trimmable at
		/// minute 16.
		/// </summary>
		public bool CanBeTrimmed(int currentTime)
		{
			return currentTime - addTime > Memoizer.MinimumLifeTime;
		}

		/// <summary>
		/// Computed once on first call and reused, so later assignments to Expr or Parameters do
		/// not change the stored size.
		/// </summary>
		internal int GetNodeSize()
		{
			if (nodeSize < 0)
			{
				int rNodes = Expr == null ? 0 : Expr.Nodes;
				int pNodes = Parameters == null ? 0 : Parameters.Nodes;
				nodeSize = rNodes + pNodes;
			}
			return this.nodeSize;
		}

		/// <summary>
		/// The eviction score: higher means removed sooner. For 250 nodes, 2 hits and an age of 3
		/// minutes it is 250 - 200 + 3 = 53. Each hit lowers it by 100 and each minute raises it by
		/// 1.
		/// </summary>
		internal int GetThreshold(int currentTime)
		{
			return GetNodeSize() - (100 * HitCount) + (currentTime - addTime);
		}

		public override string ToString()
		{
			int hash = Parameters.GetHashCode();
			int hashRemainder = hash % 1799;
			string resultString = "null";
			if (Expr != null) resultString = Expr.ToString();
			return $"{Parameters.ToString()} => {resultString}  :  {hash}, {hashRemainder}";
		}
	}

	/// <summary>
	/// The cached results of one function, keyed by the parameter expression, so a lookup depends
	/// on MathInfo's equality and hash.
	/// </summary>
	internal class FunctionResultList
	{
		internal long FunctionRequests = 0;
		internal long CacheHits = 0;
		internal int NameID { get; private set; }
		internal MathFunctionProcessingType ProcessingType { get; private set; }
		private readonly System.Collections.Concurrent.ConcurrentDictionary<MathInfo, FunctionResult> resultList = new System.Collections.Concurrent.ConcurrentDictionary<MathInfo, FunctionResult>();
		internal string Stats => ExtHashContainers.Statistics<MathInfo, FunctionResult>(resultList);

		internal FunctionResultList(MathFunction function)
		{
			NameID = function.NameID;
			ProcessingType = function.ProcessingType;
		}

		/// <summary>
		/// Each request is counted. A hit also raises the entry's HitCount, which lowers its
		/// eviction score.
		/// </summary>
		internal FunctionResult FunctionCallLookup(MathInfo parameters)
		{
			FunctionRequests += 1;
			if (resultList.TryGetValue(parameters, out FunctionResult callResult))
			{
				callResult.HitCount++;
				CacheHits++;
				return callResult;
			}
			return null;
		}

		internal void AddFunctionCall(MathInfo parameters, MathInfo result)
		{
			// The first result stored for a given parameter expression is kept, and later adds for
			// equal parameters are ignored.
			if (!resultList.ContainsKey(parameters)) resultList.TryAdd(parameters, new FunctionResult(parameters, result));
		}

		/// <summary>
		/// Only entries older than MinimumLifeTime count, so young entries never push the cache
		/// over its size limit.
		/// </summary>
		internal long GetTotalNodeSize(int currentTime)
		{
			long ret = 0;
			foreach (var item in resultList.Values)
			{
				if (item.CanBeTrimmed(currentTime)) ret += item.GetNodeSize();
			}
			return ret;
		}

		/// <summary>
		/// Collects keys first and removes them afterwards. Age is not checked here, so any entry
		/// whose score exceeds the threshold is removed.
		/// </summary>
		internal void RemoveAboveThreshold(int threshold, int currentTime)
		{
			List<MathInfo> removeList = new List<MathInfo>();
			foreach (var item in resultList.Values)
			{
				if (item.GetThreshold(currentTime) > threshold)
				{
					removeList.Add(item.Parameters);
				}
			}
			if (removeList.Count > 0)
			{
				foreach (MathInfo key in removeList)
				{
					resultList.TryRemove(key, out FunctionResult res);
				}
			}
		}

		public override string ToString()
		{
			return $"{MathCommon.NameList.GetNamespaceName(NameID)}.{MathCommon.NameList.GetName(NameID)}, {resultList.Count} results";
		}

		/// <summary>
		/// Totals the nodes that RemoveAboveThreshold would drop at this threshold, counting
		/// entries of any age.
		/// </summary>
		internal int TestThreshold(int threshold, int currentTime)
		{
			int ret = 0;
			foreach (var fr in resultList.Values)
			{
				if (fr.GetThreshold(currentTime) > threshold) ret += fr.GetNodeSize();
			}
			return ret;
		}

		/// <summary>
		/// Returns int.MinValue when the list holds no results.
		/// </summary>
		internal int MaxThreshold(int currentTime)
		{
			int ret = int.MinValue;
			foreach (var fr in resultList.Values)
			{
				int thresh = fr.GetThreshold(currentTime);
				if (thresh > ret) ret = thresh;
			}
			return ret;
		}
	}



	/// <summary>
	/// The result cache keyed by function key. Functions in excludedFunctions are never added,
	/// though lookups for them still run.
	/// </summary>
	public class Memoizer
	{
		public long CacheRequests = 0;
		public long CacheAddCount = 0;
		/// <summary>
		/// Measured in minutes, matching FunctionResult's add time.
		/// </summary>
		public const int MinimumLifeTime = 5;
		public bool CacheEnabled = true;
		private readonly System.Collections.Concurrent.ConcurrentDictionary<MathFunctionKey, FunctionResultList> cache = 
			new System.Collections.Concurrent.ConcurrentDictionary<MathFunctionKey, FunctionResultList>();

		private readonly HashSet<int> excludedFunctions;
		public Memoizer()
		{
			excludedFunctions = MathCommon.NameList.BuildExcludedFunctionList();
		}

		public long GetTotalNodeSize(int currentTime)
		{
			long ret = 0;
			foreach (var funResultList in cache.Values)
			{
				ret += funResultList.GetTotalNodeSize(currentTime);
			}
			return ret;
		}

		/// <summary>
		/// Removes every cached list whose function has this name ID, whatever its processing type.
		/// </summary>
		public void Clear(int functionNameId)
		{
			List<MathFunctionKey> removeList = cache.Keys.Where(k => k.Info.FunctionNameID == functionNameId).ToList();
			foreach (var fk in removeList)
			{
				cache.TryRemove(fk, out FunctionResultList removedItem);
			}
		}

		/// <summary>
		/// Drops all results and also resets both counters.
		/// </summary>
		public void Clear()
		{
			cache.Clear();
			CacheRequests = 0;
			CacheAddCount = 0;
		}

		/// <summary>
		/// Returns null without counting a request when caching is off, the function is null or the
		/// function is not cacheable.
		/// </summary>
		public FunctionResult FunctionResultLookup(MathFunction function, MathInfo parameters)
		{
			if (CacheEnabled && function != null && function.IsCached)
			{
				CacheRequests++;
				if (cache.TryGetValue(function.Key, out FunctionResultList functionResults))
				{
					FunctionResult ret = functionResults.FunctionCallLookup(parameters);
					return ret;
				}
			}
			return null;
		}

		/// <summary>
		/// CacheAddCount counts every add that passes the filters, even when FunctionResultList
		/// ignores a duplicate.
		/// </summary>
		public void AddFunctionResult(MathFunction function, MathInfo parameters, MathInfo result)
		{
			if (CacheEnabled &&
				function != null &&
				function.IsCached &&
				!excludedFunctions.Contains(function.Key.Info.FunctionNameID))
			{
				if (cache.TryGetValue(function.Key, out FunctionResultList functionResult))
				{
					functionResult.AddFunctionCall(parameters, result);
				}
				else
				{
					functionResult = new FunctionResultList(function);
					functionResult.AddFunctionCall(parameters, result);
					cache.TryAdd(function.Key, functionResult);
				}
				CacheAddCount++;
			}
		}

		/// <summary>
		/// Does nothing without a configuration. Otherwise it measures trimmable nodes against
		/// MaxCacheSize and prunes only the excess. With 12000 trimmable nodes and a limit of
		/// 10000, overSize is 2000, and every list then drops entries scoring above the threshold
		/// found.
		/// </summary>
		internal void ShrinkInTask()
		{
			if (MathCommon.Configuration != null)
			{
				NamedTimer sizeTimer = SymTimer.Start("Shrink");
				int currentTime = (int)(SymTimer.CurrentMilliseconds / 60000d);
				long overSize = GetTotalNodeSize(currentTime) - MathCommon.Configuration.MaxCacheSize;
				if (overSize > 0)
				{
					NamedTimer s = SymTimer.Start("FindThreshold");
					int threshold = FindThreshold(overSize, currentTime);
					s.Stop();
					NamedTimer remove = SymTimer.Start("Remove");
					foreach (FunctionResultList fkList in cache.Values)
					{
						fkList.RemoveAboveThreshold(threshold, currentTime);
					}
					remove.Stop();
				}
				sizeTimer.Stop();
			}
		}

		/// <summary>
		/// Runs eight bisection steps between 0 and the highest score. A test that frees fewer than
		/// overSize nodes moves hi down, and otherwise lo moves up. With a maximum of 800, a test
		/// at 400 that frees 3000 of the 2000 needed sets lo to 400, and a test at 600 that frees
		/// 1500 sets hi to 600. The last lo is returned, which is 0 when no test freed enough.
		/// </summary>
		private int FindThreshold(long overSize, int currentTime)
		{
			int hi = MaxThreshold(currentTime);
			int lo = 0;
			for (int i = 0; i < 8; i++)
			{
				int test = (lo + hi) / 2;
				if (TestThreshold(test, currentTime) < overSize)
				{
					hi = test;
				}
				else
				{
					lo = test;
				}
			}
			return lo;
		}

		/// <summary>
		/// Returns int.MinValue when the cache holds no lists.
		/// </summary>
		private int MaxThreshold(int currentTime)
		{
			int ret = int.MinValue;
			foreach (var fct in cache.Values)
			{
				int thresh = fct.MaxThreshold(currentTime);
				if (thresh > ret) ret = thresh;
			}
			return ret;
		}

		private int TestThreshold(int threshold, int currentTime)
		{
			int ret = 0;
			foreach (var fct in cache.Values)
			{
				ret += fct.TestThreshold(threshold, currentTime);
			}
			return ret;
		}
	}

	/// <summary>
	/// A background task that prunes the memoizer unless it was canceled. A failure is submitted to
	/// the provider and kept in Error for UpdateUIError.
	/// </summary>
	public class TrimMemoizerTask : SymTaskBase
	{
		private readonly Memoizer memoizer;
		private readonly IObjectDataProvider dataProvider;

		public TrimMemoizerTask(Memoizer memoizer, IObjectDataProvider dataProvider) : base(null)
		{
			this.memoizer = memoizer;
			this.dataProvider = dataProvider;
		}

		public override SymTaskType TaskType => SymTaskType.Rendering;

		public override void Run(SynchronizationContext uiContext)
		{
			try
			{
				if (!WasCanceled)
				{
					memoizer.ShrinkInTask();
				}
			}
			catch (Exception ex)
			{
				dataProvider.SubmitException(ex);
				Error = ex;
			}
		}

		/// <summary>
		/// Reports the stored exception as an application-level error from the Memoizer.
		/// </summary>
		public override void UpdateUIError(object state)
		{
			ExceptionErrorMessage erm = new ExceptionErrorMessage(ErrorMessageLevel.ApplicationException, "Memoizer", Error);
			dataProvider.AddErrorToErrorList(erm);
		}
	}
	/// <summary>
	/// A variable paired with a value. Reading Value in a subclass may build it lazily, so
	/// BuildEqualityExpression can trigger that work.
	/// </summary>
	public abstract class MathBindingBase
	{
		public abstract MathInfo Value { get; }
		public abstract MathBindingBase CloneMe();
		public MathInfo Variable { get; }


		public MathBindingBase(MathInfo variable)
		{
			Variable = variable;
		}

		public MathOnlyObj BuildEqualityExpression()
		{
			MathOnlyObj variable = new MathOnlyObj(Variable);
			// A null value is written as None, so the equality expression always has two children.
			MathOnlyObj valueExpr = Value != null ? new MathOnlyObj(Value) : new MathOnlyObj(NamesCore.None);
			return new MathOnlyObj(NamesLogic.Equal)
			{
				variable,
				valueExpr
			};
		}
	}

	/// <summary>
	/// A binding whose value is fixed at construction. The copy constructor reuses the same
	/// MathInfo references.
	/// </summary>
	public class MathBinding : MathBindingBase
	{
		private readonly MathInfo value;

		public override MathInfo Value
		{
			get { return value; }
		}

		public MathBinding(MathInfo variable, MathInfo value) : base(variable)
		{
			this.value = value;
		}


		public MathBinding(MathBinding binding) : base(binding.Variable)
		{
			this.value = binding.Value;
		}

		public override MathBindingBase CloneMe()
		{
			return new MathBinding(this);
		}

		public override string ToString()
		{
			if (Value == null)
				return "MathBinding : " + MathCommon.NameList.GetName(Variable.NameID) + " = (null)";
			return "MathBinding : " + MathCommon.NameList.GetName(Variable.NameID) + " = " + Value.ToString();
		}
	}

	/// <summary>
	/// A binding whose value is the slice of numTerms parameters of exprInfo starting at exprIndex,
	/// built on first read of Value and kept afterwards.
	/// </summary>
	public class MathBindingDeferred : MathBindingBase
	{
		private readonly MathInfo exprInfo;
		private readonly int exprIndex;
		private readonly int numTerms;
		private readonly ITypeComparer typeComparer;


		private MathInfo value;


		public override MathInfo Value
		{

			get
			{
				if (this.value == null) BuildValue();
				return value;
			}
		}

		public MathBindingDeferred(MathInfo variable, MathInfo exprInfo, int exprIndex, int numTerms, ITypeComparer typeComparer) : base(variable)
		{
			this.exprInfo = exprInfo;
			this.exprIndex = exprIndex;
			this.numTerms = numTerms;
			this.typeComparer = typeComparer;
		}

		/// <summary>
		/// The copy also takes an already built value, so a clone of a resolved binding does not
		/// rebuild it.
		/// </summary>
		public MathBindingDeferred(MathBindingDeferred binding) : base(binding.Variable)
		{
			exprInfo = binding.exprInfo;
			exprIndex = binding.exprIndex;
			numTerms = binding.numTerms;
			typeComparer = binding.typeComparer;
			value = binding.value;
		}

		public override MathBindingBase CloneMe()
		{
			return new MathBindingDeferred(this);
		}

		/// <summary>
		/// With exprIndex 2 and numTerms 3, parameters 2, 3 and 4 are taken. A monoid expression
		/// gets a value through exprInfo.Replace, and any other expression gets a ParameterList.
		/// </summary>
		private void BuildValue()
		{
			List<MathInfo> bindingParam = new List<MathInfo>();
			for (int i = exprIndex; i < exprIndex + numTerms; i++)
			{
				bindingParam.Add(exprInfo.Parameter(i));
			}
			value = (exprInfo.IsMonoid) ? BuildVariableListValue(bindingParam) : BuildParameterListValue(bindingParam);
		}

		/// <summary>
		/// A single term is the value itself, and several terms are passed to exprInfo.Replace.
		/// </summary>
		private MathInfo BuildVariableListValue(List<MathInfo> bindingParam)
		{
			MathInfo ret;
			if (bindingParam.Count == 1)
			{
				ret = bindingParam[0];
			}
			else
			{
				ret = exprInfo.Replace(bindingParam);
			}
			return ret;
		}

		/// <summary>
		/// A single term is returned as is. Any other count, zero included, is wrapped in an
		/// object-typed ParameterList, so numTerms 0 gives an empty list.
		/// </summary>
		private MathInfo BuildParameterListValue(List<MathInfo> bindingParam)
		{
			if (bindingParam.Count == 1)
			{
				return bindingParam[0];
			}
			return new MathInfo
			(
				NamesCode.ParameterList,
				bindingParam,
				null,
				Predefined.TypeObject,
				typeComparer
			);
		}

		/// <summary>
		/// Reads the field, not Value, so printing a binding never forces the build and shows
		/// "(deferred)" until Value has been read.
		/// </summary>
		public override string ToString()
		{
			string varName = MathCommon.NameList.GetName(Variable.NameID);
			if (value == null)
				return "MathBindingDeferred : " + varName + " = (deferred)";
			return "MathBindingDeferred : " + varName + " = " + value.ToString();
		}
	}
}
