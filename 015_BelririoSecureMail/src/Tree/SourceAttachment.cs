/*
 * A leaf attachment holding raw bytes that BuildSource writes out unchanged, with no content type,
 * charset or file name and 8-bit encoding reported. Save and Load move those bytes to and from a
 * file. SafeMailHeaderFields rewrites the stored bytes so that only header fields with chosen name
 * prefixes remain before the body.
 */
using System;
using System.IO;
using System.Text;
using Belririo;
using Belririo.Collections;

namespace Belririo.SecureMail.Tree
{
	public class SourceAttachment : Attachment
	{
		public SourceAttachment(byte [] Data) 
		{
			m_aSource = Data;
		}
		public SourceAttachment() { }

		/// <summary>
		/// Setters discard their values, so these properties stay fixed.
		/// </summary>
		public override string ContentType { get { return null; } set { } }
		public override TransferEncodings Encoding { get { return TransferEncodings.Bit8; } set { } }
		public override System.Text.Encoding Charset { get { return null; } set { } }
		public override string FileName { get { return null; } set { } }

		public override byte [] GetAttachmentData() { return m_aSource; }
		public override void SetAttachmentData(byte[] Data) { m_aSource = Data; }

		public override void Save(string FileName)
		{
			if (GetAttachmentData() == null)
				throw new InvalidOperationException("This attachment cannot be saved. The attachment has no content.");

			// File.Create replaces any existing file of that name.
			FileStream stream = File.Create(FileName);
			stream.Write(GetAttachmentData(), 0, GetAttachmentData().Length);
			stream.Close();
		}

		public override void Load(string FileName)
		{
			if (FileName == null)
				throw new NullReferenceException("The name of the file to be loaded as an attachment's body is null.");

			// The whole file is read into one buffer sized from the stream length.
			FileStream stream = File.Open(FileName, FileMode.Open, FileAccess.Read);
			byte [] data = new byte[stream.Length];
			stream.Read(data, 0, (int) stream.Length);
			stream.Close();
			SetAttachmentData(data);
		}
        public override ByteArrayCollection BuildSource(BuildStruct BuildingParameters)
        {
            ByteArrayCollection ret = new ByteArrayCollection();

			ret.Add(m_aSource);

			return ret;
		}

        /// <summary>
        /// Comparison is byte by byte, case-sensitive and by prefix, so "To" also keeps a "Top"
        /// field.
        /// </summary>
        public void SafeMailHeaderFields(params string[] aSafeFieldNames)
		{
			byte[][] NameCharArrays = new byte[aSafeFieldNames.Length][];
			for(int i = 0; i < aSafeFieldNames.Length; ++i)
			{
				NameCharArrays[i] = new byte[aSafeFieldNames[i].Length];
				for(int j = 0; j < NameCharArrays[i].Length; ++j)
				{
					// Each name character is narrowed to a single byte.
					NameCharArrays[i][j] = (byte)aSafeFieldNames[i][j];	// Real symbols supposed
				}
			}
		
			ByteArrayCollection Source = new ByteArrayCollection();

			// States: 2 at a line start, 4 inside a header line, 6 after a CR within a line, 3
			// after a CR at a line start, 5 once the blank line is read; 0 and 1 are reached only
			// from 3 when no LF follows. LastI marks where the current field starts.
			int State = 2, LastI = 0;
			int Pos = 0;
			for (; Pos < m_aSource.Length && State != 5; Pos++)
			{
				switch (State)
				{
					case 0:
						if (m_aSource[Pos] == (byte)'\r')
							State = 1;	// Waiting for \n
						else State = 0;	// In the header
						break;
					case 1:
						if (m_aSource[Pos] == (byte)'\n')
							State = 2;
						else State = 0;
						break;
					case 2:
						switch(m_aSource[Pos])
						{
							// A CR at a line start still checks the field that just ended, so the
							// last header field is judged before the blank line.
							case (byte)'\r': State = 3; goto default;	// Maybe it's the end of the header.
							// A space or tab at a line start continues the previous field, so
							// LastI stays put and folded lines are kept or dropped with their
							// field.
							case 9:	case 32: State = 4; break;	// Continuing from the previous line
							default:
								if (m_aSource[Pos] != (byte)'\r') State = 4;	// In the header
								// The field from LastI up to Pos, continuation lines included, is
								// copied when it begins with any name.
								for(int j = 0; j < NameCharArrays.Length; ++j)
								{
									int match = LastI;
									for(; match < Pos && (match - LastI) < NameCharArrays[j].Length; ++match)
									{
										if(m_aSource[match] != NameCharArrays[j][match - LastI])
										{
											break;
										}
									}
									if(match - LastI == NameCharArrays[j].Length)
									{
										Source.Add(m_aSource, LastI, Pos - LastI);
										break;
									}
								}
								LastI = Pos;
								break;
						}
						break;
					case 3:
						if (m_aSource[Pos] == (byte)'\n')
							State = 5;	// Header read. Leave the cycle.
						else State = 0;
						break;
					case 4:
						if (m_aSource[Pos] == (byte)'\r') State = 6;
						break;
					case 6:
						if (m_aSource[Pos] == (byte)'\n')
							State = 2;	// In next lines
						else State = 4; // In the header anyway
						break;
				}
			}

			// Copy the body, if the state was as expected then check the body start
			if (State == 5)
			{
				// Pos has already moved past the blank line's LF, so Pos - 2 is its CR and the
				// body is copied together with the blank line. For "A: 1\r\n\r\nbody" and the name
				// "A:", bytes 0 to 5 are kept, Pos is 8, and bytes 6 to 11 add "\r\nbody".
				Source.Add(m_aSource, Pos - 2, (m_aSource.Length - Pos) + 2);
			}
			else if(LastI < m_aSource.Length - 1)
			{
				// Without a blank line, the bytes from the last field start to the end are added
				// without a name check.
				Source.Add(m_aSource, LastI, m_aSource.Length - LastI);
			}
			m_aSource = Source.Join();
		}

		public override AttachmentsTreeNodeCollection GetSons() { return new AttachmentsTreeNodeCollection(); }
		public override bool DisconnectSon(AttachmentsTreeNode Son) { return false; }
		public override void DestroySubtree() { }

		protected override bool HasContentType(string ContentType) { return false; }

		public override void SetSons(params AttachmentsTreeNode[] Sons)
		{
			// A null or empty array is accepted and changes nothing.
			if ((Sons != null) && Sons.Length > 0)
				throw new ArgumentException("Cannot assign sons to a node typed as an SourceAttachment!");
		}

		/// <summary>
		/// Starts empty, so a node made with the default constructor builds to an empty entry.
		/// </summary>
		private byte [] m_aSource = new byte[0];
	}
}
