/*
 * Contract for producing generated code text, synchronously or asynchronously, with an optional
 * splatting form that defaults to off.
 */
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Helpers
{
    public interface ICodeGenerator
    {
        Task<string> GenerateCodeAsync(bool splatting = false);
        string GenerateCode(bool splatting = false);
    }
}
