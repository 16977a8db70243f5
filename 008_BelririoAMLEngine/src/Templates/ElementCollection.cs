/*
 * Holds an ordered list of template elements that skips nulls on every Add, prints the element
 * tree for inspection, and renders the elements in order into one shared output.
 */
using System;
using System.Collections;
using System.Text;

namespace Belririo.AML.Engine.Templates
{
	public class ElementCollection : ArrayList
	{
		public ElementCollection(params Element[] aElements)
		{
			foreach(Element oElement in aElements)
			{
				this.Add(oElement);
			}
		}
		public new Element this[int nIndex]
		{
			get	{
				return base[nIndex] as Element;
			}
			set {base[nIndex] = value;}
		}
		/// <summary>
		/// A non-null value that is not an Element fails the cast and throws; null is skipped and 0
		/// is returned instead of an index.
		/// </summary>
		public override int Add(object value)
		{
			if (value == null)
			{
				return 0;
			}
			return this.Add((Element)value);
		}
		public int Add(Element value)
		{
			if (value == null)
			{
				return 0;
			}
			return base.Add(value);
		}
		/// <summary>
		/// Returns the sum of what each Add returns, which is the new index for an element or 0 for
		/// a skipped null.
		/// </summary>
		public int Add(ElementCollection oSubCollection)
		{
			int nAdded = 0;
			foreach (Element oElement in oSubCollection)
			{
				nAdded += this.Add(oElement);
			}
			return nAdded;
		}
		/// <summary>
		/// Recurses through SubElements, adding four spaces of indent per level, e.g. a root A with
		/// child B gives "A " then "    B ". Only the exact TextElement type also prints its text,
		/// re-indented after each line break.
		/// </summary>
		private void ShowStructure(string strIndent, StringBuilder oBuilder)
		{
			foreach (Element oElement in this)
			{
				oBuilder.Append(strIndent);
				oBuilder.Append(oElement.Name);
				oBuilder.Append(" ");
				foreach (string strTag in oElement.Parameters.Keys)
				{
					oBuilder.Append(strTag + "=\"" + oElement[strTag] + "\" ");
				}
				oBuilder.Append("\r\n");
				oElement.SubElements.ShowStructure(strIndent + "    ", oBuilder);
				if (oElement.GetType().Equals(typeof(TextElement)))
				{
					oBuilder.Append(strIndent + "    " + (oElement as TextElement).Text.Replace("\r\n", "\r\n" + strIndent + "    "));
					oBuilder.Append("\r\n");
				}
			}
		}
		public string ShowStructure()
		{
			StringBuilder oStrBuilder = new StringBuilder();
			ShowStructure("", oStrBuilder);
			return oStrBuilder.ToString();
		}
		internal void ProcessElements(Hashtable oContext, StringBuilder oOutput)
		{
			foreach (Element oElement in this)
			{
				oElement.Process(oContext, oOutput);
			}
		}
		public string ProcessElements(Hashtable oContext)
		{
			StringBuilder oOutput = new StringBuilder();
			this.ProcessElements(oContext, oOutput);
			return oOutput.ToString();
		}
	}
}
