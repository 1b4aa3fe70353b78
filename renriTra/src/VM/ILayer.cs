/*
 * One layer of a matrix as Matrix addresses it: the target and source lists, their counts, and
 * placement of a signal at an index.
 */
using System;
using System.Collections.Generic;

namespace renriTra.VM
{
    public interface ILayer
    {
        IList<ISignal> Targets { get; }
        IList<ISignal> Sources { get; }
        int TargetCount { get; }
        int SourceCount { get; }

        ISignal GetTargetAt(int nIndex);
        ISignal GetSourceAt(int nIndex);

        /// <summary>
        /// Returns true when the list had to be padded to reach nIndex.
        /// </summary>
        bool SetTargetAt(int nIndex, ISignal oTarget);
        bool SetSourceAt(int nIndex, ISignal oSource);
    }
}
