namespace Evmeto.RunbookStudio.Models
{
  /// <summary>
  /// Class ScriptedRunbook.
  /// </summary>
  public sealed class ScriptedRunbook : RunbookBase, IScriptedRunbook
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ScriptedRunbook"/> class.
    /// </summary>
    /// <param name="id">The identifier.</param>
    public ScriptedRunbook(string id = null)
      : base(id)
    {
      // A scripted Runbook is always of the PowerShell type when built through this constructor.
      RunbookType = RunbookType.PowerShell;
      // Starts with an empty script rather than null.
      Script = string.Empty;
    }

    /// <summary>
    /// Gets or sets the script.
    /// </summary>
    public string Script { get; set; }
  }
}
