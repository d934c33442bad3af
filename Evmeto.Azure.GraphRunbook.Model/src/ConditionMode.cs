/*
 * Two condition modes a value can hold: Enabled or Disabled.
 */
namespace Evmeto.Azure.GraphRunbook.Model
{
    public enum ConditionMode
    {
        Enabled,
        Disabled
    }
}
