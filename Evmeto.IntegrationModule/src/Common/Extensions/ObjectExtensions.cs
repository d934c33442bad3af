namespace Evmeto.IntegrationModule.Common.Extensions
{
    /// <summary>
    /// Checks on any object.
    /// </summary>
    public static class ObjectExtensions
    {
        public static bool IsNotNull(this object value)
        {
            return value != null;
        }
    }
}
