// Stand-in for NHotkey's HotkeyEventArgs (NHotkey), a library that no registry here serves: what a
// hotkey handler is told, the name the hotkey was registered under.
using System;

namespace NHotkey
{
    public class HotkeyEventArgs : EventArgs
    {
        public HotkeyEventArgs(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool Handled { get; set; }
    }
}
