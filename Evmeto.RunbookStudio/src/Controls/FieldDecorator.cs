namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// A validation decorator around a single form field.
    /// </summary>
    public class FieldDecorator : ValidationDecorator
    {
    }
}
