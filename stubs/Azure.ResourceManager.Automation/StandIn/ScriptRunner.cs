// Part of the stand-in for Azure.ResourceManager.Automation: what the in-process service runs a job
// with. It reads a PowerShell runbook's param() block and runs a small subset of PowerShell, statement
// by statement: variable assignments, Write-Output / Write-Host / echo and bare values (Output stream),
// Write-Verbose, Write-Warning, Write-Error, Write-Debug, Write-Progress, throw and return, with "..."
// strings expanding $variables and $(...); Python runbooks' print(...) lines write to Output. Any other
// command is reported the way PowerShell reports a command it does not know, since no module is loaded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Azure.ResourceManager.Automation.Models;

namespace Azure.ResourceManager.Automation
{
    internal sealed class ScriptFailure : Exception
    {
        public ScriptFailure(string message) : base(message) { }
    }

    internal sealed class ScriptParameter
    {
        public string Name;
        public string Type = "System.Object";
        public bool IsMandatory;
        public string DefaultValue;
    }

    internal sealed class ScriptRunner
    {
        private static readonly Regex Assignment = new Regex(@"^\$(?<name>[\w:]+)\s*=\s*(?<value>.*)$", RegexOptions.Singleline);
        private static readonly Regex Command = new Regex(@"^(?<cmd>[A-Za-z][\w-]*)(\s+(?<args>.*))?$", RegexOptions.Singleline);

        private readonly string _body;
        private readonly Action<AutomationJobStreamType, string> _write;
        private readonly Func<bool> _checkpoint;
        private readonly Dictionary<string, string> _variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ScriptRunner(string content, IDictionary<string, string> arguments, Action<AutomationJobStreamType, string> write, Func<bool> checkpoint)
        {
            _write = write;
            _checkpoint = checkpoint;

            var parameters = ReadParameters(content, out _body);
            var missing = new List<string>();
            foreach (var parameter in parameters)
            {
                // Argument values stay as text with no conversion to the declared Type, so an
                // [int] parameter given abc is accepted, where PowerShell's parameter binding
                // fails.
                if (arguments.TryGetValue(parameter.Name, out var value) && value != null)
                    _variables[parameter.Name] = Unquote(value);
                else if (parameter.DefaultValue != null)
                    _variables[parameter.Name] = Evaluate(parameter.DefaultValue);
                else if (parameter.IsMandatory)
                    missing.Add(parameter.Name);
            }

            if (missing.Count > 0)
                throw new ScriptFailure($"Cannot process command because of one or more missing mandatory parameters: {string.Join(" ", missing)}.");
        }

        /// <summary>The parameters that the runbook's param() block declares, in order.</summary>
        public static IList<ScriptParameter> ReadParameters(string content) => ReadParameters(content, out _);

        /// <summary>Runs the statements; false when the job was stopped before the end.</summary>
        public bool Run()
        {
            var inBlockComment = false;
            foreach (var rawLine in _body.Split('\n'))
            {
                var line = rawLine.Trim();
                if (inBlockComment)
                {
                    inBlockComment = !line.Contains("#>");
                    continue;
                }

                if (line.StartsWith("<#", StringComparison.Ordinal))
                {
                    inBlockComment = !line.Contains("#>");
                    continue;
                }

                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal) || line == "{" || line == "}")
                    continue;

                if (!_checkpoint())
                    return false;

                if (!Execute(line))
                    break;
            }

