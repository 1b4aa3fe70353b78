/*
 * Holds one layer of the matrix as two ordered lists of signals, targets and sources, where a
 * signal's position in its list is its index. Matrix builds and addresses layers through ILayer.
 * The setters tell the matrix whether a placement padded a list, so it can raise its dimensions
 * event. Store and Load move the same fields in the same order through the archive.
 */
using System;
using System.Collections.Generic;

namespace renriTra.VM
{
    public class Layer : Serialization.IArchivable, ILayer
    {
        /// <summary>
        /// Leaves both lists null; every public constructor that chains here creates them
        /// afterwards.
        /// </summary>
        protected Layer(Matrix oMatrix, int nIndex)
        {
            m_oMatrix = oMatrix;
            m_nIndex = nIndex;
        }

        /// <summary>
        /// Creates empty lists with no owning matrix, so an instance can be filled by Load.
        /// </summary>
        public Layer()
        {
            m_aTargets = new List<ISignal>();
            m_aSources = new List<ISignal>();
        }

        public Layer(Matrix oMatrix, int nIndex, ICollection<ISignal> aTargets, ICollection<ISignal> aSources) : this(oMatrix, nIndex)
        {
            // Copies the collections, so later changes to them do not reach the layer, though the
            // signal objects themselves are shared.
            m_aTargets = new List<ISignal>(aTargets);
            m_aSources = new List<ISignal>(aSources);
        }

        public Layer(Matrix oMatrix, int nIndex, int nTargets, int nSources)
            : this(oMatrix, nIndex)
        {
            m_aTargets =  new List<ISignal>(nTargets);
            m_aSources = new List<ISignal>(nSources);

            for (int i = 0; i < nTargets; i++)
            {
                // Targets and sources are numbered independently from zero, and each signal is
                // created with this layer and its position.
                m_aTargets.Add(new Signal(this, i));
            }
            for (int i = 0; i < nSources; i++)
            {
                m_aSources.Add(new Signal(this, i));
            }
        }

        #region Properties

        public Matrix Matrix
        {
            get { return m_oMatrix; }
        }

        public int Index
        {
            get { return m_nIndex; }
            set { m_nIndex = value; }
        }
        public string Name
        {
            get { return m_sName; }
            set { m_sName = value; }
        }

        /// <summary>
        /// The read-only wrapper blocks adding, removing or replacing entries, but the signals it
        /// returns can still be changed.
        /// </summary>
        public IList<ISignal> Targets
        {
            get { return m_aTargets.AsReadOnly(); }
        }
        public IList<ISignal> Sources
        {
            get { return m_aSources.AsReadOnly(); }
        }

        public int TargetCount { get { return m_aTargets.Count; } }
        public int SourceCount { get { return m_aSources.Count; } }

        #endregion

        /// <summary>
        /// An out-of-range index, including a negative one, gives null instead of an exception;
        /// padded empty slots also give null.
        /// </summary>
        public ISignal GetTargetAt(int nIndex)
        {
            if (nIndex >= 0 && nIndex < m_aTargets.Count)
            {
                return m_aTargets[nIndex];
            }
            return null;
        }

        public ISignal GetSourceAt(int nIndex)
        {
            if (nIndex >= 0 && nIndex < m_aSources.Count)
            {
                return m_aSources[nIndex];
            }

            return null;
        }

        /// <summary>
        /// Sets the signal's Index first, then places it. Returns true only when the index lay
        /// beyond the end and the gap was padded. With 3 targets and nIndex 6, nDelta is 4: four
        /// nulls are appended to make 7 entries, slot 6 gets the signal, and slots 3 to 5 stay
        /// null. An index equal to Count appends and returns false. A null signal throws
        /// NullReferenceException before the list changes.
        /// </summary>
        public bool SetTargetAt(int nIndex, ISignal oTarget)
        {
            oTarget.Index = nIndex;
            if (nIndex < m_aTargets.Count)
            {
                m_aTargets[nIndex] = oTarget;
            }
            else
            {
                if (nIndex == m_aTargets.Count)
                {
                    m_aTargets.Add(oTarget);
                }
                else
                {
                    int nDelta = nIndex - m_aTargets.Count + 1;
                    m_aTargets.AddRange(new Signal[nDelta]);
                    m_aTargets[nIndex] = oTarget;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Follows the same placement and return rules as SetTargetAt, applied to the source list.
        /// </summary>
        public bool SetSourceAt(int nIndex, ISignal oSource)
        {
            oSource.Index = nIndex;
            if (nIndex < m_aSources.Count)
            {
                m_aSources[nIndex] = oSource;
            }
            else
            {
                if (nIndex == m_aSources.Count)
                {
                    m_aSources.Add(oSource);
                }
                else
                {
                    int nDelta = nIndex - m_aSources.Count + 1;
                    m_aSources.AddRange(new Signal[nDelta]);
                    m_aSources[nIndex] = oSource;
                    return true;
                }
            }
            return false;
        }


        #region IArchiveable Members

        public virtual void Store(Serialization.Archive oArchive)
        {
            // Version
            const byte byVersion = 1;
            oArchive.Write(byVersion);

            // The owning matrix is written through WriteObjectWeak, while Matrix.Store writes its
            // layers, so the layer and its matrix refer to each other in the archive.
            oArchive.WriteObjectWeak<Matrix>(m_oMatrix);
            oArchive.Write(m_nIndex);
            oArchive.WriteVirtual<ISignal>(m_aTargets);
            oArchive.WriteVirtual<ISignal>(m_aSources);
        }

        public virtual void Load(Serialization.Archive oArchive)
        {
            byte byVersion;
            // The version byte is read to keep the stream aligned; its value is not checked. Name
            // is neither stored nor loaded.
            oArchive.Read(out byVersion);
            oArchive.ReadObject<Matrix>(out m_oMatrix);
            oArchive.Read(out m_nIndex);
            oArchive.ReadVirtual<ISignal>(m_aTargets);
            oArchive.ReadVirtual<ISignal>(m_aSources);
        }

        #endregion


        protected Matrix m_oMatrix;
        protected int m_nIndex;
        protected string m_sName;

        protected List<ISignal> m_aTargets;
        protected List<ISignal> m_aSources;
    }
}
