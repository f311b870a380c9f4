/*
 * Trims a math expression so that only the parameters before a remembered location, plus the
 * branch leading to it, survive. Update finds the remembered expression in a content list and
 * hands its MathExpr to RemoveAfter, which descends one level per index of the stored
 * MathLocation.
 */
using Zenlavik.Engine;
using System.Collections.Generic;

namespace Zenlavik.WPF
{
    public class AutonumberAutocomplete : AutoNumberBase
    {
        private readonly MathExpressionContent lastExpr;
        private readonly MathLocation lastLocation;

        public AutonumberAutocomplete(MathExpressionContent lastExpr, MathLocation lastLocation)
        {
            this.lastExpr = lastExpr;
            this.lastLocation = lastLocation;
        }


        public AutoNumber CreateClone()
        {
            return new AutoNumber(groupList);
        }

        public void Update(IEnumerable<PositionedContent> expressionList)
        {
            foreach (var cnt in expressionList)
            {
                if (cnt is MathExpressionContent expr)
                {
                    // Only the first match is trimmed because the break ends the scan; a null
                    // lastExpr makes Update do nothing.
                    if (lastExpr != null && expr == lastExpr)
                    {
                        MathOnlyObj mathOnlyObj = new MathOnlyObj(expr.HighlightExpression.MathExpr);
                        RemoveAfter(mathOnlyObj, 0, lastLocation);
                        break;
                    }
                }
            }
        }
        private void RemoveAfter(MathOnlyObj currentExpr, int level, MathLocation lastLocation)
        {
            // Location values 0 and 1 both give limiter 0. A value of 3 gives limiter 2:
            // Parameter(1) and Parameter(2) stay, Parameter(3) is trimmed recursively, and every
            // later parameter is removed.
            int limiter = lastLocation[level];
            if (limiter > 0)
                limiter--;

            if (limiter >= 0)
            {
                for (int j = 0; j < currentExpr.ParameterCount;)
                {
                    MathOnlyObj mathOnlyObj = currentExpr.Parameter(j + 1);
                    if (j > limiter)
                    {
                        // j is not advanced here, so the next parameter slides into the same slot.
                        // The loop ends because Remove lowers ParameterCount.
                        currentExpr.Remove(mathOnlyObj);
                    }
                    else if (j == limiter)
                    {
                        RemoveAfter(mathOnlyObj, level + 1, lastLocation);
                        j++;
                    }
                    else
                    {
                        j++;
                    }
                }
            }
        }
    }
}
