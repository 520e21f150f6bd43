/*
 * Event arguments carrying one typed value for a click handler.
 */
using System;

namespace CardsPCL.Helper
{
    public class ClickEventArgs<T> : EventArgs
    {
        public T Argument { get; }

        public ClickEventArgs(T argument)
        {
            Argument = argument;
        }
    }
}
