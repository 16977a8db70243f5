/*
 * Static helpers for blank-string checks, the local UTC offset in whole hours, creating a file's
 * parent folder, detecting characters above 0xFF, and a character-by-character email check. The
 * static constructor fills four 256-entry character tables once, before any member runs.
 * ValidateEmail walks the address through a small state machine that looks up each character in
 * those tables, so it rejects any character above 0xFF before indexing them.
 */
using System;
using System.Collections;
using System.IO;

namespace Belririo {
	/// <summary>
	/// Common helper functions.
	/// </summary>
	public class Tools {

		#region Emial validation defines

		private static bool[] EMAIL_ATOM_CHARS;
		private static bool[] LETERS;
		private static bool[] LETERS_DIGITS;
		private static bool[] SUBDOMAIN_CHARS;

		private enum EmailValidationStates {
			BEGIN,
			ATOM,
			LOCAL_PERIOD,
			EXPECTING_SUBDOMAIN,
			SUBDOMAIN,
			HYPHEN
		}
		#endregion		

		#region Constructors

		static Tools() {
			EMAIL_ATOM_CHARS = new bool[256];
			LETERS = new bool[256];
			LETERS_DIGITS = new bool[256];
			SUBDOMAIN_CHARS = new bool[256];
			// The upper bound is exclusive, so 125 is the last code marked. The excluded codes
			// stay false and cannot appear in a local-part atom.
			for (int i = 33; i < 126; i++) {
				if (i != 40 && i != 41 && i != 60 && i != 62 && i != 64 && i != 44 &&
					i != 59 && i != 58 && i != 92 && i != 47 && i != 34 && i != 46 &&
					i != 91 && i != 93) {
					EMAIL_ATOM_CHARS[i] = true;
				}
			}
			for (int i = 65; i <= 90; i++) {
				LETERS[i] = true;
				LETERS_DIGITS[i] = true;
				SUBDOMAIN_CHARS[i] = true;
			}

			for (int i = 97; i <= 122; i++) {
				LETERS[i] = true;
				SUBDOMAIN_CHARS[i] = true;
				LETERS_DIGITS[i] = true;
			}
			for (int i = 48; i <= 57; i++) {
				LETERS_DIGITS[i] = true;
				SUBDOMAIN_CHARS[i] = true;
			}
			SUBDOMAIN_CHARS['-'] = true;
		}
		#endregion

		private Tools() {
		}


		/// <summary>
		/// Check if string is null reference, or has zero length or contain only whitespace.
		/// </summary>
		/// <param name="strString"></param>
		/// <returns></returns>
		public static bool IsEmpty(string strString) {
			// Trim removes whitespace, so "  " counts as empty. Convert's CSV parsers rely on this
			// to return an empty array for such input.
			return strString == null || strString.Length == 0 || strString.Trim().Length == 0;
		}

		/// <summary>
		/// Gets the difference in hours between the local time and the current time.
		/// </summary>
		/// <returns>Time shift in hours.</returns>
		public static int GetLocalTimeShift() {
			DateTime now = DateTime.UtcNow;
			// The cast truncates toward zero, so a +5:30 zone yields 5 and a -3:30 zone yields -3.
			return (int) (now.ToLocalTime() - now).TotalHours;
		}

		/// <summary>
		/// Creates directories from file full path, to be possible to write the file.
		/// </summary>
		/// <param name="strFileName"></param>
		public static void CreatePathToFile(string strFileName) {
			// GetFullPath first resolves a relative name against the current directory, and
			// CreateDirectory then builds every missing level.
			string dir = Path.GetDirectoryName(Path.GetFullPath(strFileName));
			if (!Directory.Exists(dir)) {
				Directory.CreateDirectory(dir);
			}
		}

		/// <summary>
		/// Checks is string contain any Unicode character.
		/// </summary>
		/// <param name="strTestedString"></param>
		/// <returns></returns>
		public static bool IsUnicode(string strTestedString) {
		    int len = strTestedString.Length;
			while (len-- > 0) {
				// Characters up to 0xFF count as not Unicode, which is the range String2ByteArray
				// keeps without loss. A null argument throws here.
				if (strTestedString[len] > 0xff) {
					return true;
				}
			}
			return false;
		}

		#region Validation

		/// <summary>
		/// Simple RFC822 validation of email.
		/// </summary>
		/// <param name="strEmail"></param>
		/// <returns></returns>
		public static bool ValidateEmail(string strEmail) {
			EmailValidationStates state = EmailValidationStates.BEGIN;
			int len = strEmail.Length;
			// This starts at 1 because the first label after '@' has no dot before it. Each domain
			// '.' adds one.
			int subdomains = 1;
			ArrayList dots = new ArrayList();
			char c;
			bool possible_ip = false;

			for (int index = 0;index < len;index++) {
				c = strEmail[index];
				if (c > 0xff) {
					return false;
				}

				switch (state) {
					case EmailValidationStates.BEGIN: {
							// The tables hold 256 entries, so a char above 0xFF is rejected
							// before the lookup.
							if (EMAIL_ATOM_CHARS[c]) {
								state = EmailValidationStates.ATOM;
							} else {
								return false;
							}
							break;
						}
					case EmailValidationStates.ATOM: {
							if (c == '@') {
								state = EmailValidationStates.EXPECTING_SUBDOMAIN;
							} else if (c == '.') {
								state = EmailValidationStates.LOCAL_PERIOD;
							} else if (!EMAIL_ATOM_CHARS[c]) {
								return false;
							}
							break;
						}
					case EmailValidationStates.LOCAL_PERIOD: {
							if (EMAIL_ATOM_CHARS[c]) {
								state = EmailValidationStates.ATOM;
							} else {
								return false;
							}
							break;
						}
					case EmailValidationStates.EXPECTING_SUBDOMAIN: {
							if (LETERS[c]) {
								state = EmailValidationStates.SUBDOMAIN;
							} else if (LETERS_DIGITS[c]) {
								state = EmailValidationStates.SUBDOMAIN;
								possible_ip = true;
								// A label that starts with a digit may be an IPv4 octet, so its
								// start index is kept for parsing after the loop.
								dots.Add(index);
							} else {
								return false;
							}
							break;
						}
					case EmailValidationStates.SUBDOMAIN: {
							if (c == '.') {
								subdomains++;
								state = EmailValidationStates.EXPECTING_SUBDOMAIN;
							} else if (c == '-') {
								state = EmailValidationStates.HYPHEN;
							} else if (!LETERS_DIGITS[c]) {
								return false;
							}
							break;
						}
					case EmailValidationStates.HYPHEN: {
							// A run of hyphens stays in this state, but the address cannot end on
							// one, because only SUBDOMAIN is accepted below.
							if (LETERS_DIGITS[c]) {
								state = EmailValidationStates.SUBDOMAIN;
							} else if (c != '-') {
								return false;
							}
							break;
						}
				}
			}
			if ((!possible_ip || dots.Count != subdomains) && state == EmailValidationStates.SUBDOMAIN && subdomains >= 2) {
				return true;
			}

			if (possible_ip && dots.Count == 4) {
				try {
					for (int i = 0;i < 4;i++) {
						int nStart = (int) dots[i];
						int nEnd = i < 3 ? (int) dots[i + 1] - 1 : len;
						int ip = int.Parse(strEmail.Substring(nStart, nEnd - nStart));
						if (ip < 0 || ip > 255) {
							return false;
						}
					}
					return true;
				} catch {
				}
			}
			return false;
		}
		#endregion

	}
}
