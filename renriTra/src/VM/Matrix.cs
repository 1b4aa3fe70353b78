/*
 * Models the crosspoint matrix as a list of layers that each connect targets to sources. Read
 * access goes through indexers and getters that return null or -1 for a missing layer or signal.
 * The mutating methods change the layer or signal first and then raise one event, so listeners
 * already see the new state. An invalid index makes a mutator do nothing and raise nothing. Store
 * and Load archive the layer list behind a version byte.
 */
using System;
using System.Collections.Generic;
using renriTra.Serialization;

namespace renriTra.VM
{
    public class Matrix : IArchivable
    {
        public Matrix()
        {
            m_aLayers = new List<ILayer>();
        }

        /// <summary>
        /// Copies the collection; each layer keeps whatever owning matrix it already holds.
        /// </summary>
        public Matrix(ICollection<ILayer> aLayers)
        {
            m_aLayers = new List<ILayer>(aLayers);
        }

        /// <summary>
        /// Builds every layer with the same target and source counts, numbered from zero, each
        /// holding this matrix as its owner.
        /// </summary>
        public Matrix(int nLayers, int nTargets, int nSources)
        {
            m_aLayers = new List<ILayer>(nLayers);
            for (int l = 0; l < nLayers; l++)
            {
                m_aLayers.Add(
                    new Layer(this, l, nTargets, nSources)
                );
            }
        }


        public class XpointConnectedArgs : EventArgs
        {
            public readonly ISignal Target;
            public XpointConnectedArgs(ISignal oTarget)
            {
                Target = oTarget;
            }
        }
        /// <summary>
        /// Raised after a target's connected source was set or cleared; handlers read the new
        /// source from the target itself.
        /// </summary>
        public event EventHandler<XpointConnectedArgs> XpointConnected;
        protected virtual void OnXpointConnected(XpointConnectedArgs oArgs)
        {
            if (XpointConnected != null)
            {
                XpointConnected(this, oArgs);
            }
        }

        public class SourceLabelChangedArgs : EventArgs
        {
            public readonly ISignal Source;
            public readonly int LabelIndex;

            public SourceLabelChangedArgs(ISignal oSource, int nLabelIndex)
            {
                Source = oSource;
                LabelIndex = nLabelIndex;
            }
        }
        /// <summary>
        /// Raised after a source label was set, carrying the label slot that changed.
        /// </summary>
        public event EventHandler<SourceLabelChangedArgs> SourceLabelChanged;
        protected virtual void OnSourceLabelChanged(SourceLabelChangedArgs oArgs)
        {
            if (SourceLabelChanged != null)
            {
                SourceLabelChanged(this, oArgs);
            }
        }

        public class TargetLabelChangedArgs : EventArgs
        {
            public readonly ISignal Target;
            public readonly int LabelIndex;

            public TargetLabelChangedArgs(ISignal oTarget, int nLabelIndex)
            {
                Target = oTarget;
                LabelIndex = nLabelIndex;
            }
        }
        public event EventHandler<TargetLabelChangedArgs> TargetLabelChanged;
        protected virtual void OnTargetLabelChanged(TargetLabelChangedArgs oArgs)
        {
            if (TargetLabelChanged != null)
            {
                TargetLabelChanged(this, oArgs);
            }
        }

        public class LayerDimensionsChangedArgs : EventArgs
        {
            public readonly ILayer Layer;

            public LayerDimensionsChangedArgs(ILayer oLayer)
            {
                this.Layer = oLayer;
            }
        }
        /// <summary>
        /// Raised when a layer's SetTargetAt or SetSourceAt returns true; for Layer, that means the
        /// list was padded with empty slots.
        /// </summary>
        public event EventHandler<LayerDimensionsChangedArgs> LayerDimensionsChanged;
        protected virtual void OnLayerDimensionsChanged(LayerDimensionsChangedArgs oArgs)
        {
            if (LayerDimensionsChanged != null)
            {
                LayerDimensionsChanged(this, oArgs);
            }
        }

        public IList<ILayer> Layers
        {
            get { return m_aLayers.AsReadOnly(); }
        }

