/*
 * Declares one method that takes a list of command-line argument strings and returns a bool.
 */
using System.Collections.Generic;
using System.Runtime.Remoting;

namespace Evmeto.RunbookStudio
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
