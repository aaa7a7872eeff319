// Stand-in for NHotkey.Wpf's HotkeyManager (NHotkey.Wpf), a library that no registry here serves.
// The real one registers system-wide hotkeys with the operating system; this plain stand-in only
// keeps the hotkeys and their handlers by name, so a key press never reaches them.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace NHotkey.Wpf
{
    public class HotkeyManager
    {
        private readonly Dictionary<string, Tuple<Key, ModifierKeys, EventHandler<HotkeyEventArgs>>> hotkeys =
            new Dictionary<string, Tuple<Key, ModifierKeys, EventHandler<HotkeyEventArgs>>>();

        public static HotkeyManager Current { get; } = new HotkeyManager();

        /// <summary>
        /// Registers <paramref name="handler"/> for the key combination under
        /// <paramref name="name"/>, replacing what was registered under that name.
        /// </summary>
        public void AddOrReplace(string name, Key key, ModifierKeys modifiers, EventHandler<HotkeyEventArgs> handler)
        {
            hotkeys[name] = Tuple.Create(key, modifiers, handler);
        }
    }
}
