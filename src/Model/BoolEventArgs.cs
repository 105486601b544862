/*
 * Event arguments carrying one boolean; From returns one of two shared instances, and the private
 * constructor makes those the only ones, so raising these allocates nothing.
 */
using System;

namespace IRwin.Model
{
    public class BoolEventArgs : EventArgs
    {
        public bool Value { get; }

        private BoolEventArgs(bool value)
        {
            Value = value;
        }

        private static readonly BoolEventArgs TrueEventArgs = new BoolEventArgs(true);
        private static readonly BoolEventArgs FalseEventArgs = new BoolEventArgs(false);

        public static BoolEventArgs From(bool value) => value ? TrueEventArgs : FalseEventArgs;
    }
}
