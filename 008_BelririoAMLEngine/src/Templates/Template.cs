using System;
using System.IO;
using System.Xml.XPath;
using System.Security;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using Belririo.IO;
using Belririo.Logger;

namespace Belririo.AML.Engine.Templates
{
	/// <summary>
	/// Represents AML template. The template can be parsed and rendered.
	/// </summary>
	public class Template : Cached
	{
		#region Private fields
		/// <summary>
		/// name of the file that contains the template
		/// </summary>
		private string					m_strFileName="";
		/// <summary>
		/// lock. Avoid conflicts while reparsing
		/// </summary>
		private ReaderWriterLock		m_oLock = new ReaderWriterLock();
		/// <summary>
		/// the root element for tree of elements
		/// </summary>
		private ElementCollection		m_oElements=new ElementCollection(new Element[0]);
		/// <summary>
		/// if not null - shows, which xml element should be parsed
		/// </summary>
		private string m_strXMLElement=null;
		/// <summary>
		/// governeed property for the property IsEmpty
		/// </summary>
		private bool m_bIsEmpty=false;
		#endregion Private fields

		#region Static code.
		/// <summary>
		/// Start tag for AML element.
		/// </summary>		
		private static string START_TAG = "=AML=";
		/// <summary>
		/// End tag for AML element.
		/// </summary>
		private static string END_TAG = "==";
		/// <summary>
		/// The cache table key includes the tag markers, so templates using other markers would
		/// fall into a separate table.
		/// </summary>
		private static string CACHE_TABLE_ID = "Templates(" + START_TAG + "?" + END_TAG + ")";
		/// <summary>
		/// Four alternatives: comment open, comment close, element start, element end; the group
		/// order does not matter since each is matched by its value.
		/// </summary>
		private static string REGULAR_EXP = "(<\\!--)|(-->)|(" + START_TAG + ")|(" + END_TAG + ")";
		private static string m_strTemplatesFolder;
		private static Regex ParsingReg;
		#endregion Static code.

		#region Contructors
		/// <summary>
		/// Parsing runs before caching, so a template whose parse throws is never added to the
		/// cache.
		/// </summary>
		private Template ( ref string strFileName, string strXMLName )
		{
			m_strFileName = strFileName;
			m_strXMLElement = strXMLName;
			Reparse();
			AddToCache();
		}
		#endregion Contructors

		#region Static Methods
		/// <summary>
		/// returns the template, which points out to specified file.
		/// </summary>
		/// <param name="strFileName">
		/// the path to the template. if the path specified is relative, the templates
		/// folder will be added.
		/// </param>
		/// <returns></returns>
		public static Template GetTemplate ( string strFileName)
		{
			return GetTemplate(strFileName, (string)null);
		}
		/// <summary>
		/// Returns the template with ability to known that this method doesnot require 
		/// logging or not (if false - logging is disabled).
		/// </summary>
		/// <param name="strFileName">The template file name</param>
		/// <param name="bLogException">
		/// false to disable logging exceptions of the template.If false, logging just will not 
		/// be executed. It is useful when you need to determine - it is right template or wrong.
		/// </param>
		/// <returns>The template, or null, is the template cannot be parsed.</returns>
		public static Template GetTemplate ( string strFileName, bool bLogException)
		{
			return GetTemplate(strFileName, bLogException, null);
		}
		/// <summary>
		/// returns the template, which points out to specified file and the specified xml element, if
		/// the file is XML file.
		/// </summary>
		/// <param name="strFileName">
		/// the path to the template. if the path specified is relative, the templates
		/// folder will be added.
		/// </param>
		/// <param name="strXMLName">
		/// only if the template represents XML file, this template will be used for parsing
		/// of the specified xml element. Otherwise, this parameter will be ignored.
		/// </param>
		/// <returns></returns>
		public static Template GetTemplate( string strFileName, string strXMLName)
		{
			return GetTemplate( strFileName, true, strXMLName);
		}
		/// <summary>
		/// returns the template, if it can be correctly parsed. Template should point out
		/// to existed file.
		/// </summary>
		/// <param name="strFileName">
		/// the path to the template. if the path specified is relative, the templates
		/// folder will be added.
		/// </param>
		/// <param name="strXMLName">
		/// only if the template represents XML file, this template will be used for parsing
		/// of the specified xml element. Otherwise, this parameter will be ignored.
		/// </param>
		/// <param name="bLogException">
		/// false to disable logging exceptions of the template.If false, logging just will not 
		/// be executed. It is useful when you need to determine - it is right template or wrong.
		/// </param>
		/// <returns>Template with the specified name, xml element name</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static Template GetTemplate ( string strFileName, bool bLogException, string strXMLName)
		{
			// Normalizing first makes relative and absolute spellings of one file share a cache
			// entry, and rejects paths outside the templates folder.
			strFileName = NormalizePath (strFileName);
			// Null and empty XML names map to "", so both find the same cache key.
			if (Tools.IsEmpty(strXMLName))
				strXMLName="";
			// Key format "path::xmlname", e.g. "C:\app\EmailTemplates\a.txt::" for a plain file.
			Template oTemplate = (Template) FindInCache(CACHE_TABLE_ID, strFileName+"::"+strXMLName);
			if (oTemplate==null)
				try
				{
					// GetTemplate is synchronized, so two callers cannot both build and cache the
					// same template.
					oTemplate = new Template(ref strFileName, strXMLName);
				}
				catch(Exception e)
				{
					if (bLogException)
					{
						Belririo.Logger.Logger.LogMessage(LogLevel.ERROR, "Templates: The exception thrown through the template parsing. The template with path " +
							strFileName + " cannot be parsed.");
						Belririo.Logger.Logger.LogMessage(LogLevel.DEBUG, "Templates: " + e.Message+"\n"+e.StackTrace);
					}
					// Any failure, including the path check, returns null instead of throwing.
					oTemplate=null;
				}
			
			return oTemplate;
		}
		#endregion Static Method

