using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
    /// <summary>
    /// Collection of generators for renderings.
    /// </summary>
    /// <remarks>
    /// These generators are used to generate renderings used as styles for display in DisplayNotationInput objects without
    /// actually being special display input expressions.
    /// It contains the Δ-><#>, generator expression
    /// where Δ cannot be matched to a DisplayInputExpression and returns a DisplayOutputExpression.
    /// </remarks>
    public class RenderingGroupDefinition : XMLRegistered
    {
        private List<ObjectRendering> renderingList;

        /// <summary>
        /// The operator expression used to generate the renderings.
        /// </summary>
        public MathOnlyObj RenderingDefinitionExpr;

        public IEnumerable<ObjectRendering> Items => renderingList;

        /// <summary>
        /// The rendering list stays null until FromXml runs. Items, Add and ToXml need it set
        /// first.
        /// </summary>
        public RenderingGroupDefinition()
            : base()
        {
        }

        /// <summary>
        /// Initializes a group for the given definition and rendering.
        /// </summary>
        /// <param name="renderingExpr">expression for generating renderings</param>
        public RenderingGroupDefinition(MathOnlyObj renderingExpr) : base()
        {
            // Three forms are accepted: a rendering definition by itself; a RenderingGroup of two
            // arguments (definition, renderings); or anything else, taken whole as the definition.
            // Every branch starts an empty rendering list.
            if (NamesObjectDefinition.IsRenderingDefinition(renderingExpr))
            {
                RenderingDefinitionExpr = renderingExpr;
                renderingList = new List<ObjectRendering>();
            }
            else if (renderingExpr.NameID == NamesRenderingDefinition.RenderingGroup && renderingExpr.ParameterCount == 2)
            {
                RenderingDefinitionExpr = renderingExpr.Parameter(1);
                var renderings = renderingExpr.Parameter(2);
                renderingList = new List<ObjectRendering>();
                // A List gives one rendering per element, and a single Rendering gives one. Any
                // other second argument leaves the group with no renderings.
                if (renderings.NameID == NamesCode.List)
                {
                    foreach (var r in renderings)
                    {
                        var ruleExpr = new ObjectRendering(r);
                        Add(ruleExpr);
                    }
                }
                else if (renderings.NameID == NamesRenderingDefinition.Rendering)
                {
                    var ruleExpr = new ObjectRendering(renderings);
                    Add(ruleExpr);
                }
            }
            else
            {
                RenderingDefinitionExpr = renderingExpr;
                renderingList = new List<ObjectRendering>();
            }
        }

        /// <summary>
        /// Builds group from xml.
        /// </summary>
        /// <param name="xml"></param>
        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            // The first MathOnlyObj element is the definition, and the list element holds the
            // renderings. This matches the order ToXml writes them.
            XElement exprElement = XMLHelper.GetElement("MathOnlyObj", xml);
            RenderingDefinitionExpr = XMLHelper.BuildObject<MathOnlyObj>(exprElement);
            renderingList = XMLHelper.DeserializeList<ObjectRendering>(xml.Element("list"));
        }

        /// <summary>
        /// Gets xml for the group.
        /// </summary>
        /// <returns></returns>
        public override XElement ToXml()
        {
            XElement result = base.ToXml();
            result.Add(RenderingDefinitionExpr.ToXml());
            result.Add(XMLHelper.SerializeList(renderingList));
            return result;
        }

        /// <summary>
        /// Adds a new rendering.
        /// </summary>
        /// <param name="rendering"></param>
        public void Add(ObjectRendering rendering)
        {
            renderingList.Add(rendering);
        }

        /// <summary>
        /// Removes the given rendering.
        /// </summary>
        /// <param name="rendering"></param>
        /// <returns></returns>
        public int RemoveRendering(ObjectRendering rendering)
        {
            // The index is taken before removal. It is -1 when the rendering is absent, and then
            // nothing is removed. With duplicates only the first occurrence goes.
            int index = renderingList.IndexOf(rendering);
            renderingList.Remove(rendering);
            return index;
        }

        internal void FindAndReplace(FindItem findItem)
        {
            // Only the definition expression is searched. The generators of the individual
            // renderings are not changed.
            RenderingDefinitionExpr.FindAndReplace(findItem);
        }
    }
}
