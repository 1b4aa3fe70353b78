/*
 * Builds an XmlDocument top-down. A stack of open nodes starts with the document. NewElement
 * appends to the node on top of the stack and makes the new element current, and attribute and
 * text calls change that current element. Enter pushes the current element so later elements
 * become its children until Leave. The top element stays on the stack, and Finish checks that
 * every Enter was matched.
 */
using System;
using System.Collections.Generic;
using System.Xml;


namespace renriTra.Xml
{
	/// <summary>
	/// Name-value pair for an attribute. Both constructors reject null, while Empty has both fields
	/// null.
	/// </summary>
	public struct XmlA
	{
		public XmlA(string sName, string sValue)
		{
			if (sName == null || sValue == null)
				throw new ArgumentNullException();

			Name = sName;
			Value = sValue;
		}

		public XmlA(string sName, object oValue)
		{
			if (sName == null || oValue == null)
				throw new ArgumentNullException();

			Name = sName;
			Value = oValue.ToString();
		}


		public static readonly XmlA Empty = new XmlA();
		public readonly string Name;
		public readonly string Value;
	}

	public class XmlGenerator
	{
		private XmlDocument m_xDocument;
		private XmlNode m_xCurrentNode;
		private Stack<XmlNode> m_stNodes = new Stack<XmlNode>();


		/// <summary>
		/// After this constructor the stack holds the document and the top element, the floor that
		/// Leave and Finish work against.
		/// </summary>
		public XmlGenerator(string sTopNode)
		{
			m_xDocument = new XmlDocument();
			m_stNodes.Push(m_xDocument);

			Enter(sTopNode);
		}

		/// <summary>
		/// Here the top element is created with text but not entered, so the stack holds only the
		/// document.
		/// </summary>
		public XmlGenerator(string sTopNode, string sText)
		{
			m_xDocument = new XmlDocument();
			m_stNodes.Push(m_xDocument);

			NewElement(sTopNode, sText);
		}

		public XmlNode FrontNode
		{
			get { return m_stNodes.Peek(); }
		}

		public XmlNode TopNode
		{
			get { return m_xDocument.ChildNodes[0]; }
		}

		public XmlDocument Document
		{
			get { return m_xDocument; }
		}

		public void NewElement(string sName, string sText, params XmlA[] aAttribs)
		{
			m_xCurrentNode = m_xDocument.CreateElement(sName);
			if (!String.IsNullOrEmpty(sText))
				m_xCurrentNode.InnerText = sText;

			FrontNode.AppendChild(m_xCurrentNode);

			NewAttributes(aAttribs);
		}

		public void NewElement(string sName)
		{
			NewElement(sName, null, EmptyAttribs);
		}

		public void NewElement(string sName, params XmlA[] aAttribs)
		{
			NewElement(sName, null, aAttribs);
		}

		/// <summary>
		/// Appends an existing node without making it current. A node from another XmlDocument must
		/// be imported first, or AppendChild throws.
		/// </summary>
		public void NewElement(XmlNode xNode)
		{
			FrontNode.AppendChild(xNode);
		}

		public void NewAttribute(string sName, string sValue)
		{
			NewAttributes((new XmlA(sName, sValue)));
		}

		public void NewAttributes(params XmlA[] aAttribs)
		{
			foreach (XmlA xAttrib in aAttribs)
			{
				XmlAttribute xNewAttribute = m_xDocument.CreateAttribute(xAttrib.Name);
				xNewAttribute.Value = xAttrib.Value;

				m_xCurrentNode.Attributes.Append(xNewAttribute);
			}
		}

		public void SetText(string sText)
		{
			m_xCurrentNode.InnerText = sText;
		}

		public void SetXml(string sXml)
		{
			m_xCurrentNode.InnerXml = sXml;
		}

		public void Enter()
		{
			m_stNodes.Push(m_xCurrentNode);
		}

		public void Enter(string sElement, params XmlA[] aAttribs)
		{
			NewElement(sElement);
			NewAttributes(aAttribs);
			Enter();
		}

		public bool Leave()
		{
			// Refuses to pop below two entries, so the top element cannot be left.
			if (m_stNodes.Count > 2)
			{
				m_stNodes.Pop();
				return true;
			}
			else
			{
				return false;
			}
		}

		public XmlDocument Finish()
		{
			if (m_stNodes.Count > 2)
				throw new Exception("XmlGenerator: Tree not closed!");

			Leave();

			return m_xDocument;
		}


		private static readonly XmlA[] EmptyAttribs = new XmlA[]{ };
	}
}
