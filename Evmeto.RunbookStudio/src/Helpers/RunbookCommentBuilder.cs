using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using System;
using System.Text;

namespace Evmeto.RunbookStudio.Helpers
{
    public sealed class RunbookCommentBuilder
    {
        public string Description { get; set; }
        public string Author { get; set; }
        public RunbookType RunbookType { get; set; }

        public override string ToString()
        {
            return GetComment();
        }

        /// <summary>
        /// Lets the builder be used where a string is expected; a null builder throws instead of
        /// converting to null.
        /// </summary>
        public static implicit operator string(RunbookCommentBuilder builder)
        {
            Ensure.Any.IsNotNull(builder, nameof(builder));
            return builder.GetComment();
        }

        private string GetPowerShellComment()
        {
            var commentBuilder = new StringBuilder()
                .AppendLine("<#");

            // Keyword lines begin with a tab and a dot, the form PowerShell comment-based help
            // sections use.
            commentBuilder.AppendLine("\t.DESCRIPTION");
            commentBuilder.AppendLine($"\t\t{Description.IfNullOrEmpty("TODO")}");
            commentBuilder.AppendLine();

            commentBuilder.AppendLine("\t.NOTES");
            commentBuilder.AppendLine($"\t\tAUTHOR: {Author.IfNullOrEmpty("TODO")}");
            // DateTime.Now with a culture-sensitive format, so the month abbreviation follows the
            // current culture.
            commentBuilder.AppendLine($"\t\tLASTEDIT: {DateTime.Now:MMM dd, yyyy}");

            commentBuilder.AppendLine("#>");
            commentBuilder.AppendLine();

            return commentBuilder.ToString();
        }

        private string GetPythonComment()
        {
            var commentBuilder = new StringBuilder();
            commentBuilder.AppendLine("# -----------------------------------------------------------");
            commentBuilder.AppendLine($"# Description: {Description.IfNullOrEmpty("TODO")}");
            commentBuilder.AppendLine("#");
            commentBuilder.AppendLine($"# Author: {Author.IfNullOrEmpty("TODO")}");
            commentBuilder.AppendLine($"# Date: {DateTime.Now:MMM dd, yyyy}");
            commentBuilder.AppendLine("# -----------------------------------------------------------");
            commentBuilder.AppendLine();


            return commentBuilder.ToString();   
        }

        private string GetComment()
        {
            switch (RunbookType)
            {
                case RunbookType.GraphPowerShell:
                case RunbookType.GraphPowerShellWorkflow:
                    return GetGraphicalRunbookComment();

                case RunbookType.PowerShell:
                case RunbookType.PowerShellWorkflow:
                    return GetPowerShellComment();                    

                case RunbookType.Python2:
                case RunbookType.Python3:
                    return GetPythonComment();

                // Any type not listed above gets no header at all.
                default:
                    return string.Empty;
            }
        }

        private string GetGraphicalRunbookComment()
        {
            var commentBuilder = new StringBuilder()
                .AppendLine("<#");

            // Unlike the PowerShell layout, DESCRIPTION has no leading dot and there is no .NOTES
            // section; author and date sit one tab in.
            commentBuilder.AppendLine("\tDESCRIPTION");
            commentBuilder.AppendLine($"\t\t{Description.IfNullOrEmpty("TODO")}");
            commentBuilder.AppendLine();

            commentBuilder.AppendLine($"\tAUTHOR: {Author.IfNullOrEmpty("TODO")}");
            commentBuilder.AppendLine($"\tLASTEDIT: {DateTime.Now:MMM dd, yyyy}");

            commentBuilder.AppendLine("#>");
            commentBuilder.AppendLine();

            return commentBuilder.ToString();
        }
    }
}
