using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay
{
    public class RenderingDefinitionInfo
    {
        #region Fields
        // used to identify the rendering
        // object as the key in a collection
        public MathOnlyObj RenderingName;

        // calculation to produce the required rendering object    
        public MathOnlyObj GeneratorFunction;

        #endregion
        #region Construction
        public RenderingDefinitionInfo(MathOnlyObj renderingDefinitionExpr)
        {
            Update(renderingDefinitionExpr);
        }

        /// <summary>
        /// Change the info state to reflect the given rendering
        /// </summary>
        /// <param name="renderingDefinitionExpr"></param>
        public void Update(MathOnlyObj renderingDefinitionExpr)
        {

            // Anything not recognised as a rendering definition leaves both fields unchanged, so a
            // new instance keeps them null.
            if (NamesObjectDefinition.IsRenderingDefinition(renderingDefinitionExpr))
            {
                // Parameter indices start at 1 here.
                RenderingName = renderingDefinitionExpr.Parameter(1);

                // With a single parameter, GeneratorFunction keeps its earlier value from a
                // previous Update rather than being cleared.
                if (renderingDefinitionExpr.ParameterCount > 1)
                {
                    GeneratorFunction = renderingDefinitionExpr.Parameter(2);
                }

            }
        }
    }
        #endregion
}
