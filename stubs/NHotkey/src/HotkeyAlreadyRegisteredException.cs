// Stand-in for NHotkey's HotkeyAlreadyRegisteredException (NHotkey), a library that no registry
// here serves: thrown when another program holds the key combination.
using System;

namespace NHotkey
{
    public class HotkeyAlreadyRegisteredException : Exception
    {
        public HotkeyAlreadyRegisteredException(string name, Exception inner)
            : base("The hotkey " + name + " is registered already.", inner)
        {
        }
    }
}
