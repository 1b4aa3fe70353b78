/*
 * Holds one signal of a layer: its index, name, a list of labels that grows on demand and a link
 * to a source signal, and writes these to an Archive and reads them back. Store and Load must keep
 * the same field order, starting with a single marker byte that Load reads and discards.
 */
using System;
using System.Collections.Generic;
using renriTra.Serialization;


namespace renriTra.VM
{
	public class Signal : ISignal, IArchivable
	{
		public Signal()	//default constructor for serialization
		{}

		public Signal(ILayer oLayer, int nIndex)
		{
			m_oLayer = oLayer;
			m_nIndex = nIndex;
		}

		public ILayer Layer
		{
			get { return m_oLayer; }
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

		public IList<string> Labels
		{
			get { return m_aLabels.AsReadOnly(); }
		}

		public ISignal ConnectedSource
		{
			get { return m_rConnectedSource.Target; }
            set { m_rConnectedSource.Target = value; }
		}


		/// <summary>
		/// An index equal to the count appends. A larger index first pads with nulls: with 2
		/// labels, SetLabel(5, "x") adds 4 entries, so the count is 6 and slots 2 to 4 stay null. A
		/// negative index reaches the list indexer, which throws ArgumentOutOfRangeException.
		/// </summary>
		public void SetLabel(int nIndex, string sLabel)
		{
			if (nIndex == m_aLabels.Count)
				m_aLabels.Add(sLabel);
			else if (nIndex > m_aLabels.Count)
			{
				m_aLabels.AddRange(new string[nIndex - m_aLabels.Count + 1]);
				m_aLabels[nIndex] = sLabel;
			}
			else
				m_aLabels[nIndex] = sLabel;
		}

		/// <summary>
		/// Returns null both outside the range and for slots left empty by padding in SetLabel.
		/// </summary>
		public string GetLabel(int nIndex)
		{
			if (nIndex >= 0 && nIndex < m_aLabels.Count)
				return m_aLabels[nIndex];
			else
				return null;
		}

		public virtual void Store(Archive oArchive)
		{
			byte bTest = 1;
			oArchive.Write(bTest);

			oArchive.Write(m_nIndex);
			oArchive.WriteVirtualWeak(m_oLayer);
			oArchive.Write(m_sName);
			oArchive.Write(m_aLabels);
			oArchive.WriteVirtual(m_rConnectedSource.Target);
		}

		public virtual void Load(Archive oArchive)
		{
			byte bTest;
			oArchive.Read(out bTest);

			oArchive.Read(out m_nIndex);
			oArchive.ReadVirtual(out m_oLayer);
			oArchive.Read(out m_sName);
			oArchive.Read(m_aLabels);
			ISignal oSource;
			oArchive.ReadVirtual(out oSource);
			m_rConnectedSource.Target = oSource;
		}


		protected int m_nIndex;
		protected ILayer m_oLayer;
		protected string m_sName;
		protected Ref<ISignal> m_rConnectedSource;
		protected List<string> m_aLabels = new List<string>();
	}
}
