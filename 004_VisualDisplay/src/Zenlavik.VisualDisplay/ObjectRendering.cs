/*
 * Holds one math expression that describes how an object is drawn, saves it to XML and reads it
 * back through the XMLRegistered base, and inspects it by walking its tree recursively. The walk
 * finds the highest parameter index the expression uses and whether it contains a mirror group
 * marker. BuildRenderingExpr turns those two results into a head expression for a given name id.
 * The static generators build two template rendering expressions, each a Components node plus a
 * Properties node. The first template places N parameters separated by "?" symbols, and the second
 * places a parameter, a list group and a mirror group. BuildConnections links each component to
 * the one before it.
 */
using Zenlavik.Core;
using Zenlavik.Engine;
using System;
using System.Xml.Linq;
using System.Linq;

namespace Zenlavik.VisualDisplay
{
   /// <summary>
   /// A user-generated object generator. 
   /// </summary>
   public class ObjectRendering : XMLRegistered
   {
      /// <summary>
      /// Set by a constructor, FromXml or UpdateRendering; the recursive helpers treat null as
      /// having no parameters and no group.
      /// </summary>
      public MathOnlyObj RenderingGeneratorExpression;

      /// <summary>
      /// Recomputed on every read by walking the whole expression, so it follows UpdateRendering at
      /// once.
      /// </summary>
      public bool IsListObject { get { return HasListGroup(RenderingGeneratorExpression, MathGroupType.Mirror); } }
      /// <summary>
      /// Highest parameter index referenced anywhere in the expression, or 0 when there is none.
      /// </summary>
      public int ParameterCount { get { return GetMaxParameter(RenderingGeneratorExpression, 0); } }

      public ObjectRendering()
      {
      }

      public ObjectRendering(MathOnlyObj renderingGeneratorExpression)
      {
         RenderingGeneratorExpression = renderingGeneratorExpression;
      }

      public override void FromXml(XElement xml)
      {
         base.FromXml(xml);

         // One Sym child is used as the expression, and with two children the second one is used;
         // any other count leaves the current expression as it was.
         int numSymElems = xml.Elements("Sym").Count();

         if (numSymElems == 1)
         {
            RenderingGeneratorExpression = XMLHelper.BuildObject<MathOnlyObj>(xml.Elements("Sym").ElementAt(0));
         }
         else if (numSymElems == 2)
         {
            RenderingGeneratorExpression = XMLHelper.BuildObject<MathOnlyObj>(xml.Elements("Sym").ElementAt(1));
         }
      }

      public override XElement ToXml()
      {
         // The expression element is appended after whatever the base class writes.
         XElement element = base.ToXml();
         element.Add(RenderingGeneratorExpression.ToXml());
         return element;
      }

      public MathOnlyObj BuildRenderingExpr(int nameId)
      {
         // For example, an expression that refers to parameters 1, 3 and 2 gives maxParam 3, and
         // result is built from nameId and 3.
         var maxParam = GetMaxParameter(RenderingGeneratorExpression, 0);
         var result = new MathOnlyObj(nameId, maxParam);

         // The rename only happens when a mirror group is present and the highest index is exactly
         // 3, which is the shape GenerateListObject produces.
         if (HasListGroup(RenderingGeneratorExpression, MathGroupType.Mirror) && maxParam == 3)
         {
            // Adjust parameter #3 to "..." if it's a list object (i.e., has a mirror group)
            var param = result.Parameter(3);
            // The new name is registered in the parameter's own namespace, so the "..." name
            // belongs to the same namespace as the name it replaces.
            param.Rename(MathCommon.NameList.RegisterName("...", param.MemberNamespace));
         }

         return result;
      }

      /// <summary>
      /// Depth-first search carrying the running maximum; maxParam is the best value found so far
      /// and is returned unchanged for null input.
      /// </summary>
      private static int GetMaxParameter(MathOnlyObj expr, int maxParam)
      {
         if (expr == null)
            return maxParam;

         // A parameter node reads its index from its first argument and is not searched further,
         // so parameters nested inside it are never counted.
         if (NamesRenderingDefinition.IsParameter(expr))
         {
            var value = expr.Parameter(1);
            // A non-null value is truncated to int when cast; an index such as 2.7 counts as 2.
            if (value.Value != null && value.Value.Value > maxParam)
               maxParam = (int)value.Value.Value;
         }
         else
         {
            foreach (var child in expr)
               maxParam = GetMaxParameter(child, maxParam);
         }
         return maxParam;
      }

      /// <summary>
      /// Returns at the first match, so a large tree is only partly walked when a mirror group
      /// appears early.
      /// </summary>
      private bool HasListGroup(MathOnlyObj renderingExpr, MathGroupType groupType)
      {
         if (renderingExpr != null)
         {
            // A GroupType node with exactly one parameter is checked but not searched further; it
            // counts only if that parameter is MirrorGroup with no arguments of its own.
            if (renderingExpr.NameID == NamesRenderingDefinition.GroupType && renderingExpr.ParameterCount == 1)
            {
               var group = renderingExpr.Parameter(1);
               if (group.NameID == NamesRenderingDefinition.MirrorGroup && group.ParameterCount == 0)
               {
                  return true;
               }
            }
            else
            {
               foreach (var child in renderingExpr)
               {
                  if (HasListGroup(child, groupType))
                     return true;
               }
            }
         }
         return false;
      }

      public void UpdateRendering(MathOnlyObj renderingGenerator)
      {
         RenderingGeneratorExpression = renderingGenerator;
      }

      #region PSP Rendering Generator

