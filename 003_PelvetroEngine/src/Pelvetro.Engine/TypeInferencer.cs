
/*
 * Infers types for expressions and applies the results to them. Content lists, item lists and
 * declarations are split, and each piece is handled on its own. Each remaining expression is
 * looked up in TypeInferencerCache by expression, comparer key and required type. On a miss the
 * TermListV44 solver runs, and its solution is flattened into located TypeResults, cached and
 * recorded in StatisticsList. Lookup follows the same path but never solves.
 */
namespace Pelvetro.Engine
{
    /// <summary>
    /// Main class for type inferencing
    /// </summary>
    public static class TypeInferencer
    {
        /// <summary>
        /// If true, passed to solver and logged.
        /// </summary>
        public static bool GenerateLog = false;

        /// <summary>
        /// Count of cached expressions
        /// </summary>
        public static long CacheAddCount => TypeInferencerCache.CacheAddCount;

        /// <summary>
        /// Clear solution cache
        /// </summary>
        public static void ClearCache()
        {
            TypeInferencerCache.ClearCache();
        }

        /// <summary>
        /// Statistics form the last type inferencing call.
        /// </summary>
        public static List<TypeInferenceStatistics> StatisticsList = [];

        /// <summary>
        /// Perform type inferencing on an expression
        /// </summary>
        /// <param name="expr">The expression that is seek a solution</param>
        /// <param name="typeComparer">Provider of type information</param>
        /// <param name="config">Configuration for type inferencing.</param>
        /// <returns>A MathInfo with type results in typed properties.</returns>
        public static MathInfo Inference(MathOnlyObj expr, ITypeComparer typeComparer, TypeInferenceConfig? config = null)
        {
            // Each piece gets the same config instance, so its timeout and limit state carry
            // across pieces. The wrapper keeps the container's NameID and is typed as TypeObject.
            if (ShouldSplit(expr))
            {
                List<MathInfo> list = [];

                foreach (MathOnlyObj sub in expr)
                {
                    list.Add(Inference(sub, typeComparer, config));
                }

                return new MathInfo(expr.NameID, list, null, Predefined.TypeObject, typeComparer);
            }
            else
            {
                return InferenceExpression(expr, typeComparer, config);
            }
        }

        /// <summary>
        /// Same as Inference but does not attempt to generate a new solution.
        /// </summary>
        /// <param name="expr">The expression that is seek a solution</param>
        /// <param name="typeComparer">Provider of type information</param>
        /// <returns>A MathInfo with type results in typed properties.</returns>
        public static MathInfo? Lookup(MathOnlyObj expr, ITypeComparer typeComparer)
        {
            // All or nothing: one uncached piece makes the whole lookup return null.
            if (ShouldSplit(expr))
            {
                List<MathInfo> list = [];

                foreach (MathOnlyObj sub in expr)
                {
                    MathInfo? subResult = Lookup(sub, typeComparer);
                    if (subResult == null)
                    {
                        return null;
                    }

                    list.Add(subResult);
                }

                return new MathInfo(expr.NameID, list, null, Predefined.TypeObject, typeComparer);
            }
            else
            {
                return LookupExpression(expr, typeComparer);
            }
        }

        /// <summary>
        /// Same as Inference but does not attempt to generate a new solution.
        /// </summary>
        /// <param name="expr">The expression that is seek a solution</param>
        /// <param name="typeComparer">Provider of type information</param>
        /// <returns>A MathInfo with type results in typed properties.</returns>
        public static MathInfo? LookupExpression(MathOnlyObj expr, ITypeComparer typeComparer)
        {
            // Ignores comparer key and required type and uses whichever cached solution for this
            // expression the inner dictionary enumerates first.
            List<TypeResult>? typeList = TypeInferencerCache.LookupByExpr(expr);
            if (typeList != null)
            {
                return MathInfo.ApplyTypeList(expr, typeList, typeComparer);
            }

            return null;
        }

        #region private methods

        private static MathInfo InferenceExpression(MathOnlyObj expr, ITypeComparer typeComparer, TypeInferenceConfig? config)
        {
            // A missing config means required type TypeObject and processing through all stages.
            config ??= new TypeInferenceConfig();
            var typeList = TypeInferencerCache.Lookup(expr, typeComparer.Key, config.RequiredType);

            if (typeList == null)
            {
                // Created before solving so that Done measures the elapsed time and cache growth
                // of this attempt.
                TypeInferenceStatistics statistics = new(null);
                try
                {
                    typeList = GenerateInference(expr, typeComparer, config);
                    // Reached only when solving succeeds, so a failed attempt is not cached and
                    // the next call tries again.
                    TypeInferencerCache.Add(expr, typeComparer.Key, config.RequiredType, typeList);
                }
                catch (Exception e)
                {
                    AddErrorMessage(expr.ToString(), e.Message);
                    // Keeps a solved list if only the cache insert threw; otherwise an empty list,
                    // so the expression is returned without types.
                    typeList ??= [];
                }
                statistics.Done();
                statistics.Expression = MathInfo.ApplyTypeList(expr, typeList, typeComparer);
                // The lock keeps the 1-based InferenceNumber matched to the list position when
                // several inferences finish concurrently.
                lock (StatisticsList)
                {
                    statistics.InferenceNumber = StatisticsList.Count + 1;
                    StatisticsList.Add(statistics);
                }
                return statistics.Expression;
            }

            // Cache hits produce no statistics entry.
            return MathInfo.ApplyTypeList(expr, typeList, typeComparer);
        }

