namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// Represents all the validation flags possible as a result of running Command Validation
  /// </summary>
  public enum PelvetroCmdValidation
  {
    /// <summary>
    /// This command has complied with all the validation requirements
    /// </summary>
    Valid,

    #region Command Format Errors

    /// <summary>
    /// This command has an invalid format: 'Cmd/FunctionName'
    /// </summary>
    InvalidCommand,
    /// <summary>
    /// The command parameter is invalid.
    /// </summary>
    MoreThanOneFunction,
    /// <summary>
    /// The command format 'Cmd/FunctionName' contains more than one parameter.
    /// </summary>
    MoreThanOneCommandParameters,
    /// <summary>
    /// The command is missing the item type that needs to be replaced.
    /// </summary>
    InvalidItem,

    #region Function Errors

    /// <summary>
    /// The function is invalid (doesn't exist)
    /// </summary>
    InvalidFunction,
    /// <summary>
    /// The command parameter is invalid.
    /// </summary>
    InvalidCommandParameter,

    #endregion

    #region ExpressionType Errors

    /// <summary>
    /// This command has an invalid format: 'Cmd/ExpressionType'. This means that the command has more than one expression type.
    /// </summary>
    MoreThanOneExpressionType,
    /// <summary>
    /// This expression type is not valid
    /// </summary>
    InvalidExpressionType,
    /// <summary>
    /// The parameters specified are incorrect for this expression type
    /// </summary>
    InvalidExpressionTypeParameter,

    #endregion

    #region PelvetroCmdTarget Errors

    /// <summary>
    /// This command has an invalid format: 'Cmd/Section' (should have only one Cmd/Target type)
    /// </summary>
    MoreThanOneCommandTarget,
    /// <summary>
    /// Invalid command target specified in this command.
    /// </summary>
    InvalidCommandTarget,

    #endregion

    #endregion
  }
}