      /// <summary>
      /// Only expr.ParameterCount is read. For 3 parameters the components become P1, "?", P2, "?",
      /// P3 and four connections are built; for 0 parameters both nodes stay empty.
      /// </summary>
      public static MathOnlyObj GeneratePSPRendering(MathOnlyObj expr)
      {
         var pspRenderingGeneratorExpr = new MathOnlyObj(NamesRenderingDefinition.Rendering);
         var components = new MathOnlyObj(NamesRenderingDefinition.Components);
         BuildParameters(components, expr.ParameterCount);
         var connections = BuildConnections(components);
         pspRenderingGeneratorExpr.Add(components);
         pspRenderingGeneratorExpr.Add(connections);

         return pspRenderingGeneratorExpr;
      }

      private static MathOnlyObj BuildConnections(MathOnlyObj components)
      {
         var connections = new MathOnlyObj(NamesProperties.Properties);

         // Components are 1-based, so n components give n-1 Connect entries, each pairing entry
         // i+1 with entry i; zero or one component gives an empty Properties node.
         for (var i = 1; i < components.ParameterCount; i++)
         {
            var currExpr = components.Parameter(i + 1);
            var prevExpr = components.Parameter(i);

            var currLocation = MathLocation.Create(components, currExpr);
            var prevLocation = MathLocation.Create(components, prevExpr);

            var connectExpr = new MathOnlyObj(NamesRenderingDefinition.Connect);
            connectExpr.Add(currLocation.ToExpression());
            connectExpr.Add(prevLocation.ToExpression());
            // The later component gets its left-side corner and the earlier one its right-side
            // corner, matching the order in which the two locations were added above.
            connectExpr.Add(MathDispObj.ToExpressionCorner(WhichCorner(currExpr, true)));
            connectExpr.Add(MathDispObj.ToExpressionCorner(WhichCorner(prevExpr, false)));
            connectExpr.Add(MathCommon.NewReal(2));
            connectExpr.Add(MathCommon.NewReal(0));
            connections.Add(connectExpr);
         }

         return connections;
      }

      /// <summary>
      /// Parameter entries use the CL or CR corners and every other entry uses ML or MR; left picks
      /// the L variant.
      /// </summary>
      private static DispBoxCorner WhichCorner(MathOnlyObj param, bool left)
      {
         if (NamesRenderingDefinition.IsParameter(param))
         {
            return left ? DispBoxCorner.CL : DispBoxCorner.CR;
         }
         else
         {
            return left ? DispBoxCorner.ML : DispBoxCorner.MR;
         }
      }

      private static void BuildParameters(MathOnlyObj result, int numParam)
      {
         for (var i = 1; i <= numParam; i++)
         {
            result.Add(BuildParameter(i));
            // A separator goes only between parameters, never after the last one.
            if (i < numParam)
            {
               result.Add(BuildSymbol("?"));
            }
         }
      }

      private static MathOnlyObj BuildParameter(int paramIndex)
      {
         return NamesRenderingDefinition.BuildParameter(
            MathCommon.NewNumber(paramIndex));
      }

      private static MathOnlyObj BuildSymbol(string symbol)
      {
         // The symbol text travels as a TextProperty on a Text node, which is then wrapped as a
         // symbol string.
         var textExpr = new MathOnlyObj(NamesText.Text);
         var textProp = new TextProperty(symbol);
         textExpr.Properties.Add(textProp);
         return NamesRenderingDefinition.BuildSymbolString(textExpr);
      }

      #endregion PSP Rendering Generator

      #region ListRenderingGenerator

      public static MathOnlyObj GenerateListObject()
      {
         var result = new MathOnlyObj(NamesRenderingDefinition.Rendering);
         var components = new MathOnlyObj(NamesRenderingDefinition.Components);
         // Gives components P1, then a list group holding "," and P2, then a mirror group holding
         // "," and P3, so the highest index is 3 and a mirror marker is present.
         components.Add(BuildParameter(1));
         components.Add(BuildGroup(MathGroupType.List, 2));
         components.Add(BuildGroup(MathGroupType.Mirror, 3));
         var connections = BuildConnections(components);

         result.Add(components);
         result.Add(connections);

         return result;
      }

      private static MathOnlyObj BuildGroup(MathGroupType whichGroup, int paramIndex)
      {
         // Each group has its own inner components, a "," symbol followed by the parameter, and
         // its own single connection between them.
         var components = new MathOnlyObj(NamesRenderingDefinition.Components);
         components.Add(BuildSymbol(","));
         components.Add(BuildParameter(paramIndex));

         var connections = BuildConnections(components);

         if (whichGroup != MathGroupType.Normal)
         {
            // properties is the same object as connections, so the group-type entry ends up inside
            // the connections passed to BuildGroup.
            var properties = connections;
            var type = new MathOnlyObj(NamesRenderingDefinition.GroupType);
            // Produces GroupType with one argument-less child, the exact shape HasListGroup
            // searches for.
            type.Add(new MathOnlyObj(GetGroupType(whichGroup)));
            properties.Add(type);
         }

         return NamesRenderingDefinition.BuildGroup(components, connections);
      }

      private static int GetGroupType(MathGroupType whichGroup)
      {
         switch (whichGroup)
         {
            case MathGroupType.List:
               return NamesRenderingDefinition.ListGroup;
            case MathGroupType.Mirror:
               return NamesRenderingDefinition.MirrorGroup;
            case MathGroupType.Normal:
            // Normal and any unlisted enum value both map to NormalGroup.
            default:
               return NamesRenderingDefinition.NormalGroup;
         }
      }

      #endregion ListRenderingGenerator
   }
}
