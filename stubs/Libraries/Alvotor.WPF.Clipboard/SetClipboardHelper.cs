// Stand-in for the Alvotor.WPF.Clipboard library: sets clipboard text, retrying while another program holds the clipboard.
using System.Runtime.InteropServices;
using System.Threading;

namespace Alvotor.WPF.Clipboard
{
    public class SetClipboardHelper
    {
        private const int Attempts = 10;
        private const int PauseMilliseconds = 50;

        private readonly string _text;

        public SetClipboardHelper(string text)
        {
            _text = text;
        }

        /// <summary>Puts the text on the clipboard; a busy clipboard is retried a few times before the error is passed on.</summary>
        public void Execute()
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    System.Windows.Clipboard.SetText(_text);
                    return;
                }
                catch (COMException) when (attempt < Attempts)
                {
                    Thread.Sleep(PauseMilliseconds);
                }
            }
        }
    }
}
