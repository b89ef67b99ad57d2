/*
 * Carries the selected object, untyped, for the ObjectSelected event that MachineDesigner
 * forwards.
 */
using System;

namespace MachineEditor
{
    public class ObjectSelectedEventArgs : EventArgs
    {
        object obj;
        public ObjectSelectedEventArgs(object obj)
        {
            Object = obj;
        }

        public object Object { get => obj; set => obj = value; }
    }
}
