namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// Formats a parameter set's syntax as PowerShell shows it in help: the command name followed
    /// by the set's parameters, e.g. "Get-AutomationVariable [-Name] &lt;string&gt; [&lt;CommonParameters&gt;]".
    /// </summary>
    public sealed class ParameterSetSyntaxFormatter
    {
        public string Format(string commandName, string syntax)
        {
            return string.IsNullOrWhiteSpace(syntax) ? commandName : $"{commandName} {syntax.Trim()}";
        }
    }
}
