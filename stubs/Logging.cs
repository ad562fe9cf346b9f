// Stand-in for Enterprise Library Logging (not served by any registry here): every entry is
// written to standard error.
using System;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public static class Logger
    {
        public static void Write(object message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
