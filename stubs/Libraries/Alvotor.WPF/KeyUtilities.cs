// Stand-in for the Alvotor.WPF library: keyboard helpers.
using System.Windows.Input;

namespace Alvotor.WPF
{
    public static class KeyUtilities
    {
        /// <summary>True for the digit keys of the main keyboard (D0-D9) and of the number pad.</summary>
        public static bool IsKeyNumber(this Key key)
        {
            return (key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9);
        }
    }
}
