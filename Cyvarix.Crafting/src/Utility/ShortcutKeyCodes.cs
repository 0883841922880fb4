namespace Cyvarix.Crafting.Utility
{
    public class ShortcutKeyCodes
    {
        public const int CtrlC = 3; // Copy
        public const int CtrlX = 24; // Cut
        public const int CtrlV = 22; // Paste
        public const int CtrlZ = 26; // Undo
        public const int CtrlR = 18; // Ruler
        public const int CtrlG = 7; // Grid
        public const int CtrlD = 4; // Duplicate
        public const int CtrlA = 1; // Select all
        public const int CtrlS = 19; // Save
        public const int CtrlW = 23; // Home
        public const int CtrlShiftA = 10002; // Shift + Ctrl + A
        public const int CtrlShiftZ = 10027; // Shift + Ctrl + Z
        public const int CtrlShiftS = 10020; // Shift + Cnrlt + S
        public const int CtrlEquals = 187; // Ctrl + "="
        public const int CtrlMinus = 31; // Ctrl + "-"
        public const int Del = 127; // Delete
        public const int Number9 = 57; // "9"
        public const int Number0 = 48; // "0"

    }
}