		#region Methods
		/// <summary>
		/// Read the template and parses it. This method can be used for reparsing already
		/// existed template.
		/// </summary>
		public void Reparse ()
		{
			// A timeout of -1 waits indefinitely for the writer lock.
			m_oLock.AcquireWriterLock(-1);
			try
			{
				string strText;
				if (!Tools.IsEmpty(m_strXMLElement))
				{
					XPathDocument oDoc = new XPathDocument(m_strFileName);
					// The element name is inserted into the XPath expression as is, so a name
					// containing a double quote breaks the query.
					XPathNodeIterator oNav = oDoc.CreateNavigator().Select("/root/data[@name=\""+m_strXMLElement+"\"]/value");
					if ( oNav.MoveNext())
					{
						strText = (string) oNav.Current.Value;
					}
					else
					{
						// A missing XML entry does not throw; this text is parsed and cached as
						// the template.
						strText = "System error: "+m_strXMLElement+". Contact support.";
					}
				}
				else
				{
					StreamReader oStreamReader = File.OpenText( m_strFileName );
					strText = oStreamReader.ReadToEnd();
					oStreamReader.Close();
				}
				System.Text.RegularExpressions.Match oMatch = null;
				ParseStatus eStatus = ParseStatus.None;
				int nIndexOfBlock=0;
				// Parsing starts with no match, no status and offset 0; all three are advanced in
				// place through the recursion.
				m_oElements = Parse( strText, ref oMatch, null, ref eStatus, ref nIndexOfBlock);
			}
			finally
			{
				m_oLock.ReleaseWriterLock();
			}
			// This check runs after the lock is released; e.g. a single text element whose text is
			// blank counts as empty.
			m_bIsEmpty = m_oElements==null || m_oElements.Count==0 ||
				m_oElements.Count==1 && m_oElements[0].Name.Equals("Text") && Tools.IsEmpty((m_oElements[0] as TextElement).Text);
		}
		/// <summary>
		/// Recursive method, returns tree of parsed AML elements.
		/// </summary>
		/// <param name="strInput">the string that can contains AML elements</param>
		/// <param name="oLastMatch">the last match, which can be updated.</param>
		/// <param name="strEndingElement">The</param>
		/// <param name="oStatus">The current parsing state (if it is in some block)</param>
		private ElementCollection Parse ( string strInput, ref Match oLastMatch, string strEndingElement, 
			ref ParseStatus oStatus, ref int nStartIndexOfBlock)
		{
			ElementCollection lstRootElements = new ElementCollection(new Element[0]);
			StringBuilder sbElementText = new StringBuilder();
			
			// oLastMatch is the match, that was already parsed. We trying to get next match,
			// because of that.
			oLastMatch = oLastMatch==null ? ParsingReg.Match(strInput) : oLastMatch.NextMatch();
			// Each pass handles one marker; the text between the previous marker and this one is
			// copied first unless inside a plain comment.
			while (oLastMatch!=null && oLastMatch.Success)
			{
				// Text inside a comment is dropped, except when that comment sits within an
				// element.
				if ( (oStatus & ParseStatus.InComment)==0 || (oStatus & ParseStatus.InElement)!=0)
				{
					sbElementText.Append(strInput.Substring(nStartIndexOfBlock,oLastMatch.Index-nStartIndexOfBlock));
					// Last index: starts from the word start pos, end in word end pos
					// This way, we can handle the input like <AML>
				}
				// Last block ended in: [----][AML]
				nStartIndexOfBlock = oLastMatch.Index + oLastMatch.Length;
				// New block started in [AML]
				if (oLastMatch.Value.Equals("<!--"))
				{
					// The part of AML element
					if ( (oStatus & ParseStatus.InElement)!=0)
					{
						sbElementText.Append(oLastMatch.Value);
					}
					else if ( (oStatus & ParseStatus.InComment)==0)
					{
						// Comment markers inside an element are kept as element text instead of
						// opening a comment.
						oStatus = oStatus | ParseStatus.InComment;
					}
				}
				else if (oLastMatch.Value.Equals("-->"))
				{
					if ( (oStatus & ParseStatus.InElement)!=0 || (oStatus & ParseStatus.InComment)==0)
					{
						// the part of element
						sbElementText.Append(oLastMatch.Value);
					}
					else
					{
						// normal
						oStatus = (ParseStatus) (((int)oStatus) - ((int)ParseStatus.InComment) );
					}
				}
				else if (oLastMatch.Value.Equals(START_TAG))
				{
					if ( (oStatus & ParseStatus.InElement)!=0)
					{
						sbElementText.Append(oLastMatch.Value);
					}
					else
					{
						oStatus = oStatus | ParseStatus.InElement;
						// Text gathered before the element start closes as its own element; a null
						// result for empty text is added as is.
						lstRootElements.Add(TextElement.BuildTextElement(sbElementText.ToString()));
						sbElementText = new StringBuilder();
					}
				}
				else if (oLastMatch.Value.Equals(END_TAG))
				{
					if ( (oStatus & ParseStatus.InElement)==0)
					{
						if ( (oStatus & ParseStatus.InComment)==0)
							sbElementText.Append(oLastMatch.Value);
					}
					else 
					{
						string strElementText = sbElementText.ToString().Trim();
						// The trimmed element text is indexed without a length check, so an empty
						// tag such as "=AML===" throws here, and GetTemplate then returns null.
						bool bAloneTag = (strElementText[strElementText.Length-1]=='/');
						bool bEndingTag = (strElementText[0]=='/');
						// the line below just removes ParseStatus.InElement from the parse status.
						oStatus = (ParseStatus) (((int)oStatus) - ((int)ParseStatus.InElement) );
						if (bEndingTag && bAloneTag != false)
						{
							sbElementText.Append(" Invalid AML Element (Alone+Ending) ");
						}
						else if (bAloneTag)
						{
							// It is AML element, alone, without blocks.
							lstRootElements.Add( Element.BuildElement( this, strElementText.Remove(strElementText.Length-1,1) ) );
							sbElementText = new StringBuilder();
						}
						else if (bEndingTag)
						{
							// It is the last element in block
							if (!Tools.IsEmpty(strEndingElement) && strElementText.StartsWith(strEndingElement))
							{
								// The matching end tag ends this nested call; oLastMatch stays on
								// it so the caller resumes after it.
								break;
							}
							else
							{
								// The pair expected!!!
								sbElementText = new StringBuilder();
								sbElementText.Append(" Invalid AML Element (not paired ending tag) ");
							}
						}
						else
						{
							// The start tag expected!
							if (strElementText.IndexOf(' ') > 0)
								strElementText.Substring(0, strElementText.IndexOf(' '));
							Element oElement = Element.BuildElement( this, strElementText );
							if (oElement==null)
							{
								// The element format is invalid
								sbElementText.Append(" Invalid AML Element (Format) ");
							}
							else
							{
								// Verified element.
								oElement.SubElements.Add( Parse(strInput, ref oLastMatch, "/"+oElement.Name, ref oStatus, ref nStartIndexOfBlock ) );
								lstRootElements.Add(oElement);
								sbElementText = new StringBuilder();
							}
						}
					}
				}
				//Find next
				oLastMatch = oLastMatch.NextMatch();
			}
			// If the block was not ended...
			if ( oLastMatch==null || !oLastMatch.Success)
			{
				if (nStartIndexOfBlock < strInput.Length)
				{
					// Adding remaining text into the last simple text block
					sbElementText.Append(strInput.Substring(nStartIndexOfBlock, strInput.Length-nStartIndexOfBlock));
					nStartIndexOfBlock = strInput.Length;
					// if it is sub block element: (EvenElement)-->[text]<--(/EvenElement)
					// Warning!!!
					if (!Tools.IsEmpty(strEndingElement))
					{
						// A block with no end tag is kept, but the rendered text carries this
						// warning.
						sbElementText.Append( " Warning: The ending element '"+strEndingElement+"' didnot find");
					}
					lstRootElements.Add(TextElement.BuildTextElement(sbElementText.ToString() ) );
				}
			}
			return lstRootElements;
		}
		/// <summary>
		/// method without parameters. The detail method is Show().
		/// it is supposed to be used for debugging only.
		/// </summary>
		public string ShowStructure ()
		{
			return m_oElements.ShowStructure();
		}

