/*
 * Bundles an IRwin_MODES value with a command string and a text string, all fixed at construction
 * because the properties are get-only.
 */
using IRwin.Tools;

namespace IRwin.Models.IrwinCommunication
{
    public class IRWinMode
    {
        public IRwin_MODES Value { get; }

        public string Command { get; }

        public string Text { get; }

        /// <summary>
        /// Arguments are stored unchanged, so null strings are kept as given.
        /// </summary>
        public IRWinMode(IRwin_MODES value, string command, string text)
        {
            this.Value = value;
            this.Command = command;
            this.Text = text;
        }
    }
}
