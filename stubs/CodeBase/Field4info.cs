// Stand-in for CodeBase's Field4info and Tag4info classes: the field list and the tag (index)
// list handed to Data4.create.
using System;
using System.Collections.Generic;

namespace CodeBase
{
	public class Field4info
	{
		public Field4info(ref Code4 oCode)
		{
			m_oCode = oCode;
		}

		/// <summary>Adds a field: name (stored in upper case), type, width, decimals.</summary>
		public int add(string strName, char chType, int nLen, int nDec)
		{
			m_aFields.Add(new FieldDef(strName.ToUpperInvariant(), Char.ToUpperInvariant(chType), nLen, nDec));
			return 0;
		}

		internal List<FieldDef> m_aFields = new List<FieldDef>();
		private Code4 m_oCode;
	}

	public class Tag4info
	{
		public Tag4info(Code4 oCode)
		{
			m_oCode = oCode;
		}

		/// <summary>
		/// Adds a tag: name, key expression, filter expression ("" for none) and the unique mode
		/// (0 duplicates allowed, r4unique, r4uniqueContinue or e4unique).
		/// </summary>
		public int add(string strName, string strExpression, string strFilter, short nUnique)
		{
			m_aTags.Add(new TagDef(strName, strExpression, strFilter, nUnique));
			return 0;
		}

		internal List<TagDef> m_aTags = new List<TagDef>();
		private Code4 m_oCode;
	}
}
