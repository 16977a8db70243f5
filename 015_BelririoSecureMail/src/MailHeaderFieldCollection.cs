/*
 * Holds header fields in order in an ArrayList limited to MailHeaderField, with case-insensitive
 * lookup and removal by name. ParseHeader splits a raw part at the first CRLF CRLF, joins folded
 * lines and parses each logical line into a field.
 */
using System;
using System.Collections;

namespace Belririo.SecureMail
{
  public class MailHeaderFieldCollection : ArrayList
  {
    public MailHeaderFieldCollection()
    {
    }

    public new MailHeaderField this[int Index]
    {
      set
      {
        base[Index] = value;
      }
      get
      {
        return base[Index] as MailHeaderField;
      }
    }

    /// <summary>
    /// A null field is ignored and returns 0, the same value as the index of a first element.
    /// </summary>
    public int Add(MailHeaderField Field)
    {
      if(Field == null)
        return 0;

      return base.Add(Field);
    }

    /// <summary>
    /// This hides only the typed call; code calling through an ArrayList or IList reference still
    /// reaches the base Add.
    /// </summary>
    public new int Add(object Field)
    {
      throw new InvalidOperationException("Calling the method MailHeaderField.Add(object) is illegal. Use MailHeaderField.Add(MailHeaderField).");
    }

    public MailHeaderField Find(string Name, int StartIndex)
    {
      string LowercaseName = Name.ToLower();
      for(int Index = StartIndex; Index < Count; Index++)
        if(this[Index].Name.ToLower().Equals(LowercaseName))
          return this[Index];
      return null;
    }

    public MailHeaderField Find(string Name)
    {
      return Find(Name, 0);
    }

    public int Remove(string FieldName)
    {
      FieldName = FieldName.ToLower();
      int RemovedCount = 0;
      // Iterating backwards means RemoveAt never shifts an index that has not been checked yet.
      for(int NextIndex = Count; NextIndex-- > 0; )
        if(this[NextIndex].Name.ToLower().Equals(FieldName))
        {
          RemovedCount++;
          RemoveAt(NextIndex);
        }
      return RemovedCount;
    }

    public int RemoveStartsWith(string FieldName)
    {
      FieldName = FieldName.ToLower();
      int RemovedCount = 0;
      for(int NextIndex = Count; NextIndex-- > 0; )
        if(this[NextIndex].Name.ToLower().StartsWith(FieldName))
        {
          RemovedCount++;
          RemoveAt(NextIndex);
        }
      return RemovedCount;
    }

    public static MailHeaderFieldCollection ParseHeader(Tree.MailPart PartToParse)
    {
      int BodyStart = 0;
      return ParseHeader(PartToParse, ref BodyStart);
    }

    public static MailHeaderFieldCollection ParseHeader(Tree.MailPart PartToParse, ref int BodyStart)
    {
      byte[] EmptyLine = new byte[] {13, 10, 13, 10};
      int HeaderEnd = PartToParse.IndexOf(EmptyLine);

      MailHeaderFieldCollection Fields = new MailHeaderFieldCollection();

      // With no blank line, the whole part is treated as header. For "A: 1\r\n\r\nbody", HeaderEnd
      // is 4 and BodyStart is 8.
      if(HeaderEnd < 0)
        BodyStart = HeaderEnd = PartToParse.Length;
      else
        BodyStart = HeaderEnd + EmptyLine.Length;

      byte[] NewLine = new byte[] {13, 10};
      int NextPoint = -1, LineStart = 0;

      while((NextPoint = PartToParse.IndexOf(NewLine, NextPoint + 1)) != -1 && NextPoint <= HeaderEnd)
      {
        // A line starting with a tab or a space continues the previous field.
        if((PartToParse.Length > NextPoint + NewLine.Length) &&
          ((PartToParse[NextPoint + NewLine.Length] == 9) ||
          (PartToParse[NextPoint + NewLine.Length] == 32)) )
          continue;

        // An unfolded line end closes the field that began at LineStart, including any
        // continuation lines; empty lines are skipped.
        if(LineStart < NextPoint)
          Fields.Add(MailHeaderField.Parse(PartToParse.Subpart(LineStart, NextPoint - 1)));

        LineStart = NextPoint + NewLine.Length;
      }

      return Fields;
    }
  }
}
