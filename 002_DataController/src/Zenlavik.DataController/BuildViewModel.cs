/*
 * Timing records for a build run. Each LogInfo subclass holds one timed event and formats it as an
 * indented line, with the start to two decimals and the elapsed time to three. BuildLogInfo holds
 * the per-function totals and collects such events under a lock. It renders the totals either as a
 * text line or as a MathInfo row.
 */
using System;
using System.Collections.Generic;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.DataController
{
    public abstract class LogInfo
    {
        public double Start;
        public double Elapsed;
    }

    public class EventLogInfo : LogInfo
    {
        private readonly string eventName;

        public EventLogInfo(double start, double elapsed, string eventName)
        {
            this.Start = start;
            this.Elapsed = elapsed;
            this.eventName = eventName;
        }

        public override string ToString()
        {
            return $"    {Start.ToString("F2")} - {eventName} ({Elapsed.ToString("F3")})";
        }
    }

    public class TypeInfLogInfo : LogInfo
    {
        public MathInfo Expr;

        public TypeInfLogInfo(double start, double elapsed, MathInfo expr)
        {
            this.Start = start;
            this.Elapsed = elapsed;
            this.Expr = expr;
        }

        public override string ToString()
        {
            return $"    {Start.ToString("F2")} - Type inference({Elapsed.ToString("F3")}): {Expr}";
        }
    }

    public class BuildClauseLogInfo : LogInfo
    {
        private readonly MathInfo builtClause;

        /// <summary>
        /// Unlike the other records, this one takes an end time and derives Elapsed from it. Start
        /// 1.5 and end 1.75 give 0.25, printed as 1.50 - BuildClause(0.250).
        /// </summary>
        public BuildClauseLogInfo(double start, double end, MathInfo builtClause)
        {
            this.Start = start;
            this.Elapsed = end - start;
            this.builtClause = builtClause;
        }

        public override string ToString()
        {
            return $"    {Start.ToString("F2")} - BuildClause({Elapsed.ToString("F3")}): {builtClause}";
        }
    }

    public class BuildLogInfo
    {
        public SymLog Log;

        public int NameID;
        public double ClauseInferenceTime;
        public double BuildClauseTime;
        public double InitializeTime;
        public double TotalTime;
        public int ThreadID;
        public int ClauseCount;
        public int MaxSettingGroupCount;

        readonly List<LogInfo> eventList = new List<LogInfo>();

        public BuildLogInfo(int nameId, SymLog log)
        {
            this.Log = log;
            this.NameID = nameId;
            // ThreadID comes from the log at construction, not from the thread that later adds
            // events.
            this.ThreadID = log.ThreadId;
        }

        /// <summary>
        /// The row is a one-element name list for nameId, followed by initialize, clause inference
        /// and total time in that order. It uses the nameId argument, not the NameID field.
        /// </summary>
        public MathInfo ToSym(int nameId, ITypeComparer typeComparer)
        {
            var functionName = MathCommon.NewObjectName(nameId);
            var namesList = new MathOnlyObj(NamesCode.List); ;
            namesList.Add(functionName);
            var infoRow = new MathInfo(namesList, typeComparer)
                .Add(MathCommon.NewNumber(InitializeTime, typeComparer))
                .Add(MathCommon.NewNumber(ClauseInferenceTime, typeComparer))
                .Add(MathCommon.NewNumber(TotalTime, typeComparer));
            return infoRow;
        }

        public void AddEvent(LogInfo logInfo)
        {
            // The lock serializes adds that may come from several threads, since List<T> does not
            // support concurrent writes.
            lock (eventList)
            {
                eventList.Add(logInfo);
            }
        }

        public override string ToString()
        {
            var functioName = MathCommon.NameList.GetName(NameID);
            // The line is comma-separated: thread, a label with the function name, then
            // initialize, build clause, inference and total times to two decimals, then clause
            // count and max setting group count.
            return $"{ThreadID}, BuildClausesProcessorTask for {functioName}, {InitializeTime.ToString("F2")}, {BuildClauseTime.ToString("F2")}, {ClauseInferenceTime.ToString("F2")}, {TotalTime.ToString("F2")}, {ClauseCount}, {MaxSettingGroupCount}";
        }

        public IEnumerable<string> EventStrings()
        {

            yield break;
        }
    }
}