        private static bool ShouldSplit(MathOnlyObj expr)
        {
            if (expr.NameID == NamesRegions.ContentList)
            {
                return true;
            }

            if (expr.NameID == NamesRegions.ItemList)
            {
                return true;
            }

            if (expr.NameID == NamesCore.Declarations)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Collects copies of TypeResult properties from the whole subtree, each located relative
        /// to expr by MathLocation.Create.
        /// </summary>
        private static void BuildTypeList(MathInfo expr, MathInfo subExpr, List<TypeResult> typeList)
        {
            TypeResultProperty? resultProp = GetTypeResultProperty(subExpr);


            if (resultProp != null)
            {
                TypeResult oneType = new(resultProp.TypeResult)
                {
                    Location = MathLocation.Create(expr, subExpr)
                };
                typeList.Add(oneType);
            }

            foreach (var param in subExpr.Parameters)
            {
                BuildTypeList(expr, param, typeList);
            }
        }

        private static TypeResultProperty? GetTypeResultProperty(MathInfo subExpr)
        {
            if (subExpr.Properties == null)
            {
                return null;
            }

            var p = subExpr.Properties.FirstOrDefault(p => p.Type == PropertyType.TypeResult);
            return (TypeResultProperty?)p;
        }

        /// <summary>
        /// Solves a MathInfo built from the expression, whose node IDs key the solution dictionary.
        /// When the solver gives no solution, every node gets an error result instead. The
        /// dictionary is then flattened into TypeResults located by parameter path.
        /// </summary>
        private static List<TypeResult> GenerateInference(MathOnlyObj expr, ITypeComparer typeComparer, TypeInferenceConfig config)
        {
            MathInfo exprThreaded = new (expr, typeComparer);

            Counters.TypeInferencerGenerate++;

            TermListV44 terms = new (exprThreaded, typeComparer!, config);
            TypeSolution? typeSolution = terms.Solution;

            Dictionary<int, TypeResult> exprTypes;
            if (typeSolution != null)
            {
                exprTypes = typeSolution.ResultTypes;
            }
            else
            {
                exprTypes = [];
                BuildErrorSolution(exprThreaded, "Timeout while type inferencing", exprTypes, typeComparer);
            }

            List<TypeResult> result = [];
            BuildTypeList(exprThreaded, new MathLocation(), exprTypes, result);
            return result;
        }

        /// <summary>
        /// Gives each node TypeNone with the message, using the first known definition for its name
        /// or an inferred TypeNone definition. Add throws if two nodes share an ID.
        /// </summary>
        private static void BuildErrorSolution(MathInfo expr, string msg, Dictionary<int, TypeResult> types, ITypeComparer typeComparer)
        {
            IObjectDefinition? result = null;
            IObjectTypeList? objectList = typeComparer.GetObjectDefinitionList(expr.NameID);
            if (objectList != null)
            {
                result = objectList.Items.FirstOrDefault();
            }

            result ??= new InferredObjectDefinition(expr.NameID, Predefined.TypeNone);

            TypeResult r = new (Predefined.TypeNone, expr.NameID, result)
            {
                ErrorMessage = new TypeErrorMessage(msg)
            };
            types.Add(expr.ID, r);

            foreach (var param in expr.Parameters)
            {
                BuildErrorSolution(param, msg, types, typeComparer);
            }
        }

        /// <summary>
        /// Walks in preorder, so a parent's result precedes its children's. Location indices are
        /// 0-based while Parameter is 1-based: the root's second parameter is Parameter(2) at
        /// location.Add(1). Nodes without a result are skipped, but their children are still
        /// visited.
        /// </summary>
        private static void BuildTypeList(MathInfo expr, MathLocation location, Dictionary<int, TypeResult> types, List<TypeResult> typeList)
        {
            if (types.TryGetValue(expr.ID, out TypeResult? typeResult))
            {
                TypeResult result = typeResult;
                // Sets Location on the TypeResult object held in the dictionary, not on a copy.
                result.Location = location;
                typeList.Add(result);
            }

            for (int loop = 0; loop < expr.ParameterCount; loop++)
            {
                MathInfo p = expr.Parameter(loop + 1);

                MathLocation newLoc = location.Add(loop);
                BuildTypeList(p, newLoc, types, typeList);
            }
        }

        private static void AddErrorMessage(string exprStr, string errStr)
        {
            // A 100-character expression is cut to its first 60 characters plus "...", 63 in all.
            const int truncateToLength = 60;
            if (exprStr.Length > truncateToLength)
            {
                exprStr = exprStr.Substring(0, truncateToLength) + "...";
            }

            MathCommon.ErrorManager.Add(new ErrorMessage(errStr + " on " + exprStr));
        }

        #endregion
    }
}
