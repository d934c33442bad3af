// Stand-in for the Ensure.That package: the guards of Ensure.That(value, name) that only strings have.
namespace EnsureThat
{
    public static class StringParamExtensions
    {
        public static Param<string> IsNotNullOrEmpty(this Param<string> param)
        {
            Ensure.String.IsNotNullOrEmpty(param.Value, param.Name);
            return param;
        }
    }
}
