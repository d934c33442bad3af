namespace Evmeto.RunbookStudio.Models
{
  using EnsureThat;

  using Newtonsoft.Json;

  /// <summary>
  /// Class SmartActivityType.
  /// </summary>
  public sealed class SmartActivityType : InvocationActivityType
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SmartActivityType" /> class based on the specified
    /// name and module.
    /// </summary>
    /// <param name="moduleName">Name of the module.</param>
    /// <param name="commandName">Name of the command.</param>
    [JsonConstructor]
    public SmartActivityType(string moduleName, string commandName)
      : base(commandName)
    {
      // ModuleName may be null, in which case ToString shows "()".
      ModuleName = moduleName;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SmartActivityType"/> class.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="other" />.</exception>
    public SmartActivityType(SmartActivityType other) : base(other)
    {
      EnsureArg.IsNotNull(other, nameof(other));

      // The command name is copied by the base copy constructor.
      ModuleName = other.ModuleName;
    }

    /// <summary>
    /// Gets or sets the name of the module.
    /// </summary>
    /// <value>The name of the module.</value>
    public string ModuleName { get; set; }

    /// <inheritdoc />
    public override void Accept(IInvocationActivityTypeVisitor visitor) => visitor.Visit(this);

    /// <inheritdoc />
    public override T Accept<T>(IInvocationActivityTypeVisitor<T> visitor) => visitor.Visit(this);

    /// <inheritdoc />
    public override string ToString()
    {
      // Example: command "Get-Item" in module "Mod" gives "Get-Item (Mod)".
      return CommandName + " (" + ModuleName + ")";
    }
  }
}
