/*
 * Records timing for a build step. LogInfo holds a start time and an elapsed time. Its three
 * subclasses format an event name, a type-inference expression or a built clause as an indented
 * line. BuildLogInfo gathers per-name timing totals, clause counts and a list of such entries,
 * which several threads can add to.
 */
using System.Collections.Generic;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.DataController {
    public abstract class LogInfo {
        public double Start;
        public double Elapsed;
    }

    public class EventLogInfo : LogInfo {
        private readonly string eventName;

        public EventLogInfo(double start, double elapsed, string eventName) {
            Start = start;
            Elapsed = elapsed;
            this.eventName = eventName;
        }

        public override string ToString() {
            // Start is shown to two decimals and Elapsed to three, e.g. 1.5 and 0.25 give "1.50 -
            // name (0.250)".
            return $"    {Start:F2} - {eventName} ({Elapsed:F3})";
        }
    }

    public class TypeInfLogInfo : LogInfo {
        public MathInfo Expr;

        public TypeInfLogInfo(double start, double elapsed, MathInfo expr) {
            Start = start;
            Elapsed = elapsed;
            Expr = expr;
        }

        public override string ToString() {
            return $"    {Start:F2} - Type inference({Elapsed:F3}): {Expr}";
        }
    }

    public class BuildClauseLogInfo : LogInfo {
        private readonly MathInfo builtClause;

        /// <summary>
        /// Takes an end time rather than a duration; Elapsed is derived as end minus start, e.g.
        /// start 1.50 and end 2.25 give 0.75.
        /// </summary>
        public BuildClauseLogInfo(double start, double end, MathInfo builtClause) {
            Start = start;
            Elapsed = end - start;
            this.builtClause = builtClause;
        }

        public override string ToString() {
            return $"    {Start:F2} - BuildClause({Elapsed:F3}): {builtClause}";
        }
    }

    public class BuildLogInfo {
        public SymLog Log;
        public int NameID;
        public double ClauseInferenceTime;
        public double BuildClauseTime;
        public double InitializeTime;
        public double TotalTime;
        public int ThreadID;
        public int ClauseCount;
        public int MaxSettingGroupCount;
        private readonly List<LogInfo> eventList = new List<LogInfo>();

        public BuildLogInfo(int nameId, SymLog log) {
            Log = log;
            NameID = nameId;
            // ThreadID is read once from the log when the object is constructed.
            ThreadID = log.ThreadId;
        }

        /// <summary>
        /// Builds a list headed by the object name for the nameId argument, not the NameID field,
        /// followed by InitializeTime, ClauseInferenceTime and TotalTime in that order;
        /// BuildClauseTime and the counts are not included.
        /// </summary>
        public MathInfo ToSym(int nameId, ITypeComparer typeComparer) {
            var obName = MathCommon.NewObjectName(nameId);
            var buildObj = new MathOnlyObj(NamesCode.List);
            buildObj.Add(obName);
            return new MathInfo(buildObj, typeComparer)
                .Add(MathCommon.NewNumber(InitializeTime, typeComparer))
                .Add(MathCommon.NewNumber(ClauseInferenceTime, typeComparer))
                .Add(MathCommon.NewNumber(TotalTime, typeComparer));
        }

        public void AddEvent(LogInfo logInfo) {
            // Locks on the list itself, so concurrent AddEvent calls from different threads add
            // their entries one at a time.
            lock (eventList) {
                eventList.Add(logInfo);
            }
        }

        public override string ToString() {
            var name = MathCommon.NameList.GetName(NameID);
            // Fields appear comma-separated in this fixed order: thread, name, initialize, build
            // clause, inference and total times, clause count, then max setting group count.
            return $"{ThreadID}, BuildClausesProcessorTask for {name}, {InitializeTime:F2}, {BuildClauseTime:F2}, {ClauseInferenceTime:F2}, {TotalTime:F2}, {ClauseCount}, {MaxSettingGroupCount}";
        }

        public IEnumerable<string> EventStrings() {
            yield break;
        }
    }
}