        /// <summary>
        /// Returns null for any layer index out of range.
        /// </summary>
        public virtual ILayer this[int nLayer]
        {
            get
            {
                if (nLayer >= 0 && nLayer < m_aLayers.Count)
                {
                    return m_aLayers[nLayer];
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the target signal: this[1, 4] is target 4 of layer 1. The result is null when
        /// either index is invalid.
        /// </summary>
        public virtual ISignal this[int nLayer, int nTarget]
        {
            get
            {
                ILayer oLayer = this[nLayer];
                if (oLayer != null)
                {
                    return oLayer.GetTargetAt(nTarget);
                }
                return null;
            }
        }

        public virtual ISignal GetSource(int nLayer, int nSource)
        {
            ILayer oLayer = this[nLayer];
            if (oLayer != null)
            {
                return oLayer.GetSourceAt(nSource);
            }
            return null;
        }

        public virtual ISignal GetConnectedSource(int nLayer, int nTarget)
        {
            ISignal oSignal = this[nLayer, nTarget];

            if (oSignal != null)
            {
                return oSignal.ConnectedSource;
            }
            return null;
        }

        /// <summary>
        /// Returns -1 when the layer or target does not exist or the target has no connected
        /// source.
        /// </summary>
        public int GetConnectedSourceIndex(int nLayer, int nTarget)
        {
            ISignal oSignal = this[nLayer, nTarget];

            if (oSignal != null)
            {
                ISignal oConnected = oSignal.ConnectedSource;
                if (oConnected != null)
                {
                    return oConnected.Index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Routes source nSource to target nTarget in layer nLayer. A negative nSource clears the
        /// crosspoint, so Connect(0, 2, -1) leaves target 2 of layer 0 without a source.
        /// XpointConnected fires after every accepted call, even if that source was already
        /// connected. nLayer is checked only against the upper bound, so a negative layer makes the
        /// list indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public virtual void Connect(int nLayer, int nTarget, int nSource)
        {
            if (nLayer < m_aLayers.Count)
            {
                ILayer oLayer = m_aLayers[nLayer];
                // nSource is checked only against the upper bound because negative values mean
                // disconnect.
                if (nTarget >= 0 && nTarget < oLayer.TargetCount && nSource < oLayer.SourceCount)
                {
                    ISignal oSource;
                    if (nSource >= 0)
                    {
                        oSource = oLayer.Sources[nSource];
                    }
                    else
                    {
                        oSource = null;
                    }
                    oLayer.Targets[nTarget].ConnectedSource = oSource;
                    OnXpointConnected(new XpointConnectedArgs(oLayer.Targets[nTarget]));
                }
            }
        }

        /// <summary>
        /// Sets label slot nLabelIndex of a source and raises SourceLabelChanged. An unknown source
        /// does nothing, and the label index is passed to SetLabel unchecked.
        /// </summary>
        public virtual void SetSourceLabel(int nLayer, int nSource, int nLabelIndex, string sLabel)
        {
            if (nLayer < m_aLayers.Count)
            {
                ILayer oLayer = m_aLayers[nLayer];
                ISignal oSignal = oLayer.GetSourceAt(nSource);
                if (oSignal != null)
                {
                    oSignal.SetLabel(nLabelIndex, sLabel);
                    OnSourceLabelChanged(new SourceLabelChangedArgs(oSignal, nLabelIndex));
                }
            }
        }

        /// <summary>
        /// This is the target counterpart of SetSourceLabel, raising TargetLabelChanged instead.
        /// </summary>
        public virtual void SetTargetLabel(int nLayer, int nTarget, int nLabelIndex, string sLabel)
        {
            if (nLayer < m_aLayers.Count)
            {
                ILayer oLayer = m_aLayers[nLayer];
                ISignal oSignal = oLayer.GetTargetAt(nTarget);
                if (oSignal != null)
                {
                    oSignal.SetLabel(nLabelIndex, sLabel);
                    OnTargetLabelChanged(new TargetLabelChangedArgs(oSignal, nLabelIndex));
                }
            }
        }

        /// <summary>
        /// Replaces or adds the target signal at nTarget. LayerDimensionsChanged is raised only
        /// when the layer's SetTargetAt returns true.
        /// </summary>
        public virtual void SetTargetAt(int nLayer, int nTarget, ISignal oSignal)
        {
            if (nLayer < m_aLayers.Count)
            {
                ILayer oLayer = m_aLayers[nLayer];
                if (oLayer.SetTargetAt(nTarget, oSignal))
                {
                    OnLayerDimensionsChanged(new LayerDimensionsChangedArgs(oLayer));
                }
            }
        }

        /// <summary>
        /// This is the source counterpart of SetTargetAt, with the same rule for raising
        /// LayerDimensionsChanged.
        /// </summary>
        public virtual void SetSourceAt(int nLayer, int nSource, ISignal oSignal)
        {
            if (nLayer < m_aLayers.Count)
            {
                ILayer oLayer = m_aLayers[nLayer];
                if (oLayer.SetSourceAt(nSource, oSignal))
                {
                    OnLayerDimensionsChanged(new LayerDimensionsChangedArgs(oLayer));
                }
            }
        }

        #region IArchiveable Members

        public virtual void Store(renriTra.Serialization.Archive oArchive)
        {
            // Version
            const byte byVersion = 1;
            oArchive.Write(byVersion);

            oArchive.WriteVirtual<ILayer>(m_aLayers);
        }

        public virtual void Load(renriTra.Serialization.Archive oArchive)
        {
            byte byVersion;
            // The version byte is read but not checked. Loading raises none of the change events.
            oArchive.Read(out byVersion);
            oArchive.ReadVirtual<ILayer>(m_aLayers);
        }

        #endregion

        protected List<ILayer> m_aLayers;
    }
}
