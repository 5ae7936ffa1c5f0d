// Stand-in for the Torritix client framework's event arguments.
using System;

namespace Torritix.Client.Framework.Common
{
    public class EventManagerArgs : EventArgs
    {
    }
}