		/// <summary>
		/// call to transform the template.
		/// all data stores in the oContext. The output
		/// is oOutput
		/// </summary>
		/// <param name="oContext">input: context</param>
		/// <param name="oOutput">output: tranformed template</param>
		public void Process( Hashtable oContext, StringBuilder oOutput)
		{
			// A composition time is supplied when the caller did not set one, and it is stored in
			// the caller's table.
			if (oContext["CompositionDateTime"] == null)
				oContext["CompositionDateTime"] = DateTime.Now;
			m_oElements.ProcessElements(oContext, oOutput);
		}
		/// <summary>
		/// This version of process function returns the string, since .net2.0 this version looks better.
		/// </summary>
		/// <param name="oContext"></param>
		/// <returns></returns>
		public string Process( Hashtable oContext)
		{
			if (oContext["CompositionDateTime"] == null)
				oContext["CompositionDateTime"] = DateTime.Now;
			return m_oElements.ProcessElements(oContext);
		}
		#endregion Methods

		#region Properties
		public static string TemplateFolder
		{
			get { return m_strTemplatesFolder; }
		}
		public bool IsEmpty
		{
			get { return m_bIsEmpty; }
		}
		/// <summary>
		/// the property returns current path to the template. This is absolute path
		/// (The path, which includes the template folder)
		/// </summary>
		public string FileName
		{
			get { return m_strFileName; }
		}
		#endregion Properties
		
