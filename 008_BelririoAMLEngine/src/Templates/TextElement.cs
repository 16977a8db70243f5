using System.Text;
using System.Collections;

namespace Belririo.AML.Engine.Templates
{
	/// <summary>
	/// This element consists only of Text
	/// </summary>
	public class TextElement : Element
	{
		#region Fields
		private string m_strText="";
		#endregion Fields

		#region Constructor
		/// <summary>
		/// Protected to avoid unnecessary instanciations.
		/// </summary>
		/// <param name="strText">Text value for this element</param>
		protected TextElement(string strText)
		{
			m_strText = strText;
		}

		/// <summary>
		/// This is only way to create new TextElement outside of this class. So,
		/// I can return null, if text is empty. This will prevent to parse empty text.
		/// </summary>
		/// <param name="strText">text for TextElement</param>
		/// <returns>Element or null, if text is empty</returns>
		public static Element BuildTextElement(string strText)
		{
			// Null and empty text both yield null instead of an element, so the parser never
			// stores an empty text block; callers adding the result must tolerate a null entry.
			if ( strText==null || strText.Length==0)
				return null;
			return new TextElement(strText);
		}
		#endregion Constructor

		#region Methods
		/// <summary>
		/// Overrided method of Element
		/// </summary>
		/// <param name="oContext"></param>
		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			// Text is written verbatim with no transformation; the context is not read.
			oOutput.Append( m_strText );
		}
		#endregion Methods

		#region Properties
		public string Text
		{
			get { return m_strText; }
		}
		/// <summary>
		/// Overrided from the base class. Returns 'Text'
		/// </summary>
		public override string Name
		{
			// Template.Reparse compares this name to "Text" to detect an empty template, so
			// changing it breaks IsEmpty.
			get { return "Text"; }
		}
		#endregion Properties
	}
}
