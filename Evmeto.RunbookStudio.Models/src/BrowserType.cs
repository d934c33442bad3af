namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// How the value of a parameter or connection field is picked: typed in (None, the default), or
    /// chosen with a file or folder browser.
    /// </summary>
    public enum BrowserType
    {
        None,
        File,
        Folder
    }
}