		#region private methods
		/// <summary>
		/// Method verifies the filename and return it's full name.
		/// The filename cannot be outside of templates folder,
		/// or security exception will be thrown
		/// </summary>
		private static string NormalizePath (string strFileName)
		{
			// The combined path is resolved with GetFullPath before the check, so ".." segments
			// cannot leave the folder unnoticed.
			string strNewFileName = Path.GetFullPath (Path.Combine (m_strTemplatesFolder, strFileName));
			// full name does not correspond to relative name, 
			// possibly an attempt to access a restricted resource
			if (!strNewFileName.StartsWith (m_strTemplatesFolder + Path.DirectorySeparatorChar))
				throw new SecurityException ("Template: Possible attack!! The requested template points out from the templates folder! The template folder: "+
					m_strTemplatesFolder+", the requested template: "+strFileName+", location of the template: "+strNewFileName);
			// All checked, succesfully
			return strNewFileName;
		}
		#endregion private methods

		#region Overrrided Cached members
		protected override string ItemID
		{
			// The element is unique, even if the the name of template is similar to templates in 
			// another tables, parsed from XML.
			get { return m_strFileName+"::"+m_strXMLElement; }
		}
		protected override string TableID
		{
			get { return CACHE_TABLE_ID; }
		}
		#endregion Overrrided Cached members

		#region Init methods
		static Template()
		{
			// Templates live in an EmailTemplates folder under the application base directory.
			m_strTemplatesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EmailTemplates");
			ParsingReg = new Regex(REGULAR_EXP, RegexOptions.Compiled);
		}
		#endregion Init methods

		#region Nested types
		/// <summary>
		/// The current parsing state.
		/// </summary>
		[Flags]
		private enum ParseStatus : int
		{
			/// <summary>
			/// These are bit flags; a status can be InComment and InElement at once, value 3.
			/// </summary>
			None = 0,
			InComment = 1,
			InElement = 2,
		}
		#endregion Nested types
	}
}