            return true;
        }

        /// <summary>Runs one statement; false for return.</summary>
        private bool Execute(string line)
        {
            var assignment = Assignment.Match(line);
            if (assignment.Success)
            {
                _variables[assignment.Groups["name"].Value] = Evaluate(assignment.Groups["value"].Value);
                return true;
            }

            if (line.StartsWith("print(", StringComparison.Ordinal) && line.EndsWith(")", StringComparison.Ordinal))
            {
                // The argument goes through the PowerShell evaluator, so print(name) writes the
                // text name and print("a", "b") writes its text unsplit. Python would print the
                // variable's value and join the arguments with a space.
                _write(AutomationJobStreamType.Output, Evaluate(line.Substring(6, line.Length - 7)));
                return true;
            }

            if (line[0] == '"' || line[0] == '\'' || line[0] == '$' || char.IsDigit(line[0]))
            {
                _write(AutomationJobStreamType.Output, Evaluate(line));
                return true;
            }

            var command = Command.Match(line);
            var name = command.Groups["cmd"].Value;
            var argument = Argument(command.Groups["args"].Value);
            switch (name.ToLowerInvariant())
            {
                case "write-output":
                case "write-host":
                case "echo":
                    _write(AutomationJobStreamType.Output, argument);
                    return true;
                // Write-Verbose here and Write-Debug below always write their record, whereas
                // PowerShell under its default preference values, SilentlyContinue, discards both.
                case "write-verbose":
                    _write(AutomationJobStreamType.Verbose, argument);
                    return true;
                case "write-warning":
                    _write(AutomationJobStreamType.Warning, argument);
                    return true;
                case "write-error":
                    _write(AutomationJobStreamType.Error, argument);
                    return true;
                case "write-debug":
                    _write(AutomationJobStreamType.Debug, argument);
                    return true;
                case "write-progress":
                    _write(AutomationJobStreamType.Progress, argument);
                    return true;
                case "throw":
                    throw new ScriptFailure(argument.Length == 0 ? "ScriptHalted" : argument);
                case "return":
                case "exit":
                    return false;
                // Start-Sleep returns at once here, where PowerShell waits the given time, and
                // Set-StrictMode has no effect.
                case "start-sleep":
                case "set-strictmode":
                case "param":
                    return true;
                // Control statements such as if or foreach land here as unrecognized terms.
                // Because lines holding only a brace are skipped, the lines inside their blocks
                // still run unconditionally, unlike PowerShell.
                default:
                    var term = name.Length > 0 ? name : line.Split(' ')[0];
                    _write(AutomationJobStreamType.Error,
                        $"The term '{term}' is not recognized as a name of a cmdlet, function, script file, or executable program.");
                    return true;
            }
        }

        /// <summary>The value of a command's argument, leaving out a leading parameter name such as -Message.</summary>
        private string Argument(string arguments)
        {
            var text = arguments.Trim();
            var named = Regex.Match(text, @"^-(Message|InputObject|Object|Activity|Status)\s+(?<value>.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (named.Success)
                text = named.Groups["value"].Value;

            // Switches such as -Verbose or -ErrorAction Continue after the value are not part of it.
            text = Regex.Replace(text, @"\s+-(Verbose|Debug|NoNewline)\b.*$|\s+-(ErrorAction|WarningAction|Status|PercentComplete)\s+\S+.*$", string.Empty, RegexOptions.IgnoreCase);
            return Evaluate(text);
        }

        /// <summary>The text of an expression: strings, variables, numbers and their + concatenation.</summary>
        private string Evaluate(string expression)
        {
            var parts = SplitTopLevel(expression.Trim(), '+');
            if (parts.Count > 1)
            {
                var values = parts.Select(Evaluate).ToList();
                // Every part that parses as a number is summed, quoted ones included: "1" + "2"
                // gives 3 here, while PowerShell goes by the left operand's type and concatenates
                // to "12".
                if (values.All(x => decimal.TryParse(x, NumberStyles.Number, CultureInfo.InvariantCulture, out _)))
                    return values.Sum(x => decimal.Parse(x, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
                return string.Concat(values);
            }

            var text = expression.Trim();
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
                return Expand(text.Substring(1, text.Length - 2));
            if (text.Length >= 2 && text[0] == '\'' && text[text.Length - 1] == '\'')
                return text.Substring(1, text.Length - 2).Replace("''", "'");
            if (text.StartsWith("(", StringComparison.Ordinal) && text.EndsWith(")", StringComparison.Ordinal))
                return Evaluate(text.Substring(1, text.Length - 2));
            if (text.StartsWith("$", StringComparison.Ordinal) && Regex.IsMatch(text, @"^\$\{?[\w:]+\}?$"))
                return Variable(text.Trim('$', '{', '}'));
            return text;
        }

        /// <summary>Expands $name, ${name}, $(expression) and backtick escapes inside a "..." string.</summary>
        private string Expand(string text)
        {
            var result = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '`' && i + 1 < text.Length)
                {
                    var next = text[++i];
                    result.Append(next == 'n' ? '\n' : next == 't' ? '\t' : next == 'r' ? '\r' : next);
                }
                else if (c == '$' && i + 1 < text.Length && text[i + 1] == '(')
                {
                    var end = Closing(text, i + 1, '(', ')');
                    result.Append(Evaluate(text.Substring(i + 2, end - i - 2)));
                    i = end;
                }
                else if (c == '$' && i + 1 < text.Length && text[i + 1] == '{')
                {
                    var end = text.IndexOf('}', i);
                    result.Append(Variable(text.Substring(i + 2, end - i - 2)));
                    i = end;
                }
                else if (c == '$' && i + 1 < text.Length && (char.IsLetterOrDigit(text[i + 1]) || text[i + 1] == '_'))
                {
                    var start = i + 1;
                    var end = start;
                    while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_' || (text[end] == ':' && end + 1 < text.Length && char.IsLetter(text[end + 1]))))
                        end++;
                    result.Append(Variable(text.Substring(start, end - start)));
                    i = end - 1;
                }
                else
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }

        private string Variable(string name)
        {
            if (name.Equals("true", StringComparison.OrdinalIgnoreCase)) return "True";
            if (name.Equals("false", StringComparison.OrdinalIgnoreCase)) return "False";
            if (name.Equals("null", StringComparison.OrdinalIgnoreCase)) return string.Empty;
            if (name.StartsWith("env:", StringComparison.OrdinalIgnoreCase)) return Environment.GetEnvironmentVariable(name.Substring(4)) ?? string.Empty;
            return _variables.TryGetValue(name, out var value) ? value : string.Empty;
        }

        /// <summary>Parameter values arrive as the service receives them; a JSON string keeps only its text.</summary>
        private static string Unquote(string value)
            => value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"' ? value.Substring(1, value.Length - 2) : value;

        private static IList<ScriptParameter> ReadParameters(string content, out string body)
        {
            var text = (content ?? string.Empty).Replace("\r\n", "\n");

            // A PowerShell Workflow runbook wraps its statements in "workflow Name { ... }".
            var workflow = Regex.Match(text, @"^\s*(#[^\n]*\n\s*)*workflow\s+[\w-]+\s*\{", RegexOptions.IgnoreCase);
            if (workflow.Success)
            {
                var end = Closing(text, workflow.Index + workflow.Length - 1, '{', '}');
                text = text.Substring(workflow.Index + workflow.Length, Math.Max(0, end - workflow.Index - workflow.Length));
            }

            var result = new List<ScriptParameter>();
            var param = Regex.Match(text, @"^(\s*(#[^\n]*|\[CmdletBinding\([^)]*\)\]|<#.*?#>)?\s*\n)*\s*param\s*\(", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!param.Success)
            {
                body = text;
                return result;
            }

            var open = param.Index + param.Length - 1;
            var close = Closing(text, open, '(', ')');
            body = text.Substring(Math.Min(text.Length, close + 1));
            foreach (var declaration in SplitTopLevel(text.Substring(open + 1, close - open - 1), ','))
            {
                // The parameter's name is the first variable outside its [attributes] ($true may appear inside them).
                var name = Regex.Matches(declaration, @"\$(\w+)").Cast<Match>()
                    .FirstOrDefault(x => declaration.Take(x.Index).Count(c => c == '[') == declaration.Take(x.Index).Count(c => c == ']'));
                if (name == null)
                    continue;

                var parameter = new ScriptParameter { Name = name.Groups[1].Value };
                var before = declaration.Substring(0, name.Index);
                parameter.IsMandatory = Regex.IsMatch(before, @"Mandatory\s*(=\s*\$true)?\s*[,)]", RegexOptions.IgnoreCase);
                var type = Regex.Matches(before, @"\[\s*([\w.]+(\[\])?)\s*\]").Cast<Match>().LastOrDefault();
                if (type != null)
                    parameter.Type = type.Groups[1].Value;
                var assigned = declaration.Substring(name.Index + name.Length).Trim();
                if (assigned.StartsWith("=", StringComparison.Ordinal))
                    parameter.DefaultValue = assigned.Substring(1).Trim();
                result.Add(parameter);
            }

            return result;
        }

        /// <summary>Splits on a separator outside quotes, parentheses, brackets and braces.</summary>
        private static List<string> SplitTopLevel(string text, char separator)
        {
            var result = new List<string>();
            var depth = 0;
            char quote = '\0';
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                    else if (c == '`') i++;
                    continue;
                }

                if (c == '"' || c == '\'') quote = c;
                else if (c == '(' || c == '[' || c == '{') depth++;
                else if (c == ')' || c == ']' || c == '}') depth--;
                else if (c == '#' && depth == 0 && separator == ',') { var eol = text.IndexOf('\n', i); i = eol < 0 ? text.Length - 1 : eol; }
                else if (c == separator && depth == 0)
                {
                    result.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }

            result.Add(text.Substring(start));
            return result;
        }

        /// <summary>The index of the bracket closing the one at <paramref name="open"/>, skipping quoted text.</summary>
        private static int Closing(string text, int open, char opening, char closing)
        {
            var depth = 0;
            char quote = '\0';
            for (var i = open; i < text.Length; i++)
            {
                var c = text[i];
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                    continue;
                }

                if (c == '"' || c == '\'') quote = c;
                else if (c == opening) depth++;
                else if (c == closing && --depth == 0) return i;
            }

            return text.Length - 1;
        }
    }
}
