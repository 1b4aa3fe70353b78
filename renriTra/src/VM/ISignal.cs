/*
 * One target or source of a matrix layer as Matrix and Layer address it: its index in its list,
 * the source it is connected to, and its labels.
 */
using System;

namespace renriTra.VM
{
    public interface ISignal
    {
        int Index { get; set; }
        ISignal ConnectedSource { get; set; }

        void SetLabel(int nIndex, string sLabel);
        string GetLabel(int nIndex);
    }
}
