// Stand-in for CodeBase's dBASE expression evaluator (expr4), used for tag keys and tag filters.
// Values are string, double (numbers), long (date-time ticks, -1 when blank) and bool.
// Handles field names, 'text' and "text" literals, numbers, .T./.F., + and - , the comparisons
// = == <> # != < > <= >=, .AND. .OR. .NOT., parentheses, STR(n[,len[,dec]]) and UPPER(s).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CodeBase
{
	internal delegate object Eval4(byte[] aRecord);

	internal class Expr4
	{
		public static Eval4 Parse(string strExpr, TableFile oTable)
		{
			Expr4 oParser = new Expr4(strExpr, oTable);
			Eval4 oRes = oParser.ParseOr();
			oParser.SkipBlanks();
			if(oParser.m_nPos < strExpr.Length)
				throw new FormatException("Unexpected text in expression at " + oParser.m_nPos + ": " + strExpr);
			return oRes;
		}

		/// <summary>Orders two key values of the same kind.</summary>
		public static int Compare(object oA, object oB)
		{
			if(oA is string && oB is string)
				return String.CompareOrdinal((string)oA, (string)oB);
			if(oA is double && oB is double)
				return ((double)oA).CompareTo((double)oB);
			if(oA is long && oB is long)
				return ((long)oA).CompareTo((long)oB);
			if(oA is bool && oB is bool)
				return ((bool)oA).CompareTo((bool)oB);
			return Rank(oA).CompareTo(Rank(oB));
		}

		private static int Rank(object o)
		{
			return (o is bool) ? 0 : (o is double) ? 1 : (o is long) ? 2 : 3;
		}

		/// <summary>STR(): right-aligned in nLen characters, asterisks when it does not fit.</summary>
		public static string Str(double dValue, int nLen, int nDec)
		{
			string strRes = Math.Round(dValue, nDec, MidpointRounding.AwayFromZero).ToString("F" + nDec, CultureInfo.InvariantCulture);
			if(strRes.Length > nLen)
				return new string('*', nLen);
			return strRes.PadLeft(nLen);
		}

		private Expr4(string strExpr, TableFile oTable)
		{
			m_strExpr = strExpr;
			m_oTable = oTable;
		}

		private Eval4 ParseOr()
		{
			Eval4 oLeft = ParseAnd();
			while(Accept(".OR."))
			{
				Eval4 oA = oLeft, oB = ParseAnd();
				oLeft = r => (bool)oA(r) || (bool)oB(r);
			}
			return oLeft;
		}

		private Eval4 ParseAnd()
		{
			Eval4 oLeft = ParseNot();
			while(Accept(".AND."))
			{
				Eval4 oA = oLeft, oB = ParseNot();
				oLeft = r => (bool)oA(r) && (bool)oB(r);
			}
			return oLeft;
		}

		private Eval4 ParseNot()
		{
			if(Accept(".NOT.") || Accept("!"))
			{
				Eval4 oA = ParseNot();
				return r => !(bool)oA(r);
			}
			return ParseCompare();
		}

		private Eval4 ParseCompare()
		{
			Eval4 oA = ParseAdd();
			string[] aOps = {"==", "<>", "!=", "<=", ">=", "=", "#", "<", ">"};
			foreach(string strOp in aOps)
			{
				if(Accept(strOp))
				{
					Eval4 oB = ParseAdd();
					string strO = strOp;
					return r => CompareOp(strO, oA(r), oB(r));
				}
			}
			return oA;
		}

		private static object CompareOp(string strOp, object oA, object oB)
		{
			if(strOp == "=" && oA is string && oB is string)
			{
				// dBASE '=' with SET EXACT OFF: the left text only has to start with the right.
				string strA = (string)oA, strB = (string)oB;
				return strA.Length >= strB.Length && String.CompareOrdinal(strA, 0, strB, 0, strB.Length) == 0;
			}
			int nCmp = Compare(oA, oB);
			switch(strOp)
			{
				case "=":
				case "==": return nCmp == 0;
				case "<>":
				case "#":
				case "!=": return nCmp != 0;
				case "<": return nCmp < 0;
				case ">": return nCmp > 0;
				case "<=": return nCmp <= 0;
				default: return nCmp >= 0;
			}
		}

		private Eval4 ParseAdd()
		{
			Eval4 oLeft = ParsePrimary();
			while(true)
			{
				if(Accept("+"))
				{
					Eval4 oA = oLeft, oB = ParsePrimary();
					oLeft = r =>
					{
						object a = oA(r), b = oB(r);
						if(a is string || b is string)
							return a.ToString() + b.ToString();
						if(a is long)
							return (long)a + (long)(Convert.ToDouble(b) * TimeSpan.TicksPerDay);
						return Convert.ToDouble(a) + Convert.ToDouble(b);
					};
				}
				else if(Accept("-"))
				{
					Eval4 oA = oLeft, oB = ParsePrimary();
					oLeft = r => Convert.ToDouble(oA(r)) - Convert.ToDouble(oB(r));
				}
				else
					return oLeft;
			}
		}

		private Eval4 ParsePrimary()
		{
			SkipBlanks();
			if(m_nPos >= m_strExpr.Length)
				throw new FormatException("Expression ends early: " + m_strExpr);
			char ch = m_strExpr[m_nPos];
			if(Accept("("))
			{
				Eval4 oInner = ParseOr();
				Expect(")");
				return oInner;
			}
			if(Accept(".T."))
				return r => true;
			if(Accept(".F."))
				return r => false;
			if(ch == '\'' || ch == '"')
			{
				int nEnd = m_strExpr.IndexOf(ch, m_nPos + 1);
				if(nEnd < 0)
					throw new FormatException("Unclosed text in expression: " + m_strExpr);
				string strText = m_strExpr.Substring(m_nPos + 1, nEnd - m_nPos - 1);
				m_nPos = nEnd + 1;
				return r => strText;
			}
			if(Char.IsDigit(ch) || ch == '.')
			{
				int nStart = m_nPos;
				while(m_nPos < m_strExpr.Length && (Char.IsDigit(m_strExpr[m_nPos]) || m_strExpr[m_nPos] == '.'))
					m_nPos++;
				double dValue = Double.Parse(m_strExpr.Substring(nStart, m_nPos - nStart), CultureInfo.InvariantCulture);
				return r => dValue;
			}
			if(Char.IsLetter(ch) || ch == '_')
			{
				int nStart = m_nPos;
				while(m_nPos < m_strExpr.Length && (Char.IsLetterOrDigit(m_strExpr[m_nPos]) || m_strExpr[m_nPos] == '_'))
					m_nPos++;
				string strName = m_strExpr.Substring(nStart, m_nPos - nStart).ToUpperInvariant();
				if(Accept("("))
					return ParseFunction(strName);
				int nField = m_oTable.FieldIndex(strName);
				if(nField < 0)
					throw new FormatException("Unknown field " + strName + " in expression: " + m_strExpr);
				FieldDef oField = m_oTable.m_aFields[nField];
				return r => oField.KeyValue(r);
			}
			throw new FormatException("Unexpected character in expression: " + m_strExpr);
		}

		private Eval4 ParseFunction(string strName)
		{
			List<Eval4> aArgs = new List<Eval4>();
			if(!Accept(")"))
			{
				do
					aArgs.Add(ParseOr());
				while(Accept(","));
				Expect(")");
			}
			if(strName == "STR" && aArgs.Count >= 1 && aArgs.Count <= 3)
			{
				Eval4 oValue = aArgs[0];
				Eval4 oLen = aArgs.Count > 1 ? aArgs[1] : (r => 10.0);
				Eval4 oDec = aArgs.Count > 2 ? aArgs[2] : (r => 0.0);
				return r => Str(Convert.ToDouble(oValue(r)), (int)Convert.ToDouble(oLen(r)), (int)Convert.ToDouble(oDec(r)));
			}
			if(strName == "UPPER" && aArgs.Count == 1)
			{
				Eval4 oValue = aArgs[0];
				return r => ((string)oValue(r)).ToUpperInvariant();
			}
			// Any other function throws here, unlike CodeBase, which also evaluates functions such
			// as SUBSTR and DTOS.
			throw new FormatException("Unsupported function " + strName + " in expression: " + m_strExpr);
		}

		private void SkipBlanks()
		{
			while(m_nPos < m_strExpr.Length && Char.IsWhiteSpace(m_strExpr[m_nPos]))
				m_nPos++;
		}

		private bool Accept(string strToken)
		{
			SkipBlanks();
			if(String.Compare(m_strExpr, m_nPos, strToken, 0, strToken.Length, StringComparison.OrdinalIgnoreCase) == 0
				&& m_nPos + strToken.Length <= m_strExpr.Length)
			{
				// "!" must not swallow the first character of "!=".
				if(strToken == "!" && m_nPos + 1 < m_strExpr.Length && m_strExpr[m_nPos + 1] == '=')
					return false;
				m_nPos += strToken.Length;
				return true;
			}
			return false;
		}

		private void Expect(string strToken)
		{
			if(!Accept(strToken))
				throw new FormatException("'" + strToken + "' expected in expression: " + m_strExpr);
		}

		private string m_strExpr;
		private int m_nPos;
		private TableFile m_oTable;
	}
}
