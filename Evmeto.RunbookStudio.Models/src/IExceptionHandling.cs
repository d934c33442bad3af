/*
 * Contract for objects that expose one read-write ExceptionsToErrors flag.
 */
namespace Evmeto.RunbookStudio.Models
{
    public interface IExceptionHandling
    {
        bool ExceptionsToErrors { get; set; }
    }
}
