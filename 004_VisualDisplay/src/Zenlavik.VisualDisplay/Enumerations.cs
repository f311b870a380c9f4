using System;

namespace Zenlavik.VisualDisplay
{
    /// <summary>
    /// Normal is listed first, so it is the default value.
    /// </summary>
    public enum MathGroupType { Normal, List, Mirror, Dynamic }

    /// <summary>
    /// Type of (re)display. This can be 'Immediate', which means that the
    /// display is shown immediately, or it can be 'Background'.
    /// </summary>
    public enum RenderType { Immediate, Background }

    /// <summary>
    /// This enumeration determines what style needs to be changed when
    /// a style change object is encountered.
    /// </summary>
    public enum StyleType { Font, TextStyle, Weight, PointSize, Highlight }

    /// <summary>
    /// The commands of grammar 'SymbolicCommand' are validate. This
    /// enumeration contains all the kind of validations that can occur.
    /// </summary>
    public enum SymCmdValidation
    {
        /// <summary>
        /// Valid comes first and so equals 0, which makes it the default of an unset field; moving
        /// it would make an unset result report a failure.
        /// </summary>
        Valid,
        /// <summary>
        /// The failure members take the values 1 to 11 in declaration order, so inserting or
        /// reordering them changes any integer already stored or compared.
        /// </summary>
        InvalidCommand,
        MoreThanOneFunction,
        MoreThanOneCommandParameters,
        InvalidItem,
        InvalidFunction,
        InvalidCommandParameter,
        MoreThanOneExpressionType,
        InvalidExpressionType,
        InvalidExpressionTypeParameter,
        MoreThanOneCommandTarget,
        InvalidCommandTarget
    }

    /// <summary>
    /// This enumeration indicates the way a back color needs to help highlight some
    /// structure. There can be no highlighting, it can indicate that the item just
    /// needs to be ignored (used in e.g. selection mode), or the highlighting can
    /// indicate a parameter structure.
    /// </summary>
    public enum TextHighlightingType { Normal, Ignore, Parameters }
}
