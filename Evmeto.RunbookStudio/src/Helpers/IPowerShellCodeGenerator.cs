/*
 * Produces code text for a single activity asynchronously, with splatting as an opt-in flag.
 */
using System.Threading.Tasks;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Helpers
{
    public interface IPowerShellCodeGenerator
    {
        Task<string> GenerateCodeAsync(Activity activity, bool splatting = false);
    }
}
