/*
 * Stores and reads the mailing-list engine's data in a set of .DBF tables through the CodeBase
 * library, and turns each row into a Hashtable keyed by field name. The constructor creates every
 * missing table file with its fields and index tags. Most public methods then open the table they
 * need through the per-thread Code4 handle from the CodeBase property, seek or walk a tag, read or
 * write, and close the table before returning. Row hashes come from ReadRecord and pass through a
 * Transform method, which turns one-character codes into bools and enums and turns memo bytes into
 * UTF-8 strings. New member, list, message and grouping IDs come from the Autoincrement.DBF
 * counter table. The Member, List and MemberListSettings tables each keep a template row (ID 0 or
 * Member 0) whose values are copied into new rows.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;

using Belririo.Security;
using Belririo.IO;
using Belririo.POP3.Client;

namespace Belririo.AML.Engine
{
	/// <summary>
	/// Created for working with database on low level
	/// </summary>
	internal class Database: IDisposable
	{
		/// <summary>
		/// Create new instance of database handler.
		/// Connects to database only first time called in thread(or after error)
		/// </summary>
		/// <param name="strDBDirectory">Directory that contains database</param>
		public Database(String strDBDirectory)
		{
			//parse connection string parameters
			InitDatabase(strDBDirectory);
		}

		/// <summary>
		/// Parse database open parameters.
		/// </summary>
		/// <param name="strParams">string parameters</param>
		private void InitDatabase(String strParams)
		{
			// GetFullPath makes the directory absolute before it is prefixed to every table name
			// below, and SetCurrentDirectory changes the working directory of the whole process.
			// TableNames is then rewritten in place to full paths, so this method must run only
			// once per instance; the constructor is its only caller.
			m_strDirectory = Path.GetFullPath(strParams);
			Directory.SetCurrentDirectory(m_strDirectory);

			//add full paths to database file names
			for(int i=0; i< TableNames.Length; i++)
				TableNames[i] = m_strDirectory + Path.DirectorySeparatorChar + TableNames[i];

			//First creating Members table
            CodeBase.Data4 oMemberTable = new CodeBase.Data4();
            // One Code4 handle for this thread is fetched once and passed by ref to every create
            // call below; it is replaced only when a create fails.
            CodeBase.Code4 oCodeBase = CodeBase;
			// A table is built only when its file is missing, so an existing .DBF keeps its old
			// structure: adding a field here does not change a table that already exists on disk.
			if(!File.Exists(TableNames[(int)Tables.Member]))
			{
				// Field4info collects the field definitions and Tag4info collects the index tags;
				// both are passed to Data4.create together.
				CodeBase.Field4info oFields = new CodeBase.Field4info(ref oCodeBase);
				CodeBase.Tag4info oIndex = new CodeBase.Tag4info(oCodeBase);
				
				//creating fields
				oFields.add("ID",					'I',	0,		0);			
				oFields.add("SuccPosts",			'I',	0,		0);
				oFields.add("SelfModReq",			'C',	1,		0);
				// FullName is an 'X' field: CreateMember stores it as UTF-8 bytes and
				// TransformMemberHash turns it back into a string.
				oFields.add("FullName",				'X',	0,		0);
				oFields.add("AdaptFreq",			'I',	0,		0);
				oFields.add("MsgAggrMod",			'C',	1,		0);
				oFields.add("NextAdapt",			'T',	0,		0);
				// Seed receives 32 random bytes from CreateMember for each real member; the
				// template member gets an empty array.
				oFields.add("Seed",					'X',	0,		0);	
				oFields.add("Password",				'X',	0,		0);
				oFields.add("SendFormat",			'C',	1,		0);
				oFields.add("SendImgOpt",			'C',	1,		0);
				oFields.add("RcvOwn",				'C',	1,		0);
				oFields.add("Charset",				'I',	0,		0);
				oFields.add("Photo",				'X',	0,		0);
				oFields.add("ShowHlpEdi",			'C',	1,		0);
				oFields.add("ShowHlpSet",			'C',	1,		0);
				oFields.add("UseForms",				'C',	1,		0);
				oFields.add("TotalMsgs",			'I',	0,		0);
				oFields.add("Photo2",				'X',	0,		0);			
				oFields.add("SignatImg",			'X',	0,		0);
				oFields.add("MmbrAuxB01",			'C',	1,		0);
				oFields.add("MmbrAuxB02",			'C',	1,		0);
				oFields.add("MmbrAuxB03",			'C',	1,		0);
				oFields.add("MmbrAuxB04",			'C',	1,		0);
				oFields.add("MmbrAuxB05",			'C',	1,		0);
				oFields.add("MmbrAuxI01",			'I',	0,		0);
				oFields.add("MmbrAuxI02",			'I',	0,		0);
				oFields.add("MmbrAuxI03",			'I',	0,		0);
				oFields.add("MmbrAuxD01",			'T',	0,		0);
				oFields.add("MmbrAuxD02",			'T',	0,		0);
				oFields.add("MmbrAuxD03",			'T',	0,		0);
				oFields.add("MmbrAuxM01",			'X',	0,		0);
				oFields.add("MmbrAuxM02",			'X',	0,		0);
				oFields.add("MmbrAuxM03",			'X',	0,		0);

				//creating indexes
				oIndex.add("ID_IDX",				"ID",	"",						(short)(-340));

				// create returns 0 on success; any other value is treated as failure below.
				int nRes = oMemberTable.create(ref oCodeBase, TableNames[(int)Tables.Member], ref oFields, ref oIndex);

				// On failure the thread's handle is shut down with initUndo and the CodeBase
				// property is read again, which stores a fresh handle if the old one reports an
				// error code. The numeric result is then thrown as the DatabaseException message,
				// which ends construction. Tables created before the failure stay on disk, so a
				// later start builds only the ones still missing.
				if(nRes != 0)
                {
                    oCodeBase.initUndo();
                    oCodeBase = CodeBase;
                    oMemberTable = new CodeBase.Data4();
					throw new DatabaseException(nRes.ToString());
                }

                // The table is closed right after creation; every method below reopens it by path
                // when it needs it.
                oMemberTable.close();

			}

			//creating List table
            CodeBase.Data4 oListTable = new CodeBase.Data4();
			if(!File.Exists(TableNames[(int)Tables.List]))
			{
				CodeBase.Field4info oFields = new CodeBase.Field4info(ref oCodeBase);
				CodeBase.Tag4info oIndex = new CodeBase.Tag4info(oCodeBase);
				
				//creating fields
				oFields.add("ID",					'I',	0,		0);
				// Email is 129 characters wide, the same width that CheckNewEmail and
				// FindListByEmail pass to seekN on Email_IDX.
				oFields.add("Email",				'C',	129,	0);
				oFields.add("Name",					'X',	0,		0);
				oFields.add("Descrip",				'X',	0,		0);
				oFields.add("LongDesc",				'X',	0,		0);
				oFields.add("DefCharSet",			'I',	0,		0);
				oFields.add("FromField",			'C',	1,		0);
				oFields.add("ReplyToFie",			'C',	1,		0);
				oFields.add("Signing",				'C',	1,		0);
				// PrivateKey and KeyPasword are 'X' fields, which TransformListHash decodes from
				// UTF-8 bytes into strings.
				oFields.add("PrivateKey",			'X',	0,		0);
				oFields.add("KeyPasword",			'X',	0,		0);
				oFields.add("Encrypting",			'C',	1,		0);
				oFields.add("AllowToSub",			'C',	1,		0);
				oFields.add("AllowToUns",			'C',	1,		0);
				oFields.add("AllowToCha",			'C',	1,		0);
				oFields.add("SubConfReq",			'C',	1,		0);
				oFields.add("WelcomeMod",			'C',	1,		0);
				oFields.add("ChaSubConf",			'C',	1,		0);
				oFields.add("ReportMode",			'C',	1,		0);
				oFields.add("UnsubConf",			'C',	1,		0);
				oFields.add("GoodbyeMod",			'C',	1,		0);
				oFields.add("ReadArchiv",			'C',	1,		0);
				oFields.add("AccToSubs",			'C',	1,		0);
				oFields.add("CanPost",				'C',	1,		0);
				oFields.add("Auth4Post",			'C',	1,		0);
				oFields.add("GracePerio",			'I',	0,		0);
				oFields.add("AppTimeout",			'I',	0,		0);
				oFields.add("SafeAttach",			'X',	0,		0);
				oFields.add("ForbidenAt",			'X',	0,		0);
				oFields.add("MaxMailSiz",			'I',	0,		0);
				oFields.add("Moderation",			'C',	1,		0);
				oFields.add("ModSuccMes",			'I',	0,		0);
				oFields.add("SuccMesReg",			'C',	1,		0);
				// The POP3 settings for the list and for its error mailbox are memo fields;
				// CreateList writes them with Field4memo.assign and TransformListHash decodes them
				// as UTF-8.
				oFields.add("POP3Server",			'X',	0,		0);
				oFields.add("POP3Login",			'X',	0,		0);
				oFields.add("POP3Pass",				'X',	0,		0);
				oFields.add("POP3Port",				'I',	0,		0);
				oFields.add("ErrPOP3Srv",			'X',	0,		0);
				oFields.add("EPOP3Login",			'X',	0,		0);
				oFields.add("ERPOP3Pass",			'X',	0,		0);
				oFields.add("ERPOP3Port",			'I',	0,		0);
				oFields.add("Public",				'C',	1,		0);
				oFields.add("Supervisor",			'I',	0,		0);
				oFields.add("InsConfCod",			'C',	1,		0);
				oFields.add("ShowEmail",			'C',	1,		0);
				oFields.add("MaxAttNum",			'I',	0,		0);
				oFields.add("MsgSrc",				'C',	1,		0);
				oFields.add("ModAuthReq",			'C',	1,		0);
				oFields.add("NListPtrFW",			'I',	0,		0);
				oFields.add("NListPtrBk",			'I',	0,		0);
				oFields.add("TotalMsgs",			'I',	0,		0);
				oFields.add("ListAuxB01",			'C',	1,		0);
				oFields.add("ListAuxB02",			'C',	1,		0);
				oFields.add("ListAuxB03",			'C',	1,		0);
				oFields.add("ListAuxB04",			'C',	1,		0);
				oFields.add("ListAuxB05",			'C',	1,		0);
				oFields.add("ListAuxS10",			'C',	10,		0);
				oFields.add("ListAuxS20",			'C',	20,		0);
				oFields.add("ListAuxS35",			'C',	35,		0);
				oFields.add("ListAuxS70",			'C',	70,		0);
				oFields.add("ListAuxS90",			'C',	90,		0);
				oFields.add("ListAuxI01",			'I',	0,		0);
				oFields.add("ListAuxI02",			'I',	0,		0);
				oFields.add("ListAuxI03",			'I',	0,		0);
				oFields.add("ListAuxI04",			'I',	0,		0);
				oFields.add("ListAuxI05",			'I',	0,		0);
				oFields.add("ListAuxD01",			'T',	0,		0);
				oFields.add("ListAuxD02",			'T',	0,		0);
				oFields.add("ListAuxD03",			'T',	0,		0);
				oFields.add("ListAuxD04",			'T',	0,		0);
				oFields.add("ListAuxD05",			'T',	0,		0);
				oFields.add("ListAuxM01",			'X',	0,		0);
				oFields.add("ListAuxM02",			'X',	0,		0);
				oFields.add("ListAuxM03",			'X',	0,		0);
				oFields.add("ListAuxM04",			'X',	0,		0);
				oFields.add("ListAuxM05",			'X',	0,		0);

				//creating indexes
				oIndex.add("ID_IDX",				"ID",	"",						(short)(-340));
				// Email_IDX lets CheckNewEmail and FindListByEmail find a list by its address with
				// one seekN.
				oIndex.add("Email_IDX",				"Email","",						(short)(-340));

				int nRes = oListTable.create(ref oCodeBase, TableNames[(int)Tables.List], ref oFields, ref oIndex);

				if(nRes != 0)
				{
                    oCodeBase.initUndo();
                    oCodeBase = CodeBase;
                    oListTable = new CodeBase.Data4();
					throw new DatabaseException(nRes.ToString());
                }

                oListTable.close();
			}

			//creating ListWaybill table
            CodeBase.Data4 oListWaybillTable = new CodeBase.Data4();
			if(!File.Exists(TableNames[(int)Tables.ListWaybill]))
			{
				CodeBase.Field4info oFields = new CodeBase.Field4info(ref oCodeBase);
				CodeBase.Tag4info oIndex = new CodeBase.Tag4info(oCodeBase);
				
				//creating fields
				oFields.add("Message",				'I',	0,		0);
				// Each ListWaybill row links one message (Message) to one list (List), and ID_IDX
				// below makes that pair the record key.
				oFields.add("List",					'I',	0,		0);
				oFields.add("ModerRequi",			'C',	1,		0);
				oFields.add("Moderated",			'T',	0,		0);
				oFields.add("Timeout",				'T',	0,		0);
				oFields.add("State",				'C',	1,		0);
				oFields.add("PostInced",			'C',	1,		0);
				oFields.add("LiWbAuxB01",			'C',	1,		0);
				oFields.add("LiWbAuxB02",			'C',	1,		0);
				oFields.add("LiWbAuxB03",			'C',	1,		0);
				oFields.add("LiWbAuxI01",			'I',	0,		0);
				oFields.add("LiWbAuxI02",			'I',	0,		0);
				oFields.add("LiWbAuxD01",			'T',	0,		0);
				oFields.add("LiWbAuxD02",			'T',	0,		0);
				oFields.add("LiWbAuxM01",			'X',	0,		0);

				//creating indexes
				oIndex.add("LIST_IDX",				"List",							"",	(short)0);
				// This MID_IDX is on the integer Message field, not on a message-ID string;
				// FindListsForMessage seeks it to collect every list a message is linked to.
				oIndex.add("MID_IDX",				"Message",						"",	(short)0);
				// STR(List,10)+STR(Message,10) right-aligns each number in 10 characters, giving a
				// 20-character key. GetListWaybillInfo builds the same key with PadLeft(10) in the
				// same order, so the expression and the seek must change together.
				oIndex.add("ID_IDX",				"STR(List,10)+STR(Message,10)",	"",	(short)(-340));
				// Filtered index: it holds only rows whose State equals WaitingForModeration.
				// GetListWaybillsReachedTimeout walks it without checking State again.
				oIndex.add("TQ_IDX",				"State",	"State = '" + (int)ListWaybill.States.WaitingForModeration + "'",		(short)0);					
				// State_IDX indexes every row by State with no filter, unlike TQ_IDX above.
				oIndex.add("State_IDX",				"State",	"",		(short)0);

				int nRes = oListWaybillTable.create(ref oCodeBase, TableNames[(int)Tables.ListWaybill], ref oFields, ref oIndex);

				if(nRes != 0)
				{
                    oCodeBase.initUndo();
                    oCodeBase = CodeBase;
                    oListWaybillTable = new CodeBase.Data4();
					throw new DatabaseException(nRes.ToString());
                }

                oListWaybillTable.close();
			}

			//creating ListNesting
            CodeBase.Data4 oListNestingTable = new CodeBase.Data4();
            if (!File.Exists(TableNames[(int)Tables.ListNesting]))
            {
                CodeBase.Field4info oFields = new CodeBase.Field4info(ref oCodeBase);
                CodeBase.Tag4info oIndex = new CodeBase.Tag4info(oCodeBase);

                //creating fields
                oFields.add("List",                 'I', 0, 0);
                // Each row says that list List contains list List2Nest. List_IDX finds a list's
                // children and Nested_IDX finds its parents, and DeleteList walks both.
                oFields.add("List2Nest",            'I', 0, 0);
                oFields.add("Note",                 'C', 90, 0);
                oFields.add("LNstAuxB01",           'C', 1, 0);
                oFields.add("LNstAuxB02",           'C', 1, 0);
                oFields.add("LNstAuxI01",           'I', 0, 0);
                oFields.add("LNstAuxI02",           'I', 0, 0);
                oFields.add("LNstAuxI03",           'I', 0, 0);
                oFields.add("LNstAuxD01",           'T', 0, 0);
                oFields.add("LNstAuxD02",           'T', 0, 0);
                oFields.add("LNstAuxD03",           'T', 0, 0);

                //creating indexes
                oIndex.add("List_IDX",              "List",                         "", (short)0);
                oIndex.add("Nested_IDX",            "List2Nest",                    "", (short)0);

                int nRes = oListNestingTable.create(ref oCodeBase, TableNames[(int)Tables.ListNesting], ref oFields, ref oIndex);

                if (nRes != 0)
                {
                    oCodeBase.initUndo();
                    oCodeBase = CodeBase;
                    oListNestingTable = new CodeBase.Data4();
                    throw new DatabaseException(nRes.ToString());
                }

                oListNestingTable.close();
            }

			//creating Message table
            CodeBase.Data4 oMessageTable = new CodeBase.Data4();
			if(!File.Exists(TableNames[(int)Tables.Message]))
			{
				CodeBase.Field4info oFields = new CodeBase.Field4info(ref oCodeBase);
				CodeBase.Tag4info oIndex = new CodeBase.Tag4info(oCodeBase);
				
				//creating fields
				oFields.add("ID",					'I',	0,		0);
				// MID is 30 characters wide, which is the length FindMessageForMID passes to
				// seekN.
				oFields.add("MID",					'C',	30,		0);
				oFields.add("Authentic",			'C',	1,		0);
				oFields.add("SMIMESig",				'C',	1,		0);
				oFields.add("Encryption",			'C',	1,		0);
				// Source and SourceSend are byte memos, read back whole by GetMessageSource and
				// GetMessageSourceForSending; GetMessageInfo leaves Source out of its hash.
				oFields.add("Source",				'X',	0,		0);
				oFields.add("SourceSend",			'X',	0,		0);
				oFields.add("Type",					'C',	1,		0);
				oFields.add("Sender",				'I',	0,		0);
				oFields.add("Created",				'T',	0,		0);
				oFields.add("Size",					'I',	0,		0);
				oFields.add("SuccPosted",			'C',	1,		0);
				// Subject is stored as bytes and decoded as UTF-8 by TransformMessageHash.
				oFields.add("Subject",				'X',	0,		0);
				oFields.add("MsgBodyHTM",			'X',	0,		0);
				oFields.add("MsgBodyTXT",			'X',	0,		0);
				oFields.add("MsgBodyXML",			'X',	0,		0);
				oFields.add("Priority",				'C',	1,		0);
				oFields.add("Emergency",			'C',	1,		0);
				oFields.add("Importance",			'C',	1,		0);
				oFields.add("MesgAuxI01",			'I',	0,		0);
				oFields.add("MesgAuxI02",			'I',	0,		0);
				oFields.add("MesgAuxI03",			'I',	0,		0);
				oFields.add("MesgAuxB01",			'C',	1,		0);
				oFields.add("MesgAuxB02",			'C',	1,		0);
				oFields.add("MesgAuxB03",			'C',	1,		0);
				oFields.add("MesgAuxB04",			'C',	1,		0);
				oFields.add("MesgAuxB05",			'C',	1,		0);
				oFields.add("MesgAuxD01",			'T',	0,		0);
				oFields.add("MesgAuxD02",			'T',	0,		0);
				oFields.add("MesgAuxM01",			'X',	0,		0);
				oFields.add("MesgAuxM02",			'X',	0,		0);
				oFields.add("MesgAuxM03",			'X',	0,		0);
				
				//creating indexes
				oIndex.add("ID_IDX",				"ID",		"",			(short)(-340));
				oIndex.add("MID_IDX",				"MID",		"",			(short)(-340));
				// Sender_IDX orders messages by the sending member's ID; MergeMemberMessages uses
				// it to move messages to the surviving member.
				oIndex.add("Sender_IDX",			"Sender",	"",			(short)0);

				int nRes = oMessageTable.create(ref oCodeBase, TableNames[(int)Tables.Message], ref oFields, ref oIndex);

				if(nRes != 0)
				{
                    oCodeBase.initUndo();
                    oCodeBase = CodeBase;
                    oMessageTable = new CodeBase.Data4();
					throw new DatabaseException(nRes.ToString());
                }

                oMessageTable.close();
			}

			//creating MessageBuildingSettings table
            CodeBase.Data4 oSettingsTable = new CodeBase.Data4();
			if(!File.Exists(TableNames[(int)Tables.MessageBuildingSettings]))
			{
				CodeBase.Field4info oFields = new CodeBase.Field4info(ref oCodeBase);
				CodeBase.Tag4info oIndex = new CodeBase.Tag4info(oCodeBase);
				
				//creating fields
				oFields.add("ID",					'I',	0,		0);
				oFields.add("SignBehav",			'C',	1,		0);
				oFields.add("SignReq",				'C',	1,		0);
				oFields.add("EncBehav",				'C',	1,		0);
				oFields.add("EncReq",				'C',	1,		0);
				oFields.add("FromField",			'C',	1,		0);
				oFields.add("ToField",				'C',	1,		0);
				oFields.add("DateField",			'C',	1,		0);
				oFields.add("ReplyField",			'C',	1,		0);
				oFields.add("PrefChset",			'I',	0,		0);
				oFields.add("MsBSAuxB01",			'C',	1,		0);
				oFields.add("MsBSAuxB02",			'C',	1,		0);
				oFields.add("MsBSAuxB03",			'C',	1,		0);
				oFields.add("MsBSAuxB04",			'C',	1,		0);
				oFields.add("MsBSAuxB05",			'C',	1,		0);
				oFields.add("MsBSAuxI01",			'I',	0,		0);
				oFields.add("MsBSAuxI02",			'I',	0,		0);
				oFields.add("MsBSAuxD01",			'T',	0,		0);
				oFields.add("MsBSAuxM01",			'X',	0,		0);

				//creating indexes
				oIndex.add("ID_IDX",				"ID",		"",			(short)(-340));

				int nRes = oSettingsTable.create(ref oCodeBase, TableNames[(int)Tables.MessageBuildingSettings], ref oFields, ref oIndex);

				if(nRes != 0)
				{
                    oCodeBase.initUndo();
                    oCodeBase = CodeBase;
                    oSettingsTable = new CodeBase.Data4();
					throw new DatabaseException(nRes.ToString());
                }

                oSettingsTable.close();
			}

			//creating MessageWaybill table
            CodeBase.Data4 oMessageWaybillTable = new CodeBase.Data4();
			if(!File.Exists(TableNames[(int)Tables.MessageWaybill]))
			{
				CodeBase.Field4info oFields = new CodeBase.Field4info(ref oCodeBase);
				CodeBase.Tag4info oIndex = new CodeBase.Tag4info(oCodeBase);
				
				//creating fields
				oFields.add("Message",				'I',	0,		0);
				oFields.add("State",				'C',	1,		0);
				oFields.add("SelfModer",			'T',	0,		0);
				oFields.add("Timeout",				'T',	0,		0);
				oFields.add("PostInced",			'C',	1,		0);
				oFields.add("DelivCnt00",			'I',	0,		0);
				oFields.add("DelivCnt01",			'I',	0,		0);
				oFields.add("DelivCnt02",			'I',	0,		0);
				oFields.add("DelivCnt03",			'I',	0,		0);
				oFields.add("DelivCnt04",			'I',	0,		0);
				oFields.add("DelivCnt05",			'I',	0,		0);
				oFields.add("DelivCnt06",			'I',	0,		0);
				oFields.add("DelivCnt07",			'I',	0,		0);
				oFields.add("DelivCnt08",			'I',	0,		0);
				oFields.add("DelivCnt09",			'I',	0,		0);
				oFields.add("MsWBAuxB01",			'C',	1,		0);
				oFields.add("MsWBAuxB02",			'C',	1,		0);
				oFields.add("MsWBAuxB03",			'C',	1,		0);
				oFields.add("MsWBAuxI01",			'I',	0,		0);
				oFields.add("MsWBAuxI02",			'I',	0,		0);
				oFields.add("MsWBAuxD01",			'T',	0,		0);
				oFields.add("MsWBAuxD02",			'T',	0,		0);

				//creating indexes
				oIndex.add("ID_IDX",				"Message",	"",		(short)(-340));

				int nRes = oMessageWaybillTable.create(ref oCodeBase, TableNames[(int)Tables.MessageWaybill], ref oFields, ref oIndex);

				if(nRes != 0)
                {
                    oCodeBase.initUndo();
                    oCodeBase = CodeBase;
                    oMessageWaybillTable = new CodeBase.Data4();
					throw new DatabaseException(nRes.ToString());
                }

                oMessageWaybillTable.close();
			}

			//creating AML settings table
            CodeBase.Data4 oAMLsTable = new CodeBase.Data4();
			// The AML table gets no index tags. It holds one settings row, which GetAMLSettings
			// reads from the top and FindID returns without seeking.
			if(!File.Exists(TableNames[(int)Tables.AML]))
			{
				CodeBase.Field4info oFields = new CodeBase.Field4info(ref oCodeBase);
				CodeBase.Tag4info oIndex = new CodeBase.Tag4info(oCodeBase);
				
				//creating fields
				oFields.add("DefBuilSet",			'I',	0,		0);
				oFields.add("SelfModMes",			'I',	0,		0);
				oFields.add("ModerMess",			'I',	0,		0);
				oFields.add("Retr4Unsub",			'I',	0,		0);
				oFields.add("LWTimeout",			'I',	0,		0);
				oFields.add("TransThrea",			'I',	0,		0);
				oFields.add("MailFromAd",			'C',	1000,	0);
				oFields.add("License",				'C',	100,	0);
				oFields.add("HostName",				'C',	1000,	0);
				oFields.add("POP3Server",			'X',	0,		0);
				oFields.add("POP3User",				'X',	0,		0);
				oFields.add("POP3Pass",				'X',	0,		0);
				oFields.add("DispNameEm",			'C',	1000,	0);
				oFields.add("SMTPOutgIP",			'C',	50,		0);
				oFields.add("Admin",				'I',	0,		0);
				oFields.add("WebRootDir",			'X',	0,		0);
				oFields.add("EmailsDir",			'X',	0,		0);
				oFields.add("ServerURL",			'X',	0,		0);
				oFields.add("SMTPErrDir",			'X',	0,		0);
				oFields.add("IISSMTPDir",			'X',	0,		0);
				oFields.add("DirecAcces",			'C',	1,		0);
				oFields.add("UseIIS",				'C',	1,		0);
				oFields.add("UseIISSMTP",			'C',	1,		0);
				oFields.add("RememLogin",			'C',	1,		0);
				oFields.add("AllLists",				'C',	1,		0);
				oFields.add("POP3period",			'I',	0,		0);
				oFields.add("BackupDays",			'C',	1,		0);
				oFields.add("BackupTime",			'I',	0,		0);
				oFields.add("BackupDir",			'X',	0,		0);
				oFields.add("SigninMode",			'C',	1,		0);
				oFields.add("EncrypMode",			'C',	1,		0);
				oFields.add("LastAccess",			'T',	1,		0);
				// DBVersion is filled from VERSION when the default row is created.
				oFields.add("DBVersion",			'C',	10,		0);
				oFields.add("AMLsAuxB01",			'C',	1,		0);
				oFields.add("AMLsAuxB02",			'C',	1,		0);
				oFields.add("AMLsAuxB03",			'C',	1,		0);
				oFields.add("AMLsAuxB04",			'C',	1,		0);
				oFields.add("AMLsAuxB05",			'C',	1,		0);
				oFields.add("AMLsAuxS10",			'C',	10,		0);
				oFields.add("AMLsAuxS20",			'C',	20,		0);
				oFields.add("AMLsAuxS35",			'C',	35,		0);
				oFields.add("AMLsAuxS70",			'C',	70,		0);
				oFields.add("AMLsAuxS90",			'C',	90,		0);
				oFields.add("AMLsAuxI01",			'I',	0,		0);
				oFields.add("AMLsAuxI02",			'I',	0,		0);
				oFields.add("AMLsAuxI03",			'I',	0,		0);
				oFields.add("AMLsAuxI04",			'I',	0,		0);
				oFields.add("AMLsAuxI05",			'I',	0,		0);
				oFields.add("AMLsAuxD01",			'T',	0,		0);
				oFields.add("AMLsAuxD02",			'T',	0,		0);
				oFields.add("AMLsAuxD03",			'T',	0,		0);
				oFields.add("AMLsAuxD04",			'T',	0,		0);
				oFields.add("AMLsAuxD05",			'T',	0,		0);
				oFields.add("AMLsAuxM01",			'X',	0,		0);
				oFields.add("AMLsAuxM02",			'X',	0,		0);
				oFields.add("AMLsAuxM03",			'X',	0,		0);
				oFields.add("AMLsAuxM04",			'X',	0,		0);
				oFields.add("AMLsAuxM05",			'X',	0,		0);
				
				// The tag list is passed empty, since no tag was added for this table.
				int nRes = oAMLsTable.create(ref oCodeBase, TableNames[(int)Tables.AML], ref oFields, ref oIndex);

				if(nRes != 0)
				{
                    oCodeBase.initUndo();
                    oCodeBase = CodeBase;
                    oAMLsTable = new CodeBase.Data4();
					throw new DatabaseException(nRes.ToString());
                }

                oAMLsTable.close();
				// The single settings row is written only in the run that creates the table. It
				// needs AML.Instance, because the default web root is read from
				// AML.Instance.WebRootDirectory.
				CreateDefaultAMLSettings();
			}
			
			//creating MemberListSettings table
            CodeBase.Data4 oMemberListsSettingsTable = new CodeBase.Data4();
			if(!File.Exists(TableNames[(int)Tables.MemberListSettings]))
			{
				CodeBase.Field4info oFields = new CodeBase.Field4info(ref oCodeBase);
				CodeBase.Tag4info oIndex = new CodeBase.Tag4info(oCodeBase);
				
				//creating fields
				oFields.add("Member",				'I',	0,		0);
				oFields.add("List",					'I',	0,		0);
				oFields.add("SelfModMes",			'I',	0,		0);
				oFields.add("SuccPosts",			'I',	0,		0);
				oFields.add("SubsMethod",			'C',	1,		0);			
				// Permission is an integer field, so GetListModerators can compare it with
				// ListPermission.Moderator using >=.
				oFields.add("Permission",			'I',	0,		0);				
				oFields.add("DigestFreq",			'C',	1,		0);
				oFields.add("DigestShif",			'I',	0,		0);
				oFields.add("TextLimit",			'I',	0,		0);
				oFields.add("AtachLimit",			'I',	0,		0);
				// NextDigest is the time at which BuildDigests next groups this member's digest
				// waybills; BuildDigests then resets it from its delegate.
				oFields.add("NextDigest",			'T',	0,		0);
				oFields.add("Subscribed",			'T',	0,		0);
				oFields.add("SubsTimOut",			'T',	0,		0);
				oFields.add("TotalMsgs",			'I',	0,		0);
				oFields.add("MLstAuxB01",			'C',	1,		0);
				oFields.add("MLstAuxB02",			'C',	1,		0);
				oFields.add("MLstAuxB03",			'C',	1,		0);
				oFields.add("MLstAuxS10",			'C',	10,		0);
				oFields.add("MLstAuxS20",			'C',	20,		0);
				oFields.add("MLstAuxI01",			'I',	0,		0);
				oFields.add("MLstAuxI02",			'I',	0,		0);
				oFields.add("MLstAuxD01",			'T',	0,		0);
				oFields.add("MLstAuxD02",			'T',	0,		0);
				oFields.add("MLstAuxD03",			'T',	0,		0);
				oFields.add("MLstAuxM01",			'X',	0,		0);
				oFields.add("MLstAuxM02",			'X',	0,		0);
				oFields.add("MLstAuxM03",			'X',	0,		0);
				oFields.add("MLstAuxM04",			'X',	0,		0);

				//creating indexes
				oIndex.add("Member_IDX",			"Member",	"",			(short)0);
				oIndex.add("List_IDX",				"List",		"",			(short)0);
				// ID_IDX puts List before Member, each right-aligned in 10 characters.
				// GetMemberListSettingsInfo and DropSubscription build their keys in that order.
				oIndex.add("ID_IDX",				"STR(List,10)+STR(Member,10)",	"",	(short)(-340));
				// Subs_IDX orders rows by SubsMethod so that BuildDigests can seek straight to
				// digest subscribers.
				oIndex.add("Subs_IDX",				"SubsMethod",	"",			(short)0);			

				int nRes = oMemberListsSettingsTable.create(ref oCodeBase, TableNames[(int)Tables.MemberListSettings], ref oFields, ref oIndex);

				if(nRes != 0)
				{
                    oCodeBase.initUndo();
                    oCodeBase = CodeBase;
                    oMemberListsSettingsTable = new CodeBase.Data4();
					throw new DatabaseException(nRes.ToString());
                }

                oMemberListsSettingsTable.close();
			}

			//creating MemberEmail table
            CodeBase.Data4 oMemberEmailTable = new CodeBase.Data4();
			if(!File.Exists(TableNames[(int)Tables.MemberEmail]))
			{
				CodeBase.Field4info oFields = new CodeBase.Field4info(ref oCodeBase);
				CodeBase.Tag4info oIndex = new CodeBase.Tag4info(oCodeBase);
				
				//creating fields
				oFields.add("Member",				'I',	0,		0);
				oFields.add("Email",				'C',	129,	0);
				oFields.add("Order",				'I',	0,		0);
				// EmailHash is String.GetHashCode of the lower-cased address. EmailH_IDX on it
				// lets CheckNewEmail and FindMemberByEmail look up an address regardless of case
				// with an integer seek.
				oFields.add("EmailHash",			'I',	0,		0);
				// Failures counts consecutive failed sends and LastFail holds the time of the last
				// reported result; SendingEmailResult updates both.
				oFields.add("Failures",				'I',	0,		0);
				oFields.add("LastFail",				'T',	0,		0);
				oFields.add("DisplName",			'X',	0,		0);
				oFields.add("MEmlAuxB01",			'C',	1,		0);
				oFields.add("MEmlAuxB02",			'C',	1,		0);
				oFields.add("MEmlAuxB03",			'C',	1,		0);
				oFields.add("MEmlAuxB04",			'C',	1,		0);
				oFields.add("MEmlAuxB05",			'C',	1,		0);
				oFields.add("MEmlAuxI01",			'I',	0,		0);
				oFields.add("MEmlAuxI02",			'I',	0,		0);
				oFields.add("MEmlAuxD01",			'T',	0,		0);
				oFields.add("MEmlAuxD02",			'T',	0,		0);
				oFields.add("MEmlAuxM01",			'X',	0,		0);
				oFields.add("MEmlAuxM02",			'X',	0,		0);

				//creating indexes
				oIndex.add("Member_IDX",			"Member","",			(short)0);
				oIndex.add("EmailH_IDX",			"EmailHash","",			(short)0);
				// MainEm_IDX contains only rows whose Order is 1, keyed by the member ID
				// right-aligned in 10 characters.
				oIndex.add("MainEm_IDX",			"STR(Member,10)",		"Order = 1", (short)0);

				int nRes = oMemberEmailTable.create(ref oCodeBase, TableNames[(int)Tables.MemberEmail], ref oFields, ref oIndex);

				if(nRes != 0)
				{
                    oCodeBase.initUndo();
                    oCodeBase = CodeBase;
                    oMemberEmailTable = new CodeBase.Data4();
					throw new DatabaseException(nRes.ToString());
                }

                oMemberEmailTable.close();
			}

			//creating MemberWaybill table
            CodeBase.Data4 oMemberWaybillTable = new CodeBase.Data4();
			if(!File.Exists(TableNames[(int)Tables.MemberWaybill]))
			{
				//IMPORTANT!!!
				//if you modify this statement remember to make 
				//	the same changes in Member properties of Waybill object!!!
				CodeBase.Field4info oFields = new CodeBase.Field4info(ref oCodeBase);
				CodeBase.Tag4info oIndex = new CodeBase.Tag4info(oCodeBase);
				
				//creating fields
				oFields.add("Member",				'I',	0,		0);
				oFields.add("List",					'I',	0,		0);
				// FirstList keeps the real list when CreateMemberWaybill stores 0 in List for
				// direct and adaptive sending; DeleteList matches either field.
				oFields.add("FirstList",			'I',	0,		0);
				oFields.add("Message",				'I',	0,		0);
				// Grouping is 0 until BuildDigests or BuildAdaptives assigns the row to a
				// grouping, and GetWaybillsInGroup reads rows back by it.
				oFields.add("Grouping",				'I',	0,		0);
				oFields.add("Queued",				'C',	1,		0);
				oFields.add("SubsMode",				'C',	1,		0);
				oFields.add("ReadState",			'C',	1,		0);
				oFields.add("MmWBAuxB01",			'C',	1,		0);
				oFields.add("MmWBAuxB02",			'C',	1,		0);
				oFields.add("MmWBAuxI01",			'I',	0,		0);
				oFields.add("MmWBAuxI02",			'I',	0,		0);
				oFields.add("MmWBAuxM01",			'X',	0,		0);

				//creating indexes
				oIndex.add("Group_IDX",				"Grouping",	"",		(short)0);
				// The ID_IDX key is Member, List, Message, each right-aligned in 10 characters, 30
				// in all. GetMemberWaybillInfo and DeleteMemberWaybill build it in that order,
				// whatever their parameter order.
				oIndex.add("ID_IDX",				"STR(Member,10)+STR(List,10)+STR(Message,10)",	"",	
					(short)(-340));
				// Adapt_IDX holds only ungrouped rows of adaptive subscribers, keyed by member.
				// Once a row's Grouping is set the row leaves this tag, which is how
				// BuildAdaptives reaches the next row by seeking the same member again.
				oIndex.add("Adapt_IDX",				"Member",	"SubsMode = '" + 
					(int)SubscribeMethod.Adaptive + "' .AND. Grouping=0",		(short)0);
				// Digest_IDX does the same for digest rows, keyed by member and then list, so
				// BuildDigests gathers one member's waybills for one list at a time.
				oIndex.add("Digest_IDX",			"STR(Member,10)+STR(List,10)",	"SubsMode = '" + 
					(int)SubscribeMethod.Digest + "' .AND. Grouping=0",		(short)0);

				int nRes = oMemberWaybillTable.create(ref oCodeBase, TableNames[(int)Tables.MemberWaybill], ref oFields, ref oIndex);

				if(nRes != 0)
				{
                    oCodeBase.initUndo();
                    oCodeBase = CodeBase;
                    oMemberWaybillTable = new CodeBase.Data4();
					throw new DatabaseException(nRes.ToString());
                }

                oMemberWaybillTable.close();
			}

			//creating Grouping table
            CodeBase.Data4 oGroupingTable = new CodeBase.Data4();
			if(!File.Exists(TableNames[(int)Tables.Grouping]))
			{
				CodeBase.Field4info oFields = new CodeBase.Field4info(ref oCodeBase);
				CodeBase.Tag4info oIndex = new CodeBase.Tag4info(oCodeBase);
				
				//creating fields
				oFields.add("ID",					'I',	0,		0);
				// State is one character; CheckGroupingConsistency and GetNextFailedGroupingToSend
				// compare it with the first digit of a Grouping.State value.
				oFields.add("State",				'C',	1,		0);
				oFields.add("Indexed",				'C',	1,		0);
				oFields.add("ErrorType",			'C',	1,		0);
				oFields.add("Time",					'T',	0,		0);
				oFields.add("Recipient",			'I',	0,		0);
				oFields.add("SubsMode",				'C',	1,		0);
				// Attempt counts sending tries, and CheckGroupingConsistency uses it to pick the
				// delay from Grouping.SENDING_STEPS.
				oFields.add("Attempt",				'I',	0,		0);
				oFields.add("GrpgAuxB01",			'C',	1,		0);
				oFields.add("GrpgAuxB02",			'C',	1,		0);
				oFields.add("GrpgAuxI01",			'I',	0,		0);
				oFields.add("GrpgAuxI02",			'I',	0,		0);
				oFields.add("GrpgAuxM01",			'X',	0,		0);
				oFields.add("GrpgAuxM02",			'X',	0,		0);

				//creating indexes
				oIndex.add("ID_IDX",				"ID",		"",		(short)(-340));
				// Resent_IDX contains only groupings in the TemporarilyNotSent state, keyed by
				// Time; GetNextFailedGroupingToSend walks it.
				oIndex.add("Resent_IDX",			"Time",		"State = '" + (int)Grouping.State.TemporarilyNotSent + "'",		(short)0);

				int nRes = oGroupingTable.create(ref oCodeBase, TableNames[(int)Tables.Grouping], ref oFields, ref oIndex);

				if(nRes != 0)
				{
                    oCodeBase.initUndo();
                    oCodeBase = CodeBase;
                    oGroupingTable = new CodeBase.Data4();
					throw new DatabaseException(nRes.ToString());
                }

                oGroupingTable.close();
			}

			//creating service table
            CodeBase.Data4 oServiceTable = new CodeBase.Data4();
			// The counter table is not in TableNames, so its path is built from m_strDirectory
			// here and again in each counter method.
			if(!File.Exists(m_strDirectory + Path.DirectorySeparatorChar + "Autoincrement.DBF"))
			{
				CodeBase.Field4info oFields = new CodeBase.Field4info(ref oCodeBase);
				CodeBase.Tag4info oIndex = new CodeBase.Tag4info(oCodeBase);
				
				//creating fields
				oFields.add("Table",			'C',	40,		0);
				oFields.add("Next",				'I',	0,		0);

				//creating indexes
				oIndex.add("Auto_IDX",			"Table",	"",		(short)(-340));

				int nRes = oServiceTable.create(ref oCodeBase, m_strDirectory + Path.DirectorySeparatorChar + "Autoincrement.DBF", ref oFields, ref oIndex);

				if(nRes != 0)
				{
                    oCodeBase.initUndo();
                    oCodeBase = CodeBase;
                    oServiceTable = new CodeBase.Data4();
					throw new DatabaseException(nRes.ToString());
                }

                oServiceTable.close();
			}

		}

		/// <summary>
		/// Search record by ID and return table(ready to work with)
		/// </summary>
		/// <param name="eTable">One of the tables defined in RdTables</param>
		/// <param name="nID">Primary id of record</param>
		/// <returns>Table with activated record</returns>
		private CodeBase.Data4 FindID(Tables eTable, Int32 nID)
		{
            // The table is returned open and positioned on the found row, and the caller owns it
            // and must close it. On a miss the table is closed here and null is returned.
            CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Data4 oTable = new CodeBase.Data4();

			//open table
			oTable.open(ref oCodeBase, TableNames[(int)eTable]);
			oTable.top();

			// The AML table has no ID_IDX tag, so for it the ID is ignored and the table stays on
			// its top row, the single settings record. ChangeMember on Tables.AML therefore writes
			// that row whatever nID is.
			if(eTable != Tables.AML)
			{
				oTable.select("ID_IDX");
				if(oTable.seek(nID) != 0)
				{
					oTable.close();
					return null;
				}
			}

			return oTable;
		}

        /// <summary>
        /// Same as the overload above, for tables whose ID_IDX key is text, such as the padded
        /// compound keys of MemberListSettings and MemberWaybill. This overload has no AML case.
        /// </summary>
        private CodeBase.Data4 FindID(Tables eTable, String nID)
        {
            CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Data4 oTable = new CodeBase.Data4();

            //open table
            oTable.open(ref oCodeBase, TableNames[(int)eTable]);
            oTable.top();

            oTable.select("ID_IDX");
            if (oTable.seek(nID) != 0)
            {
                oTable.close();
                return null;
            }
            return oTable;
        }

		/// <summary>
		/// Change field len8 to expected value
		/// </summary>
		/// <param name="eTable">Table that contains a record</param> 
		/// <param name="nID">Record ID</param> 
		/// <param name="strMember">Member that should be assigned</param> 
		/// <param name="aValue">Value</param>
		/// <returns>Success</returns>	
		public bool ChangeMember(Tables eTable, Int32 nID, String strMember, byte[] aValue)
		{
			// Every ChangeMember overload opens its own table through FindID, locks the found
			// record, assigns one field, unlocks and closes. Writing several fields of one row
			// therefore costs one open and close per field, as in BuildDigests.
			CodeBase.Data4 oTable = FindID(eTable, nID);
			// false means no row has that ID; FindID does not return null for Tables.AML.
			if(oTable == null)
				return false;

			//write byte field
			CodeBase.Field4memo oMember;
			// lockRecord is given the current record number, so the row stays locked while the
			// field is changed.
			oTable.lockRecord(oTable.recNo());
			oMember = new CodeBase.Field4memo(oTable, strMember);
			// assignBytes stores aValue.Length bytes, so an empty array leaves an empty memo; a
			// null array throws NullReferenceException on .Length.
			oMember.assignBytes(aValue, (uint)aValue.Length);
			oTable.unlock();
			oTable.close();

			return true;
		}

		/// <summary>
		/// Change field int to expected value
		/// </summary>
		/// <param name="eTable">Table that contains a record</param> 
		/// <param name="nID">Record ID</param> 
		/// <param name="strMember">Member that should be assigned</param> 
		/// <param name="nValue">Value</param>
		/// <returns>Success</returns>	
		public bool ChangeMember(Tables eTable, Int32 nID, String strMember, int nValue)
		{
			CodeBase.Data4 oTable = FindID(eTable, nID);
			if(oTable == null)
				return false;

			//write int field
			CodeBase.Field4 oMember;
			oTable.lockRecord(oTable.recNo());
			oMember = new CodeBase.Field4(oTable, strMember);
			oMember.assignInt(nValue);
			oTable.unlock();
			oTable.close();

			return true;
		}

		/// <summary>
		/// Change field C to expected value
		/// </summary>
		/// <param name="eTable">Table that contains a record</param> 
		/// <param name="nID">Record ID</param> 
		/// <param name="strMember">Member that should be assigned</param> 
		/// <param name="strValue">Value</param>
		/// <returns>Success</returns>	
		public bool ChangeMember(Tables eTable, Int32 nID, String strMember, String strValue)
		{
			CodeBase.Data4 oTable = FindID(eTable, nID);
			if(oTable == null)
				return false;

			//write string field
			CodeBase.Field4 oMember;
			oTable.lockRecord(oTable.recNo());
			oMember = new CodeBase.Field4(oTable, strMember);
			// For 'X' fields the text is stored as UTF-8 bytes, which is the form ReadRecord
			// returns and the Transform methods decode. Other field types take the string
			// unchanged.
			if(oMember.type() == 'X')
			{
				//convert String to bytes
				byte[] aBytes = (new UTF8Encoding()).GetBytes(strValue);

				//write bytes
				CodeBase.Field4memo oMemo = new CodeBase.Field4memo(oTable, strMember);
				oMemo.assignBytes(aBytes, (uint)aBytes.Length);
			}
			else
			{
				oMember.assign(strValue);
			}
			oTable.unlock();
			oTable.close();

			return true;
		}

		/// <summary>
		/// Change field T to expected value
		/// </summary>
		/// <param name="eTable">Table that contains a record</param> 
		/// <param name="nID">Record ID</param> 
		/// <param name="strMember">Member that should be assigned</param> 
		/// <param name="dValue">Value</param>
		/// <returns>Success</returns>	
		public bool ChangeMember(Tables eTable, Int32 nID, String strMember, DateTime dValue)
		{
			CodeBase.Data4 oTable = FindID(eTable, nID);
			if(oTable == null)
				return false;

			//write datetime field
			CodeBase.Field4 oMember;
			oTable.lockRecord(oTable.recNo());
			oMember = new CodeBase.Field4(oTable, strMember);
			// Dates are written as text in m_strCodeBaseDateFormat, the same pattern that
			// ReadRecord and ParseDBDate parse back.
			oMember.assignDateTime(dValue.ToString(m_strCodeBaseDateFormat));
			oTable.unlock();
			oTable.close();

			return true;
		}

		/// <summary>
		/// Change field L to expected value
		/// </summary>
		/// <param name="eTable">Table that contains a record</param> 
		/// <param name="nID">Record ID</param> 
		/// <param name="strMember">Member that should be assigned</param> 
		/// <param name="bValue">Value</param>
		/// <returns>Success</returns>	
		public bool ChangeMember(Tables eTable, Int32 nID, String strMember, bool bValue)
		{
			CodeBase.Data4 oTable = FindID(eTable, nID);
			if(oTable == null)
				return false;

			//write bool field
			CodeBase.Field4 oMember;
			oTable.lockRecord(oTable.recNo());
			oMember = new CodeBase.Field4(oTable, strMember);
			// Flags are stored as the one-character text "1" or "0", and the Transform methods
			// read them back with int.Parse(...) == 1.
			oMember.assign(bValue?"1":"0");
			oTable.unlock();
			oTable.close();

			return true;
		}

        /// <summary>
        /// The String-key overloads work like the Int32 ones but find the row with FindID(Tables,
        /// String), which seeks a text ID_IDX key.
        /// </summary>
        public bool ChangeMember(Tables eTable, String nID, String strMember, bool bValue)
        {
            CodeBase.Data4 oTable = FindID(eTable, nID);
            if (oTable == null)
                return false;

            //write bool field
            CodeBase.Field4 oMember;
            oTable.lockRecord(oTable.recNo());
            oMember = new CodeBase.Field4(oTable, strMember);
            oMember.assign(bValue ? "1" : "0");
            oTable.unlock();
            oTable.close();

            return true;
        }

        public bool ChangeMember(Tables eTable, String nID, String strMember, DateTime dValue)
        {
            CodeBase.Data4 oTable = FindID(eTable, nID);
            if (oTable == null)
                return false;

            //write datetime field
            CodeBase.Field4 oMember;
            oTable.lockRecord(oTable.recNo());
            oMember = new CodeBase.Field4(oTable, strMember);
            oMember.assignDateTime(dValue.ToString(m_strCodeBaseDateFormat));
            oTable.unlock();
            oTable.close();

            return true;
        }

        public bool ChangeMember(Tables eTable, String nID, String strMember, String strValue)
        {
            CodeBase.Data4 oTable = FindID(eTable, nID);
            if (oTable == null)
                return false;

            //write string field
            CodeBase.Field4 oMember;
            oTable.lockRecord(oTable.recNo());
            oMember = new CodeBase.Field4(oTable, strMember);
            // Unlike the Int32-key overload, this one assigns the text directly and does not check
            // for an 'X' field.
            oMember.assign(strValue);
            oTable.unlock();
            oTable.close();

            return true;
        }

        public bool ChangeMember(Tables eTable, String nID, String strMember, int nValue)
        {
            CodeBase.Data4 oTable = FindID(eTable, nID);
            if (oTable == null)
                return false;

            //write int field
            CodeBase.Field4 oMember;
            oTable.lockRecord(oTable.recNo());
            oMember = new CodeBase.Field4(oTable, strMember);
            oMember.assignInt(nValue);
            oTable.unlock();
            oTable.close();

            return true;
        }
		/// <summary>
		/// Read record from database
		/// </summary>
		/// <param name="oData">Data4 object witch holds record</param>
		/// <returns>Key-Value pair</returns>
		private Hashtable ReadRecord(CodeBase.Data4 oData)
		{
			// Reads every field of the current record; the overload below does the work.
			return ReadRecord(oData, null);
		}

		/// <summary>
		/// Builds a hash of the current record of oData, keyed by the field name the engine
		/// reports. strException names one field to leave out. It is compared with String.Equals,
		/// so the case must match, and null leaves nothing out.
		/// </summary>
		private Hashtable ReadRecord(CodeBase.Data4 oData, String strException)
		{
			//This hash will contain informtion about read record
			Hashtable oParams = new Hashtable();
						
			//Get all fields
			CodeBase.Field4 oField;
			// Field numbers run from 1 to numFields inclusive.
			for(short i=1 ; i<=oData.numFields() ; i++)
			{
				//Get field number
				oField = new CodeBase.Field4(oData, i);
				if(oField.name().Equals(strException))
					continue;
				// The value's type in the hash follows the field type: 'I' gives int, 'T' gives
				// DateTime, 'X' gives byte[], and 'M' and all other types give string.
				// One-character 'C' flags therefore arrive as strings such as "1", which the
				// Transform methods parse.
				switch(oField.type())
				{
					case 'I':
						oParams[oField.name()] = oField.getInt();
						break;
					case 'T':
                        try
                        {
                            String strValue = oField.dateTime();
                            // If dateTime() returns more than the 16 characters of
                            // m_strCodeBaseDateFormat, the tail is cut so that ParseExact sees
                            // exactly the pattern's length; a 19-character value keeps only its
                            // first 16 characters.
                            if (strValue.Length > m_strCodeBaseDateFormat.Length)
                            {
                                strValue = strValue.Remove(m_strCodeBaseDateFormat.Length, strValue.Length - m_strCodeBaseDateFormat.Length);
                            }

                            oParams[oField.name()] = DateTime.ParseExact(strValue, m_strCodeBaseDateFormat, CultureInfo.CurrentCulture);
                        }
                        catch
                        {
                            // A blank or unparsable date becomes DateTime.MinValue instead of
                            // failing the whole read.
                            oParams[oField.name()] = DateTime.MinValue;
                        }
						break;
					case 'X':
                        {
                            CodeBase.Field4memo aField = new CodeBase.Field4memo(oField);
                            // The array is sized from the memo length, so an empty memo yields an
                            // empty array, not null.
                            byte[] aData = new byte[aField.len()];
                            aField.bytes(aData, (uint)aData.Length);
                            oParams[oField.name()] = aData;
                        }
						break;
					case 'M':
						{
                            CodeBase.Field4memo aField = new CodeBase.Field4memo(oField);
                            oParams[oField.name()] = aField.str();
						}
						break;
					default:
						oParams[oField.name()] = oField.str(); 
						break;
				}
			}
			return oParams;
		}		

		#region Auntoincrement handling routines

		/// <summary>
		/// Sets the counter named strRow so that the next GetNextID returns nID. The counter row is
		/// created if it does not exist yet, under the same per-name lock that GetNextID takes.
		/// </summary>
		internal void SetNextID(String strRow, int nID)
		{
			CodeBase.Data4 oServiceTable = new CodeBase.Data4();
            CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Field4 oField;

			//lock autoincrement section
			lock(m_oAutoIncrementLockers)
			{
				// The per-name lock object is created while the whole lockers table is locked, so
				// two threads asking for the same new name end up sharing one object.
				if(m_oAutoIncrementLockers[strRow] == null)
					m_oAutoIncrementLockers[strRow] = new object();
			}
			//lock table 
			lock(m_oAutoIncrementLockers[strRow])
			{
				oServiceTable = new CodeBase.Data4();
				oServiceTable.open(ref oCodeBase, m_strDirectory + Path.DirectorySeparatorChar + "Autoincrement.DBF");
				oServiceTable.top();
				oServiceTable.select("Auto_IDX");
				// seekN is given the 40-character width of the Table field; a nonzero result means
				// no counter row has this name yet.
				if(oServiceTable.seekN(strRow, 40) != 0)
				{
					// appendStart and blank prepare an empty record buffer, and append writes it
					// as a new row.
					oServiceTable.appendStart();
					oServiceTable.blank();
					oField = new CodeBase.Field4(oServiceTable, "Table");
					oField.assign(strRow);
					oField = new CodeBase.Field4(oServiceTable, "Next");
					oField.assignInt(nID);
					oServiceTable.append();
				}
				else
				{
					oServiceTable.lockRecord(oServiceTable.recNo());
					oField = new CodeBase.Field4(oServiceTable, "Next");
					oField.assignInt(nID);
					oServiceTable.unlock();
				}
				oServiceTable.close();
			}
		}

		/// <summary>
		/// Hands out the next ID for counter strRow and advances the counter by one. A new counter
		/// returns 1 and stores 2; an existing one with Next 7 returns 7 and stores 8. The monitor
		/// lock serializes callers in this process, and lockRecord holds the counter row while it
		/// is read and rewritten.
		/// </summary>
		internal int GetNextID(String strRow)
		{
			int nRes;
			CodeBase.Data4 oServiceTable = new CodeBase.Data4();
            CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Field4 oField;

			//lock autoincrement section
			lock(m_oAutoIncrementLockers)
			{
				if(m_oAutoIncrementLockers[strRow] == null)
					m_oAutoIncrementLockers[strRow] = new object();
			}
			//lock table 
			lock(m_oAutoIncrementLockers[strRow])
			{
				oServiceTable = new CodeBase.Data4();
				oServiceTable.open(ref oCodeBase, m_strDirectory + Path.DirectorySeparatorChar + "Autoincrement.DBF");
				oServiceTable.top();
				oServiceTable.select("Auto_IDX");
				if(oServiceTable.seekN(strRow, 40) != 0)
				{
					oServiceTable.appendStart();
					oServiceTable.blank();
					oField = new CodeBase.Field4(oServiceTable, "Table");
					oField.assign(strRow);
					oField = new CodeBase.Field4(oServiceTable, "Next");
					oField.assignInt(2);
					nRes = 1;
					oServiceTable.append();
				}
				else
				{
					oServiceTable.lockRecord(oServiceTable.recNo());
					oField = new CodeBase.Field4(oServiceTable, "Next");
					nRes = oField.getInt();
					oField.assignInt(nRes + 1);
					oServiceTable.unlock();
				}
				oServiceTable.close();
			}
			return nRes;
		}

		/// <summary>
		/// Counters for tables are named by the bare file name, for example Member.DBF, not by the
		/// full path now stored in TableNames.
		/// </summary>
		private int GetNextID(Tables eTable)
		{
			return GetNextID(Path.GetFileName(TableNames[(int)eTable]));
		}

		/// <summary>
		/// Returns the last ID handed out, which is Next minus 1, or 0 when the counter has never
		/// been used; the counter is not changed. With Next at 8 it returns 7.
		/// </summary>
		public int GetLastID(String strRow)
		{
			int nRes;
			CodeBase.Data4 oServiceTable = new CodeBase.Data4();
            CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Field4 oField;
			
			//lock autoincrement section
			lock(m_oAutoIncrementLockers)
			{
				if(m_oAutoIncrementLockers[strRow] == null)
					m_oAutoIncrementLockers[strRow] = new object();
			}
			//lock table 
			lock(m_oAutoIncrementLockers[strRow])
			{
				//Read last ID in table
				oServiceTable = new CodeBase.Data4();
				oServiceTable.open(ref oCodeBase, m_strDirectory + Path.DirectorySeparatorChar + "Autoincrement.DBF");
				oServiceTable.top();
				oServiceTable.select("Auto_IDX");
				if(oServiceTable.seekN(strRow, 40) != 0)
				{
					nRes = 0;
				}
				else
				{
					oField = new CodeBase.Field4(oServiceTable, "Next");
					nRes = oField.getInt()-1;
				}
				oServiceTable.close();
			}
			return nRes;
		}

		public int GetLastID(Tables eTable)
		{
			return GetLastID(Path.GetFileName(TableNames[(int)eTable]));
		}

		#endregion

		#region GeneralFunctions
		
		/// <summary>
		/// Get all object data in hashtable
		/// </summary>
		/// <param name="eTable">Table that contains data</param>
		/// <param name="nID">Record ID</param>
		/// <returns>Hashtable with all data</returns>
		public Hashtable GetObjectInfo(Tables eTable, int nID)
		{
            // Seeks the row the same way FindID does, reads it with ReadRecord and closes the
            // table before returning; null means no row has that ID.
            CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Data4 oTable = new CodeBase.Data4();
            Hashtable oInfo;

			//open table
			oTable.open(ref oCodeBase, TableNames[(int)eTable]);
			oTable.top();
			oTable.select("ID_IDX");
			if(oTable.seek(nID) != 0)
			{
				oTable.close();
				return null;
			}

			//read all infomation
			oInfo = ReadRecord(oTable);

			oTable.close();
			return oInfo;
		}

        /// <summary>
        /// Text-key form of the lookup, used for the padded compound ID_IDX of MemberListSettings
        /// by GetMemberListSettingsInfo.
        /// </summary>
        public Hashtable GetObjectInfo(Tables eTable, String strID)
        {
            CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Data4 oTable = new CodeBase.Data4();
            Hashtable oInfo;

            //open table
            oTable.open(ref oCodeBase, TableNames[(int)eTable]);
            oTable.top();
            oTable.select("ID_IDX");
            if (oTable.seek((String)strID) != 0)
            {
                oTable.close();
                return null;
            }

            //read all infomation
            oInfo = ReadRecord(oTable);

            oTable.close();
            return oInfo;
        }


        /// <summary>
        /// Parses a date string from the engine in m_strCodeBaseDateFormat and cuts anything past
        /// the pattern's 16 characters. Unlike ReadRecord, which falls back to MinValue, a bad
        /// value here gives DateTime.MaxValue, so a CompareTo(DateTime.Now) &lt; 0 test such as the
        /// one in GetNextFailedGroupingToSend treats it as not yet due.
        /// </summary>
        public static DateTime ParseDBDate(String strDBTime)
        {
            try
            {
                if (strDBTime.Length > m_strCodeBaseDateFormat.Length)
                {
                    strDBTime = strDBTime.Remove(m_strCodeBaseDateFormat.Length, strDBTime.Length - m_strCodeBaseDateFormat.Length);
                }
                return DateTime.ParseExact(strDBTime, m_strCodeBaseDateFormat, CultureInfo.CurrentCulture);
            }
            catch
            {
                return DateTime.MaxValue;
            }
        }

		#endregion

		#region Member Email Functions

		/// <summary>
		/// Check it email is unique in database
		/// </summary>
		/// <param name="strEmail">Checked email</param>
        public void CheckNewEmail(String strEmail)
		{
            // Check for valid email format
            if ( Tools.ValidateEmail( strEmail ) == false )
            {
                // The checks run in order and stop at the first failure: address format, the
                // system sender address, list addresses, then member addresses.
                throw new ArgumentException( "Invalid format of email address" );
            }

            // Check if this email is assigned as systems email.
            if(AML.Instance.MailFromAddress.ToLower().Equals(strEmail.ToLower()))
                throw new UniqueException("The email is assigned as a system email");

			//First look for a list
			CodeBase.Code4 oCodeBase = CodeBase;
			// Any match in the two lookups below throws UniqueException, so the method returns
			// normally only when the address is free.
			CodeBase.Data4 oListTable = new CodeBase.Data4();

			//open table
			oListTable.open(ref oCodeBase, TableNames[(int)Tables.List]);
			try
			{
				oListTable.top();
				oListTable.select("Email_IDX");
				// The list lookup is an exact seekN on Email_IDX, while the member lookup below
				// compares hashes of the lower-cased address.
				if(oListTable.seekN(strEmail, 129) == 0)
				{
					oListTable.close();
					throw new UniqueException("The email is assigned to a List");
				}
			}
			finally
			{
				oListTable.close();
			}

			//second Look for a member
            CodeBase.Data4 oMemberTable = new CodeBase.Data4();

			oMemberTable.open(ref oCodeBase, TableNames[(int)Tables.MemberEmail]);
			try
			{
				oMemberTable.top();
				oMemberTable.select("EmailH_IDX");
				// EmailH_IDX is sought with the same lower-cased hash that AddMemberEmail stores
				// in EmailHash.
				if(oMemberTable.seek(strEmail.ToLower().GetHashCode()) == 0)
				{
					oMemberTable.close();
					throw new UniqueException("The email is assigned to a Member");
				}
			}
			finally
			{
				oMemberTable.close();
			}
		}

		/// <summary>
		/// Addd member email record
		/// </summary>
		/// <param name="nID">Id of user to which email will be assigned</param>
		/// <param name="strEmail">EMail that must be set</param>
		/// <returns>Created assignment</returns>
		public Hashtable AddMemberEmail(int nID, String strEmail)
		{
			// The public form lets AddMemberEmail pick the order: -1 places the new address after
			// the member's existing ones.
			return AddMemberEmail(nID, strEmail, -1);
		}

		/// <summary>
		/// Addd member email record. Used by AddMember function only
		/// </summary>
		/// <param name="nID">Id of user to which email will be assigned</param>
		/// <param name="strEmail">EMail that must be set</param>
		/// <param name="nOrder">Order of this email. Must be less then 0 if email is first</param>
		/// <returns>Created assignment</returns>
		private Hashtable AddMemberEmail(int nID, String strEmail, int nOrder)
		{
			// An nOrder below 0 means the address goes after the highest existing Order. Any other
			// value is stored as the Order exactly; nOrd is set one lower because Order is written
			// as nOrd + 1.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oMemberEmailTable = new CodeBase.Data4();
			CodeBase.Field4 oField;

			//open table
			oMemberEmailTable.open(ref oCodeBase, TableNames[(int)Tables.MemberEmail]);
			oMemberEmailTable.top();
			oMemberEmailTable.select("Member_IDX");

			//Create a new member with single email
			int nOrd = 0;
			int nRes;
			//If order is passed as parameter then autogenerated order stays 0
			if(nOrder<0)
			{
				oField = new CodeBase.Field4(oMemberEmailTable, "Order");
				nRes = oMemberEmailTable.seek(nID);
				// Walks every MemberEmail row of this member through Member_IDX and keeps the
				// largest Order. With existing Orders 1 and 3 the new row gets 4, and a member
				// with no rows gets 1.
				while(nRes == 0)
				{
					if(oField.getInt() > nOrd)
						nOrd = oField.getInt();
					nRes = oMemberEmailTable.seekNext(nID);
				}
			}
			else
				nOrd = nOrder - 1;
			
			oMemberEmailTable.appendStart();
			oMemberEmailTable.blank();
			oField = new CodeBase.Field4(oMemberEmailTable, "Member");
			oField.assignInt(nID);
			oField = new CodeBase.Field4(oMemberEmailTable, "Email");
			oField.assign(strEmail.Trim());
			oField = new CodeBase.Field4(oMemberEmailTable, "EmailHash");
			// EmailHash uses String.GetHashCode on the lower-cased address, matching the seeks in
			// CheckNewEmail and FindMemberByEmail.
			oField.assignInt(strEmail.ToLower().GetHashCode());
			oField = new CodeBase.Field4(oMemberEmailTable, "Order");
			oField.assignInt(nOrd + 1);
			oField = new CodeBase.Field4(oMemberEmailTable, "Failures");
			oField.assignInt(0);
			oField = new CodeBase.Field4(oMemberEmailTable, "LastFail");
			// A new address starts with Failures at 0 and LastFail at DateTime.MinValue.
			oField.assignDateTime(DateTime.MinValue.ToString(m_strCodeBaseDateFormat));

			oMemberEmailTable.append();

			//open again read an information
			Hashtable oInfo = ReadRecord(oMemberEmailTable);
			oMemberEmailTable.close();

			//hacking some fields
			return TransformMembersEmailHash(oInfo);
		}

		/// <summary>
		/// Get main member email 
		/// </summary>
		/// <param name="nID">Member records id</param>
		/// <returns>Email</returns>
		public String GetMemberMainEmail(int nID)
		{
			// The seek key is the member ID right-aligned in 10 characters, so member 42 is sought
			// as eight spaces followed by 42. With no Order 1 row the result is null.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();

			//open table
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberEmail]);
			oTable.top();
			oTable.select("MainEm_IDX");

			if(oTable.seek(nID.ToString().PadLeft(10)) != 0)
			{
				oTable.close();
				return null;
			}

			//read data
			CodeBase.Field4memo oEmail = new CodeBase.Field4memo(oTable, "Email");
			String strEmail = oEmail.str();
			oTable.close();

			return strEmail;
		}

		/// <summary>
		/// Get all member's emails
		/// </summary>
		/// <param name="nUID">Member records id</param>
		/// <returns>Array of emails in order</returns>
		public ArrayList GetMembersEmails(int nUID)
		{
			// Returns one hash per MemberEmail row of the member in Member_IDX order. That tag is
			// keyed by member only, so the rows are not sorted by their Order field; an unknown
			// member gives an empty list.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();

			//open table
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberEmail]);
			oTable.top();
			oTable.select("Member_IDX");
			ArrayList aEmails = new ArrayList();

			int nRes = oTable.seek(nUID);
			while(nRes == 0)
			{
				aEmails.Add(TransformMembersEmailHash(ReadRecord(oTable)));
				nRes = oTable.seekNext(nUID);
			}

			oTable.close();

			return aEmails; 
		}

		/// <summary>
		/// This function only changes members emails and sets ordering of these emails according to aEmails values
		/// </summary>
		/// <param name="nUID">Member records id</param>
		/// <param name="aEmails">Strings = new emails</param> 
		public void ChangeMembersEmailsSet(int nUID, String[] aEmails)
		{
			// Makes the member's addresses equal to aEmails, with each Order set to the address's
			// position plus 1. Kept addresses keep their row and only get a new Order, dropped
			// ones are deleted, and the rest are appended afterwards. The caller's array is
			// changed: matched entries are set to empty strings.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			CodeBase.Field4 oEmailField;
			CodeBase.Field4 oOrder;
			String strEmail;

			//open table
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberEmail]);
			oTable.top();
			oTable.select("Member_IDX");

			//lock all files
			oTable.lockAll();

			//fill out all emails and redefine orders
			int nRes = oTable.seek(nUID);
			while(nRes == 0)
			{
				oEmailField = new CodeBase.Field4(oTable, "Email");
				// The stored text is lower-cased and trimmed, and each entry of aEmails is
				// lower-cased, so the match ignores case.
				strEmail = oEmailField.str().ToLower().Trim();

				int nCounter;
				for(nCounter=0; nCounter<aEmails.Length; nCounter++)
				{
					if(aEmails[nCounter].ToLower().Equals(strEmail))
					{
						//this email was used previously
						oOrder = new CodeBase.Field4(oTable, "Order");
						oOrder.assignInt(nCounter + 1);

						//set correspondent field to ""
						aEmails[nCounter] = "";
						//set cycle to out
						break;
					}
				}
				// The loop ran to the end without a match, so this stored address is not in the
				// new set.
				if(nCounter>=aEmails.Length)
				{
					//this email wasnt used - erase it
					oTable.deleteRec();
				}

				nRes = oTable.seekNext(nUID);
			}
			// pack removes the rows marked by deleteRec; it runs even when nothing was deleted.
			oTable.pack();

			//unlock all files
			oTable.unlock();
			oTable.close();

			// Entries that are still non-empty are new addresses and are added with their position
			// as Order. For existing a and b and aEmails [b, c], b gets Order 1, a is deleted, and
			// c is added with Order 2.
			for(int i=0; i<aEmails.Length; i++)
			{
				//add all new emails
				if(!Tools.IsEmpty(aEmails[i]))
					AddMemberEmail(nUID, aEmails[i], i + 1);
			}
		}
		
		/// <summary>
		/// Affect email member sending procedure to negative or positive depend on sending results email counter
		/// </summary>
		/// <param name="nUID">Member ID</param>
		/// <param name="strUsedEmail">Email that was used</param>
		/// <param name="bResult">True - if successfull</param>
		/// <returns>True if sethod was successful</returns>
		public bool SendingEmailResult(int nUID, String strUsedEmail, bool bResult)
		{
			// Records the outcome of one send to one of the member's addresses: success sets
			// Failures to 0, failure adds 1, and LastFail gets the current time either way.
			// Returns false when none of the member's rows holds that address.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			CodeBase.Field4 oFailures; //number of user failures
			CodeBase.Field4 oLastFail;
			CodeBase.Field4 oEmail; //Email

			// open table
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberEmail]);
			oTable.top();
			oTable.select("Member_IDX");
			oEmail = new CodeBase.Field4(oTable, "Email");

			//Make all emails to be properly 129 characters length
			strUsedEmail = strUsedEmail.ToLower().PadRight(129, ' ');

			int nRes = oTable.seek(nUID);
			while(nRes == 0)
			{
				// The field's text is compared at its 129-character width, which is why
				// strUsedEmail was lower-cased and space-padded to 129 above.
				if(strUsedEmail.Equals(oEmail.str().ToLower()))
				{
					//this email was sent to
					oTable.lockAll();
					oFailures = new CodeBase.Field4(oTable, "Failures");
					if(bResult)
					{
						oFailures.assignInt(0);
					}
					else
					{
						oFailures.assignInt(oFailures.getInt() + 1);
					}
					oLastFail = new CodeBase.Field4(oTable, "LastFail");
					oLastFail.assignDateTime(DateTime.Now.ToString(m_strCodeBaseDateFormat));

					//unlock record
					oTable.unlock();
					//close data table
					oTable.close();
					return true;
				}
				nRes = oTable.seekNext(nUID);
			}
			oTable.close();
			return false;
		}

		/// <summary>
		/// Hack incoming hashtable to accord object structure
		/// </summary>
		/// <param name="oParams">Inclominho params assotiation</param>
		/// <returns>Hacked params</returns>
		private Hashtable TransformMembersEmailHash(Hashtable oParams)
		{
			// Returns the hash unchanged; MemberEmail rows need no conversion, but every
			// MemberEmail read passes through here.
			return oParams;
		}

        /// <summary>
        /// Finds the member that owns an address through EmailH_IDX and returns GetMemberInfo for
        /// the first matching row, or null when no row has that hash.
        /// </summary>
        public Hashtable FindMemberByEmail(String strEmail)
        {
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();

			//open table
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberEmail]);
			oTable.top();
			oTable.select("EmailH_IDX");
			if(oTable.seek(strEmail.ToLower().GetHashCode()) != 0)
            {
				oTable.close();
                return null;
            }

			CodeBase.Field4 oID = new CodeBase.Field4(oTable, "Member");
            int nID = oID.getInt();
			oTable.close();

            return GetMemberInfo(nID);
        }
		#endregion

		#region Member Functions

        public Hashtable GetMemberInfo(int nID)
        {
            // A null result from GetObjectInfo passes through TransformMemberHash as null.
            return TransformMemberHash(GetObjectInfo(Tables.Member, nID));
        }

		/// <summary>
		/// Load info about all users in database
		/// </summary>
		/// <returns>Collection of Hastables</returns>
		public ArrayList GetMembers()
		{
            // Walks the Member table in record order with no tag selected. It leaves out the
            // template row with ID 0, which CreateMember copies, and any other non-positive ID.
            CodeBase.Code4 oCodeBase = CodeBase;
            ArrayList oMembers;
            CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.Member]);

			try
			{
                oTable.top();
                oMembers = new ArrayList(oTable.recCount());

                CodeBase.Field4 oID = new CodeBase.Field4(oTable, "ID");

                // An empty table gives capacity 0, so the walk is skipped and an empty list is
                // returned.
                if (oMembers.Capacity > 0)
                {
                    int nRes = 0;
                    while (nRes == 0)
                    {
                        if (oID.getInt() > 0)
                        {
                            oMembers.Add(TransformMemberHash(ReadRecord(oTable)));
                        }
                        // skip returns nonzero once it moves past the last record, which ends the
                        // loop.
                        nRes = oTable.skip();
                    }
                }
                return oMembers;
			}
			finally
			{
				oTable.close();
			}
		}

        public ArrayList GetMembers(int nStartIndex, int nCount)
        {
            CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Data4 oTable = new CodeBase.Data4();
            oTable.open(ref oCodeBase, TableNames[(int)Tables.Member]);

            try
            {
                // The start index is shifted by one to step over the first record, which is the
                // template member that CreateMember writes before the first real one. For recCount
                // 25, nStartIndex 20 and nCount 10, the index becomes 21; 21 + 10 is past 25, so
                // nCount becomes 4.
                nStartIndex++;

                int nTotalRecs = oTable.recCount();
                if (nStartIndex >= nTotalRecs)
                {
                    return new ArrayList();
                }

                if (nStartIndex + nCount > nTotalRecs)
                {
                    nCount = nTotalRecs - nStartIndex;
                }

                ArrayList oMembers = new ArrayList(nCount);

                CodeBase.Field4 oID = new CodeBase.Field4(oTable, "ID");
                if (oMembers.Capacity > 0)
                {
                    oTable.top();
                    // skip(nStartIndex) moves that many records forward from the top. Rows with ID
                    // 0 or below are still passed over and do not count toward nCount.
                    oTable.skip(nStartIndex);
                    int nRes = 0;
                    int nCounter = 0;
                    while (nRes == 0)
                    {
                        if (oID.getInt() > 0)
                        {
                            oMembers.Add(TransformMemberHash(ReadRecord(oTable)));
                            if (++nCounter >= nCount)
                            {
                                return oMembers;
                            }
                        }
                        nRes = oTable.skip();
                    }
                }
                return oMembers;
            }
            finally
            {
                oTable.close();
            }
        }

        public int CountMembers()
        {
            CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Data4 oTable = new CodeBase.Data4();
            oTable.open(ref oCodeBase, TableNames[(int)Tables.Member]);

            try
            {
                // One record is subtracted for the template member with ID 0.
                return oTable.recCount() - 1;
            }
            finally
            {
                oTable.close();
            }
        }

		/// <summary>
		/// Get number of members
		/// </summary>
		/// <returns>Number of members</returns>
		public int GetNumOfMembers()
		{
            CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Data4 oTable = new CodeBase.Data4();

            oTable.open(ref oCodeBase, TableNames[(int)Tables.Member]);
			try
			{
				// The same count as CountMembers: the template row is excluded.
				return oTable.recCount() - 1;
			}
			finally
			{
				oTable.close();
			}
		}

		/// <summary>
		/// Create new member record in database
		/// </summary>
		/// <param name="strEmail">Email that will be assigned as main one</param>
		/// <param name="strFullName">Full name that will be assigned to this user</param>
		/// <returns>Hashtable with all data</returns>
		public Hashtable CreateMember(string strEmail, string strFullName)
		{
			// A non-empty email creates a real member from a copy of the template row (ID 0),
			// building the template first if it is missing. An empty email builds the template
			// values themselves.
			Hashtable oParams;
			if(!Tools.IsEmpty(strEmail))
			{
				//generate params
				oParams = GetMemberInfo(0);
				if(oParams == null)
				{
                    // The recursive call with an empty email appends the template row and returns
                    // its hash, which becomes the starting values here.
                    oParams = CreateMember("", "");
				}
				// The ID comes from the Member.DBF counter, so real IDs start at 1 while the
				// template keeps 0.
				oParams["ID"] = GetNextID(Tables.Member);
				oParams["EMAIL"] = strEmail;
				oParams["FULLNAME"] = strFullName;

				//generate random seed
				System.Security.Cryptography.RandomNumberGenerator oRandom = System.Security.Cryptography.RandomNumberGenerator.Create();
				// The seed is 32 bytes from the cryptographic random generator, new for every
				// member.
				byte[] aSeed = new byte[32];
				oRandom.GetBytes(aSeed);
				oParams["SEED"] = aSeed;
			}
			else
			{
				//Create default user
				oParams = new Hashtable();
				// These are the template defaults. Every later member starts from them, because
				// the branch above copies the template row.
				oParams["ID"] = 0;
				oParams["EMAIL"] = "";
				oParams["FULLNAME"] = "";
				oParams["ADAPTFREQ"] = 20;
				oParams["MSGAGGRMOD"] = Member.MessageAggregationMethods.ContinuosText;
				oParams["SUCCPOSTS"] = 0;
				oParams["SELFMODREQ"] = false;
				oParams["NEXTADAPT"] = DateTime.MinValue;
				oParams["SEED"] = new byte[0];
				oParams["PHOTO"] = new byte[0];
				oParams["MMBRAUXI01"] = 0;
				oParams["PASSWORD"] = new byte[0];
				oParams["SENDFORMAT"] = Member.SendFormats.Alternative;
				oParams["SENDIMGOPT"] = Member.SendImageOptions.Any;
				oParams["RCVOWN"] = true;
				oParams["CHARSET"] = UTF8Encoding.UTF8.CodePage;
				oParams["SHOWHLPEDI"] = true;
				oParams["SHOWHLPSET"] = true;
				oParams["USEFORMS"] = 0;
			}
			
			// From here both branches share the same writes. oParams holds the same upper-case
			// keys that TransformMemberHash uses, with enums and bools already converted for the
			// template copy.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.Member]);
			oTable.appendStart();
			oTable.blank();
			CodeBase.Field4 oField = new CodeBase.Field4(oTable, "ID");
			oField.assignInt((int)oParams["ID"]);
			oField = new CodeBase.Field4(oTable, "MMBRAUXI01");
			oField.assignInt((int)oParams["MMBRAUXI01"]);
			oField = new CodeBase.Field4(oTable, "AdaptFreq");
			oField.assignInt((int)oParams["ADAPTFREQ"]);
			oField = new CodeBase.Field4(oTable, "MsgAggrMod");
			// Enum values are unboxed to int and written as their digit text, and bools are
			// written as "1" or "0", the forms TransformMemberHash parses back.
			oField.assign(((int)oParams["MSGAGGRMOD"]).ToString());
			oField = new CodeBase.Field4(oTable, "SuccPosts");
			oField.assignInt((int)oParams["SUCCPOSTS"]);
			oField = new CodeBase.Field4(oTable, "SelfModReq");
			oField.assign(((bool)oParams["SELFMODREQ"])?"1":"0");
			oField = new CodeBase.Field4(oTable, "NextAdapt");
			oField.assignDateTime(((DateTime)oParams["NEXTADAPT"]).ToString(m_strCodeBaseDateFormat));
			CodeBase.Field4memo oMemo = new CodeBase.Field4memo(oTable, "FullName");
			byte[] aData;
			// FullName is stored as UTF-8 bytes, matching the decoding in TransformMemberHash.
			aData = (new UTF8Encoding()).GetBytes((string)oParams["FULLNAME"]);
			oMemo.assignBytes(aData, (uint)aData.Length);
			oMemo = new CodeBase.Field4memo(oTable, "Seed");
			aData = (byte[])oParams["SEED"];
			oMemo.assignBytes(aData, (uint)aData.Length);
			oMemo = new CodeBase.Field4memo(oTable, "Photo");
			aData = (byte[])oParams["PHOTO"];
			oMemo.assignBytes(aData, (uint)aData.Length);
			oMemo = new CodeBase.Field4memo(oTable, "Password");
			aData = (byte[])oParams["PASSWORD"];
			oMemo.assignBytes(aData, (uint)aData.Length);
			oField = new CodeBase.Field4(oTable, "SendFormat");
			oField.assign(((int)oParams["SENDFORMAT"]).ToString());
			oField = new CodeBase.Field4(oTable, "SendImgOpt");
			oField.assign(((int)oParams["SENDIMGOPT"]).ToString());
			oField = new CodeBase.Field4(oTable, "RcvOwn");
			oField.assign(((bool)oParams["RCVOWN"])?"1":"0");
			oField = new CodeBase.Field4(oTable, "CharSet");
			oField.assignInt((int)oParams["CHARSET"]);
			oField = new CodeBase.Field4(oTable, "ShowHlpEdi");
			oField.assign(((bool)oParams["SHOWHLPEDI"])?"1":"0");
			oField = new CodeBase.Field4(oTable, "ShowHlpSet");
			oField.assign(((bool)oParams["SHOWHLPSET"])?"1":"0");
			oField = new CodeBase.Field4(oTable, "UseForms");
			oField.assignInt(0);
			// The address row is written to MemberEmail before this member row is appended; for
			// the template the address is the empty string.
			AddMemberEmail((int)oParams["ID"], strEmail);
			// The hash is read from the record buffer holding the values assigned above, before
			// append commits the new row.
			Hashtable oInfo = ReadRecord(oTable);
			oTable.append();
			oTable.close();

			return TransformMemberHash(oInfo);
		}

		/// <summary>
		/// Merge all member's data from one member to another
		/// </summary>
		/// <param name="nUID">To unite</param>
		/// <param name="nMergedMember">That one will be deleted</param>
		public void MergeMemberMessages(int nUID, int nMergedMember)
		{
			// Folds member nMergedMember into nUID and then deletes it. First the merged member's
			// MemberWaybill rows are dropped. Then its messages, addresses, list supervisions and
			// AML admin role move to nUID, and groupings addressed to it are dropped. Its Member
			// rows are deleted last. Each table is locked with lockAll while it is changed, and
			// packed only when rows were deleted.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			bool bSchanged = false;

			//Search for Member in MemberWaybill 
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberWaybill]);
			bSchanged = false;
			//open table
			oTable.top();
			oTable.lockAll();
            CodeBase.Field4 oField = new CodeBase.Field4(oTable, "Member");
			// No MemberWaybill tag is keyed on Member alone, so the table is scanned record by
			// record.
			if(oTable.recCount()>0)
			{
				int nRes = 0;
				while(nRes == 0)
				{
					if(oField.getInt() == nMergedMember)
					{
						oTable.deleteRec();
						bSchanged = true;
					}
					nRes = oTable.skip();
				}
			}
			if(bSchanged)
				oTable.pack();
			oTable.unlock();
			oTable.close();

			//Search for Sender in Messages
			oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.Message]);
			bSchanged = false;
			//open table
			oTable.top();
			oTable.lockAll();
			oTable.select("Sender_IDX");
			oField = new CodeBase.Field4(oTable, "sender");
			if(oTable.recCount()>0)
			{
				// Sender_IDX finds only this member's messages, and each of them gets nUID as
				// Sender.
				int nRes = oTable.seek(nMergedMember);
				while(nRes == 0)
				{
					oField.assignInt(nUID);
					nRes = oTable.seekNext(nMergedMember);
				}
			}
			oTable.unlock();
			oTable.close();

			//Search for members in MemberEmail
			oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberEmail]);
			bSchanged = false;
			//open table
			oTable.top();
			oTable.lockAll();
			oTable.select("Member_IDX");
			oField = new CodeBase.Field4(oTable, "member");
			if(oTable.recCount()>0)
			{
				// The merged member's addresses are reassigned to nUID rather than deleted, so
				// FindMemberByEmail now resolves them to the surviving member.
				int nRes = oTable.seek(nMergedMember);
				while(nRes == 0)
				{
					oField.assignInt(nUID);
					nRes = oTable.seekNext(nMergedMember);
				}
			}
			oTable.unlock();
			oTable.close();

			//Search for members in list
			oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.List]);
			bSchanged = false;
			//open table
			oTable.top();
			oTable.lockAll();
			// The List and AML tables are walked in full, and only Supervisor or Admin values
			// equal to the merged ID are rewritten.
			oField = new CodeBase.Field4(oTable, "supervisor");
			if(oTable.recCount()>0)
			{
				int nRes = 0;
				while(nRes == 0)
				{
					if(oField.getInt() == nMergedMember)
						oField.assignInt(nUID);
					nRes = oTable.skip();
				}
			}
			oTable.unlock();
			oTable.close();

			//Search for members in AML settings
			oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.AML]);
			bSchanged = false;
			//open table
			oTable.top();
			oTable.lockAll();
			oField = new CodeBase.Field4(oTable, "admin");
			if(oTable.recCount()>0)
			{
				int nRes = 0;
				while(nRes == 0)
				{
					if(oField.getInt() == nMergedMember)
						oField.assignInt(nUID);
					nRes = oTable.skip();
				}
			}
			oTable.unlock();
			oTable.close();

			//Search for recipient field in Grouping
			oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.Grouping]);
			bSchanged = false;
			//open table
			oTable.top();
			oTable.lockAll();
			// Groupings addressed to the merged member are deleted, not reassigned.
			oField = new CodeBase.Field4(oTable, "Recipient");
			if(oTable.recCount()>0)
			{
				int nRes = 0;
				while(nRes == 0)
				{
					if(oField.getInt() == nMergedMember)
					{
						oTable.deleteRec();
						bSchanged = true;
					}
					nRes = oTable.skip();
				}
			}
			if(bSchanged)
				oTable.pack();
			oTable.unlock();
			oTable.close();

			//Finally Search for Member in Members and Delete all records with that ID
			oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.Member]);
			bSchanged = false;
			//open table
			oTable.top();
			oTable.lockAll();
			oTable.select("ID_IDX");
			// Every Member row with the merged ID is removed last, after the tables above no
			// longer point at it.
			int nR1 = oTable.seek(nMergedMember);
			while(nR1 == 0)
			{
				oTable.deleteRec();
				bSchanged = true;
				nR1 = oTable.seekNext(nMergedMember);
			}
			if(bSchanged)
				oTable.pack();
			oTable.unlock();
			oTable.close();
		}

		/// <summary>
		/// Hack incoming hashtable to accord object structure
		/// </summary>
		/// <param name="oParams">Inclominho params assotiation</param>
		/// <returns>Hacked params</returns>
		private Hashtable TransformMemberHash(Hashtable oParams)
		{
			// A null hash, as from a failed lookup, comes back as null. The one-character fields
			// arrive from ReadRecord as strings, and each is parsed to an int and turned into a
			// bool (1 is true) or an enum. A blank field makes int.Parse throw FormatException, so
			// every row needs these fields set, as CreateMember does.
			if(oParams == null)
				return null;
			// FullName is stored as bytes and becomes a UTF-8 string here.
			if(oParams["FULLNAME"] != null)
				oParams["FULLNAME"] = (new UTF8Encoding()).GetString((byte[])oParams["FULLNAME"]);
			oParams["SELFMODREQ"] = (int.Parse((String)oParams["SELFMODREQ"]) == 1)?true:false;
			oParams["SENDFORMAT"] = (Member.SendFormats)int.Parse((String)oParams["SENDFORMAT"]);
			oParams["MSGAGGRMOD"] = (Member.MessageAggregationMethods)int.Parse((String)oParams["MSGAGGRMOD"]);
			oParams["SENDIMGOPT"] = (Member.SendImageOptions)int.Parse((String)oParams["SENDIMGOPT"]);
			oParams["RCVOWN"] = (int.Parse((String)oParams["RCVOWN"]) == 1)?true:false;
			oParams["SHOWHLPEDI"] = (int.Parse((String)oParams["SHOWHLPEDI"]) == 1)?true:false;
			oParams["SHOWHLPSET"] = (int.Parse((String)oParams["SHOWHLPSET"]) == 1)?true:false;
			oParams["USEFORMS"] = (int.Parse((String)oParams["USEFORMS"]) == 1)?true:false;

			return oParams;
		}

		#endregion

		#region Message Functions

		/// <summary>
		/// Load info about message
		/// </summary>
		/// <param name="nID">Message ID</param>
		/// <returns>Hastable with messages properties</returns>
		public Hashtable GetMessageInfo(int nID)
		{
			// Reads the message row by ID without the field named Source, then converts it in
			// place with TransformMessageHash; returns null when no message has that ID.
			CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Data4 oTable = new CodeBase.Data4();
            Hashtable oInfo;

			//open table
			oTable.open(ref oCodeBase, TableNames[(int)Tables.Message]);
			oTable.top();
			oTable.select("ID_IDX");
			if(oTable.seek(nID) != 0)
			{
				oTable.close();
				return null;
			}

			//read all infomation
			oInfo = ReadRecord(oTable, "Source");

			oTable.close();
			TransformMessageHash(oInfo);
			return oInfo;
		}

		/// <summary>
		/// Create empty message record in database
		/// </summary>
		/// <returns>Hastable with messages properties</returns>
		public Hashtable CreateMessage()
		{
			//get new record next it and blank it
			int nNewID = GetNextID(Tables.Message);
			// The ID is reserved from the Message.DBF counter before the table is opened, so the
			// counter has already moved on even if the append fails.
			DateTime dTime = DateTime.Now;

			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.Message]);
			oTable.appendStart();
			oTable.blank();
			CodeBase.Field4 oField = new CodeBase.Field4(oTable, "ID");
			oField.assignInt(nNewID);
			// MID_IDX is unique: until SetMID, and for good when the mail has no Message-ID, the
			// MID is the bracketed ID, which no parsed Message-ID (brackets stripped) can match.
			oField = new CodeBase.Field4(oTable, "MID");
			oField.assign("<" + nNewID + ">");
			oField = new CodeBase.Field4(oTable, "Authentic");
			oField.assignInt(0);
			oField = new CodeBase.Field4(oTable, "SMIMESig");
			oField.assignInt(1);
			oField = new CodeBase.Field4(oTable, "Encryption");
			oField.assignInt(1);
			oField = new CodeBase.Field4(oTable, "Type");
			oField.assignInt(0);
			oField = new CodeBase.Field4(oTable, "Sender");
			oField.assignInt(0);
			oField = new CodeBase.Field4(oTable, "Created");
			// Created gets the time at which this method ran.
			oField.assignDateTime(dTime.ToString(m_strCodeBaseDateFormat));
			oField = new CodeBase.Field4(oTable, "Size");
			oField.assignInt(0);
			oField = new CodeBase.Field4(oTable, "SuccPosted");
			// SuccPosted starts as the flag "0", which is read back as false.
			oField.assign("0");
			oTable.append();

			//open again read an information
			Hashtable oInfo = ReadRecord(oTable);
			oTable.close();

			//hacking some fields
			return TransformMessageHash(oInfo);

		}

		/// <summary>
		/// Retrieve message's sending source
		/// </summary>
		/// <param name="nID">Message ID</param>
		/// <returns>Sendable source of message</returns>
		public byte[] GetMessageSourceForSending(int nID)
		{
			// Returns the SourceSend memo as raw bytes: an empty array when the memo is empty, or
			// null when no message has that ID.
			CodeBase.Data4 oTable = FindID(Tables.Message, nID);
			if(oTable == null)
			{
				return null;
			}

			CodeBase.Field4memo oSource = new CodeBase.Field4memo(oTable, "SOURCESEND");

			byte[] aData = new byte[oSource.len()];
			oSource.bytes(aData, (uint)aData.Length);
			oTable.close();

			return aData;
		}

		/// <summary>
		/// Retrieve message source
		/// </summary>
		/// <param name="nID">Message ID</param>
		/// <returns>Source of message</returns>
		public byte[] GetMessageSource(int nID)
		{
			// Same as GetMessageSourceForSending, for the Source memo.
			CodeBase.Data4 oTable = FindID(Tables.Message, nID);
			if(oTable == null)
			{
				return null;
			}

			CodeBase.Field4memo oSource = new CodeBase.Field4memo(oTable, "SOURCE");

			byte[] aData = new byte[oSource.len()];
			oSource.bytes(aData, (uint)aData.Length);
			oTable.close();

			return aData;
		}

		/// <summary>
		/// Looks up a message by its MID text on MID_IDX and returns null when none matches.
		/// </summary>
		public Hashtable FindMessageForMID(String strMID)
		{
			CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Data4 oTable = new CodeBase.Data4();
            Hashtable oInfo;

			//open table
			oTable.open(ref oCodeBase, TableNames[(int)Tables.Message]);
			oTable.top();
			oTable.select("MID_IDX");
			if(oTable.seekN(strMID, 30) != 0)
			{
				oTable.close();
				return null;
			}

			//read all infomation
			oInfo = ReadRecord(oTable, "SOURCE");

			oTable.close();
			TransformMessageHash(oInfo);
			return oInfo;
		}

		/// <summary>
		/// Hack incoming hashtable to accord object structure
		/// </summary>
		/// <param name="oParams">Inclominho params assotiation</param>
		/// <returns>Hacked params</returns>
		private Hashtable TransformMessageHash(Hashtable oParams)
		{
			// Changes the hash in place and also returns it. There is no null check, so callers
			// pass only hashes from a found row. The one-character codes become enums and
			// SuccPosted becomes a bool.
			oParams["TYPE"] = (MessageType)int.Parse((String)oParams["TYPE"]);
			oParams["AUTHENTIC"] = (AuthenticationMethod)int.Parse((String)oParams["AUTHENTIC"]);
			oParams["ENCRYPTION"] = (SecureMail.StateOfEncryption)int.Parse((String)oParams["ENCRYPTION"]);
			oParams["SMIMESIG"] = (SecureMail.StateOfSignature)int.Parse((String)oParams["SMIMESIG"]);
			oParams["SUCCPOSTED"] = (int.Parse((String)oParams["SUCCPOSTED"]) == 1)?true:false;
			// Subject stays null when it is absent and is otherwise decoded from UTF-8 bytes.
			if(oParams["SUBJECT"] != null)
				oParams["SUBJECT"] = (new UTF8Encoding()).GetString((byte[])oParams["SUBJECT"]);
			return oParams;
		}

		#endregion

		#region Message Waybill Functions
		
		/// <summary>
		/// Retrieve message waybill info
		/// </summary>
		/// <param name="nID">message id</param>
		/// <returns>Hashtable with all params taken from database</returns>
		public Hashtable GetMessageWaybillInfoForMessage(int nID)
		{
			// ID_IDX of MessageWaybill is keyed on the Message field, so nID is a message ID; the
			// result is null when the message has no waybill.
			CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Data4 oTable = new CodeBase.Data4();
            Hashtable oInfo;

			//open table
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MessageWaybill]);
			oTable.top();
			oTable.select("ID_IDX");
			if(oTable.seek(nID) != 0)
			{
				oTable.close();
				return null;
			}

			//read all infomation
			oInfo = ReadRecord(oTable);
			oTable.close();

			TransformMessageWaybillHash(oInfo);
			return oInfo;
		}

		/// <summary>
		/// Create new message waybill record in database
		/// </summary>
		/// <param name="nMessageID">ID of waybill's message</param>
		/// <returns>Hashtable with created properties</returns>
		public Hashtable CreateMessageWaybill(int nMessageID)
		{
			// Appends the waybill in the Created state, with SelfModer at DateTime.MinValue and
			// Timeout at DateTime.MaxValue, then returns the row as read back.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MessageWaybill]);
			oTable.appendStart();
			oTable.blank();
			CodeBase.Field4 oField = new CodeBase.Field4(oTable, "Message");
			oField.assignInt(nMessageID);
			oField = new CodeBase.Field4(oTable, "State");
			oField.assign(((int)MessageWaybill.States.Created).ToString());
			oField = new CodeBase.Field4(oTable, "SelfModer");
			oField.assignDateTime(DateTime.MinValue.ToString(m_strCodeBaseDateFormat));
			oField = new CodeBase.Field4(oTable, "Timeout");
			oField.assignDateTime(DateTime.MaxValue.ToString(m_strCodeBaseDateFormat));
			oField = new CodeBase.Field4(oTable, "PostInced");
			oField.assign("0");
			oTable.append();
			Hashtable oInfo = ReadRecord(oTable);
			oTable.close();

			return TransformMessageWaybillHash(oInfo);
		}

		/// <summary>
		/// Hack incoming hashtable to accord object structure
		/// </summary>
		/// <param name="oParams">Inclominho params assotiation</param>
		/// <returns>Hacked params</returns>
		private Hashtable TransformMessageWaybillHash(Hashtable oParams)
		{
			// There is no null check: callers pass only hashes from a found or just-created row.
			oParams["STATE"] = (MessageWaybill.States)int.Parse((String)oParams["STATE"]);
			oParams["POSTINCED"] = (int.Parse((String)oParams["POSTINCED"]) == 1)?true:false;
			
			return oParams;
		}
		#endregion

		#region ListWaybill

		/// <summary>
		/// Returns the list waybills in the WaitingForModeration state whose Timeout is already
		/// earlier than now. Equal to now does not yet count.
		/// </summary>
		public ArrayList GetListWaybillsReachedTimeout()
		{
			ArrayList aRetVal = new ArrayList();
            CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Data4 oTable = new CodeBase.Data4();

			//open table
			oTable.open(ref oCodeBase, TableNames[(int)Tables.ListWaybill]);
			oTable.top();
			oTable.select("TQ_IDX");
            CodeBase.Field4 oTimeout = new CodeBase.Field4(oTable, "Timeout");
			
			String strTmp = ((int)ListWaybill.States.WaitingForModeration).ToString();
			// TQ_IDX holds only waiting rows keyed by State, so seeking the state text lands on
			// the first of them and seekNext with the same key visits the rest.
			int nRes = oTable.seek(strTmp);
			while(nRes == 0)
			{
				// The Timeout text is cut to the pattern's 16 characters before parsing.
				// ParseExact has no fallback here, so an unparsable Timeout throws out of this
				// method.
				String strValue = oTimeout.dateTime();
				if (strValue.Length > m_strCodeBaseDateFormat.Length)
				{
					strValue = strValue.Remove(m_strCodeBaseDateFormat.Length, strValue.Length - m_strCodeBaseDateFormat.Length);
				}
				
				if (DateTime.ParseExact(strValue, m_strCodeBaseDateFormat, CultureInfo.CurrentCulture).CompareTo(DateTime.Now) < 0)
				{
					aRetVal.Add(TransformListWaybillHash(ReadRecord(oTable)));
				}

				nRes = oTable.seekNext(strTmp);
			}

			oTable.close();
			return aRetVal;
		}

        /// <summary>
        /// Retrieve listwaybill info
        /// </summary>
        /// <param name="nMID">mmessage id</param>
        /// <param name="nLID">list id</param>
        /// <returns>Hashtable with all params taken from database</returns>
        public Hashtable GetListWaybillInfo(int nMID, int nLID)
        {
            // The key puts the list ID before the message ID, although the parameters come in the
            // other order. List 5 with message 42 is sought as nine spaces, 5, eight spaces, 42.
            CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Data4 oTable = new CodeBase.Data4();
            Hashtable oInfo;

            //open table
            oTable.open(ref oCodeBase, TableNames[(int)Tables.ListWaybill]);
            oTable.top();
            oTable.select("ID_IDX");
            if (oTable.seek(nLID.ToString().PadLeft(10, ' ') + nMID.ToString().PadLeft(10, ' ')) != 0)
            {
                oTable.close();
                return null;
            }

            //read all infomation
            oInfo = ReadRecord(oTable);
			oTable.close();

            TransformListWaybillHash(oInfo);
            return oInfo;
        }

        /// <summary>
        /// Create new list waybill record in database
        /// </summary>
        /// <param name="nMWID">ID of waybill's message</param>
        /// <param name="nLID">ID of waybill's list</param>
        /// <returns>Hashtable with created properties</returns>
		public Hashtable CreateListWaybill(int nMWID, int nLID)
		{
			// Appends the link with State "0", no moderation required, and both Moderated and
			// Timeout at DateTime.MinValue; nMWID goes into the Message field.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.ListWaybill]);
			oTable.appendStart();
			oTable.blank();
			CodeBase.Field4 oField = new CodeBase.Field4(oTable, "Message");
			oField.assignInt(nMWID);
			oField = new CodeBase.Field4(oTable, "List");
			oField.assignInt(nLID);
			oField = new CodeBase.Field4(oTable, "ModerRequi");
			oField.assign("0");
			oField = new CodeBase.Field4(oTable, "State");
			oField.assign("0");
			oField = new CodeBase.Field4(oTable, "PostInced");
			oField.assign("0");
			oField = new CodeBase.Field4(oTable, "Moderated");
			oField.assignDateTime(DateTime.MinValue.ToString(m_strCodeBaseDateFormat));
			oField = new CodeBase.Field4(oTable, "Timeout");
			oField.assignDateTime(DateTime.MinValue.ToString(m_strCodeBaseDateFormat));
			oTable.append();
			Hashtable oInfo = ReadRecord(oTable);
			oTable.close();

			return TransformListWaybillHash(oInfo);
		}

		/// <summary>
		/// Delete specified list- delete other records assotiated with list
		/// </summary>
		/// <param name="nID">ListPKID</param>
		public void DeleteList(int nID)
		{
			// lock(this) makes concurrent DeleteList calls on this instance run one at a time.
			// Rows that refer to the list are removed table by table: subscriptions, list
			// waybills, member waybills, nesting links in both directions, and finally the list
			// row itself.
			lock(this)
			{
				CodeBase.Code4 oCodeBase = CodeBase;
				CodeBase.Data4 oTable = new CodeBase.Data4();
				bool bSchanged;
				oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberListSettings]);
				bSchanged = false;
				oTable.top();

				oTable.select("List_IDX");
				oTable.lockAll();
				int nRes = oTable.seek(nID);
				while(nRes == 0)
				{
					oTable.deleteRec();
					bSchanged = true;
					nRes = oTable.seekNext(nID);
                }
				if(bSchanged)
					oTable.pack();
				oTable.unlock();
				oTable.close();
				
				//ListWaybill
				oTable = new CodeBase.Data4();
				oTable.open(ref oCodeBase, TableNames[(int)Tables.ListWaybill]);
				bSchanged = false;
				oTable.top();

				oTable.select("List_IDX");
				oTable.lockAll();
				nRes = oTable.seek(nID);
				while(nRes == 0)
				{
					oTable.deleteRec();
					bSchanged = true;
					nRes = oTable.seekNext(nID);
				}
				if(bSchanged)
					oTable.pack();
				oTable.unlock();
				oTable.close();

				//Deleting member waybills
				oTable = new CodeBase.Data4();
				oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberWaybill]);
				bSchanged = false;
				oTable.top();
				oTable.lockAll();
				CodeBase.Field4 oLst = new CodeBase.Field4(oTable, "List");
				CodeBase.Field4 oFLst = new CodeBase.Field4(oTable, "FirstList");
				// MemberWaybill is scanned in full because a row refers to the list either in List
				// or, for direct and adaptive sending where List is 0, only in FirstList.
				if(oTable.recCount()>0)
				{
					nRes = 0;
					while(nRes == 0)
					{
						if(oLst.getInt() == nID || oFLst.getInt() == nID)
						{
							oTable.deleteRec();
							bSchanged = true;
						}
						nRes = oTable.skip();
					}
				}
				if(bSchanged)
					oTable.pack();
				oTable.unlock();
				oTable.close();

				//Deleting ListNesting
				oCodeBase = CodeBase;
				oTable = new CodeBase.Data4();
				oTable.open(ref oCodeBase, TableNames[(int)Tables.ListNesting]);
				bSchanged = false;
				oTable.lockAll();
				oTable.top();

                //List
				oTable.select("List_IDX");
				nRes = oTable.seek(nID);
				while (nRes == 0)
				{
					oTable.deleteRec();
					bSchanged = true;
					nRes = oTable.seekNext(nID);
				}

                //List2Nest
				oTable.top();
				// top and a new tag selection restart the walk on the other key.
				oTable.select("Nested_IDX");
				int nRes1 = oTable.seek(nID);
				while (nRes1 == 0)
				{
					oTable.deleteRec();
					bSchanged = true;
					nRes1 = oTable.seekNext(nID);
				}

				if (bSchanged)
					oTable.pack();
				oTable.unlock();
                oTable.close();

                //deleting itself
				oTable = new CodeBase.Data4();
				oTable.open(ref oCodeBase, TableNames[(int)Tables.List]);
				bSchanged = false;
				oTable.top();

				oTable.select("ID_IDX");
				oTable.lockAll();
				// The list row itself goes last, once nothing else refers to it.
				int nRes2 = oTable.seek(nID);
				while(nRes2 == 0)
				{
					oTable.deleteRec();
					bSchanged = true;
					nRes2 = oTable.seekNext(nID);
                }
				if(bSchanged)
					oTable.pack();
				oTable.unlock();
				oTable.close();
			}
		}

		/// <summary>
		/// Find all listwaybils assotiated with message
		/// </summary>
		/// <param name="nMID">Messages id</param>
		/// <returns>Arraylist of lists id's</returns>
		public ArrayList FindListsForMessage(int nMID)
		{
			// Returns one transformed ListWaybill hash for each list the message is linked to,
			// found through MID_IDX on the Message field; the result holds hashes, not bare list
			// IDs.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			ArrayList aResult = new ArrayList();

			oTable.open(ref oCodeBase, TableNames[(int)Tables.ListWaybill]);
			oTable.select("MID_IDX");
			oTable.top();

			int nRes = oTable.seek(nMID);
			while(nRes == 0)
			{
				aResult.Add(TransformListWaybillHash(ReadRecord(oTable)));
				nRes = oTable.seekNext(nMID);
			}
			oTable.close();

			return aResult;
		}

		/// <summary>
		/// Hack incoming hashtable to accord object structure
		/// </summary>
		/// <param name="oParams">Inclominho params assotiation</param>
		/// <returns>Hacked params</returns>
		private Hashtable TransformListWaybillHash(Hashtable oParams)
		{
			// null passes through; ModerRequi and PostInced become bools and State becomes a
			// ListWaybill.States value.
			if(oParams == null)
				return null;
			oParams["MODERREQUI"] = (int.Parse((String)oParams["MODERREQUI"]) == 1)?true:false;
			oParams["STATE"] = (ListWaybill.States)int.Parse((String)oParams["STATE"]);
			oParams["POSTINCED"] = (int.Parse((String)oParams["POSTINCED"]) == 1)?true:false;
			return oParams;
		}

		#endregion

		#region AML Functions		

		/// <summary>
		/// Retrieve AML settings from database
		/// </summary>
		/// <returns>Array of all params</returns>
		public Hashtable GetAMLSettings()
		{
			// The AML table has one row and no tag, so the top record is the settings row; the
			// result is converted by TransformAMLHash.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.AML]);
			oTable.top();

			//Read all field data
			Hashtable oParams = ReadRecord(oTable);
			oTable.close();

			return TransformAMLHash(oParams);
		}

		/// <summary>
		/// Create default configuration of aml
		/// </summary>
		public void CreateDefaultAMLSettings()
		{
			// Appends the single settings row filled with defaults; InitDatabase calls this right
			// after creating the AML table.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.AML]);

			oTable.appendStart();
			oTable.blank();
			CodeBase.Field4 oField = new CodeBase.Field4(oTable, "SelfModMes");
			oField.assignInt(0);
			oField = new CodeBase.Field4(oTable, "LWTimeout");
			oField.assignInt(0);
			oField = new CodeBase.Field4(oTable, "TransThrea");
			oField.assignInt(10);
			oField = new CodeBase.Field4(oTable, "MailFromAd");
			oField.assign("defaultserver@mailserver.example");
			oField = new CodeBase.Field4(oTable, "HostName");
			oField.assign("");
			oField = new CodeBase.Field4(oTable, "License");
			oField.assign("");
			oField = new CodeBase.Field4(oTable, "DispNameEm");
			oField.assign("AML System");
			oField = new CodeBase.Field4(oTable, "SMTPOutgIP");
			oField.assign("127.0.0.1");
			oField = new CodeBase.Field4(oTable, "DirecAcces");
			oField.assign("1");
            oField = new CodeBase.Field4(oTable, "RememLogin");
            oField.assign(1.ToString());
			oField = new CodeBase.Field4(oTable, "UseIIS");
			oField.assign("0");
			oField = new CodeBase.Field4(oTable, "UseIISSMTP");
			oField.assign("0");
			oField = new CodeBase.Field4(oTable, "AllLists");
			oField.assign("0");
			oField = new CodeBase.Field4(oTable, "DBVersion");
			// DBVersion records VERSION, the revision number taken from the embedded revision
			// string.
			oField.assign(VERSION);
			oField = new CodeBase.Field4(oTable, "Admin");
			oField.assignInt(0);
			CodeBase.Field4memo oMemo = new CodeBase.Field4memo(oTable, "WebRootDir");
			// This default requires AML.Instance to be set up already when the table is created.
			byte[] aData = (new UTF8Encoding()).GetBytes(AML.Instance.WebRootDirectory);
			oMemo.assignBytes(aData, (uint)aData.Length);
			oMemo = new CodeBase.Field4memo(oTable, "EmailsDir");
			aData = (new UTF8Encoding()).GetBytes("c:\\");
			oMemo.assignBytes(aData, (uint)aData.Length);
			oMemo = new CodeBase.Field4memo(oTable, "POP3Server");
			aData = (new UTF8Encoding()).GetBytes("");
			oMemo.assignBytes(aData, (uint)aData.Length);
			oMemo = new CodeBase.Field4memo(oTable, "POP3User");
			aData = (new UTF8Encoding()).GetBytes("");
			oMemo.assignBytes(aData, (uint)aData.Length);
			oMemo = new CodeBase.Field4memo(oTable, "POP3Pass");
			aData = (new UTF8Encoding()).GetBytes("");
			oMemo.assignBytes(aData, (uint)aData.Length);
			oMemo = new CodeBase.Field4memo(oTable, "ServerURL");
			aData = (new UTF8Encoding()).GetBytes("http://www.mailserver.example");
			oMemo.assignBytes(aData, (uint)aData.Length);
			oMemo = new CodeBase.Field4memo(oTable, "SMTPErrDir");
			aData = (new UTF8Encoding()).GetBytes("c:\\Inetpub\\Mailroot\\BadMail");
			oMemo.assignBytes(aData, (uint)aData.Length);
			oMemo = new CodeBase.Field4memo(oTable, "IISSMTPDir");
			aData = (new UTF8Encoding()).GetBytes("c:\\Inetpub\\Mailroot\\Drop");
			oMemo.assignBytes(aData, (uint)aData.Length);
			oField = new CodeBase.Field4(oTable, "POP3period");
			oField.assignInt(120000);
			oField = new CodeBase.Field4(oTable, "BackupDays");
			oField.assign(((int)AML.BackupDays.Never).ToString());
			oField = new CodeBase.Field4(oTable, "BackupTime");
			oField.assignInt(4);
			oMemo = new CodeBase.Field4memo(oTable, "BackupDir");
			aData = (new UTF8Encoding()).GetBytes("c:\\backup");
			oMemo.assignBytes(aData, (uint)aData.Length);
			oField = new CodeBase.Field4(oTable, "SigninMode");
			oField.assign(((int)SigningModes.Never).ToString());
			oField = new CodeBase.Field4(oTable, "EncrypMode");
			oField.assign(((int)EncryptingModes.Never).ToString());
			oField = new CodeBase.Field4(oTable, "LastAccess");
			oField.assignDateTime(DateTime.MinValue.ToString(m_strCodeBaseDateFormat));
			oTable.append();
			oTable.close();
		}

		/// <summary>
		/// Hack incoming hashtable to accord object structure
		/// </summary>
		/// <param name="oParams">Inclominho params assotiation</param>
		/// <returns>Hacked params</returns>
		private Hashtable TransformAMLHash(Hashtable oParams)
		{
			// Memo fields come back from ReadRecord as bytes and are decoded as UTF-8 only when
			// present. The one-character codes become enums, and the "1"/"0" flags become bools.
			if(oParams["WEBROOTDIR"] != null)
				oParams["WEBROOTDIR"] = (new UTF8Encoding()).GetString((byte[])oParams["WEBROOTDIR"]);
			if(oParams["EMAILSDIR"] != null)
				oParams["EMAILSDIR"] = (new UTF8Encoding()).GetString((byte[])oParams["EMAILSDIR"]);
			if(oParams["SERVERURL"] != null)
				oParams["SERVERURL"] = (new UTF8Encoding()).GetString((byte[])oParams["SERVERURL"]);
			if(oParams["SMTPERRDIR"] != null)
				oParams["SMTPERRDIR"] = (new UTF8Encoding()).GetString((byte[])oParams["SMTPERRDIR"]);
			if(oParams["IISSMTPDIR"] != null)
				oParams["IISSMTPDIR"] = (new UTF8Encoding()).GetString((byte[])oParams["IISSMTPDIR"]);
			if(oParams["POP3SERVER"] != null)
				oParams["POP3SERVER"] = (new UTF8Encoding()).GetString((byte[])oParams["POP3SERVER"]);
			if(oParams["POP3USER"] != null)
				oParams["POP3USER"] = (new UTF8Encoding()).GetString((byte[])oParams["POP3USER"]);
			if(oParams["POP3PASS"] != null)
				oParams["POP3PASS"] = (new UTF8Encoding()).GetString((byte[])oParams["POP3PASS"]);

			oParams["REMEMLOGIN"] = (AML.RememberLoginStates)int.Parse((String)oParams["REMEMLOGIN"]);
			oParams["BACKUPDAYS"] = (AML.BackupDays)int.Parse((String)oParams["BACKUPDAYS"]);
			oParams["SIGNINMODE"] = (SigningModes)int.Parse((String)oParams["SIGNINMODE"]);
			oParams["ENCRYPMODE"] = (EncryptingModes)int.Parse((String)oParams["ENCRYPMODE"]);
			oParams["DIRECACCES"] = (int.Parse((String)oParams["DIRECACCES"]) == 1)?true:false;
			oParams["USEIIS"] = (int.Parse((String)oParams["USEIIS"]) == 1)?true:false;
			oParams["USEIISSMTP"] = (int.Parse((String)oParams["USEIISSMTP"]) == 1)?true:false;			
			oParams["ALLLISTS"] = (int.Parse((String)oParams["ALLLISTS"]) == 1)?true:false;
			if(oParams["BACKUPDIR"] != null)
				oParams["BACKUPDIR"] = (new UTF8Encoding()).GetString((byte[])oParams["BACKUPDIR"]);
			
			return oParams;
		}
		#endregion

		#region List Functions

		/// <summary>
		/// Create list with specified email
		/// If email is not empty this function assumes that list with es email does not exists
		/// </summary>
		/// <param name="strEmailAddress">Email of new list or empty that for new System List</param>
		/// <returns>Created list hashtable</returns>
		public Hashtable CreateList(string strEmailAddress)
		{
			// Uses the same template scheme as CreateMember. A non-empty address copies the
			// template list (ID 0), creating it first if needed, and takes a new ID from the
			// List.DBF counter. An empty address returns the existing template, or builds it from
			// the defaults below.
			Hashtable oParams;
			if(!Tools.IsEmpty(strEmailAddress))
			{
				//generate params
				oParams = GetListInfo(0);
				if(oParams == null)
					oParams = CreateList("");
				oParams["ID"] = GetNextID(Tables.List);
				oParams["EMAIL"] = strEmailAddress;
			}
			else
			{
				//Check system list
				if((oParams = GetListInfo(0))!= null)
					return oParams;

				oParams = new Hashtable();
				// These are the template defaults: ID 0 and the Email text Default.
				oParams["ID"] = 0;
				oParams["EMAIL"] = "Default";
				oParams["AUTH4POST"] = AuthenticationMethod.EmailAddress;
				oParams["DEFCHARSET"] = UTF8Encoding.UTF8.CodePage;
				oParams["FROMFIELD"] = List.FromFields.Sender;
				oParams["REPLYTOFIE"] = List.ReplyToFields.List;
				oParams["SIGNING"] = SigningModes.IfPossible;
				oParams["ENCRYPTING"] = EncryptingModes.Never;
				oParams["ALLOWTOSUB"] = List.AllowToCommand.WithApproval;
				oParams["ALLOWTOUNS"] = List.AllowToCommand.Anybody;
				oParams["ALLOWTOCHA"] = List.AllowToCommand.Anybody;
				oParams["SUBCONFREQ"] = AuthenticationMethod.ResentCode;
				oParams["WELCOMEMOD"] = List.WelcomeModes.Always;
				oParams["CHASUBCONF"] = AuthenticationMethod.ResentCode;
				oParams["REPORTMODE"] = List.ReportChangesModes.Always;
				oParams["UNSUBCONF"] = AuthenticationMethod.ResentCode;
				oParams["SUPERVISOR"] = 0;
				oParams["PUBLIC"] = true;
				oParams["INSCONFCOD"] = true;
				oParams["SHOWEMAIL"] = true;
				oParams["GOODBYEMOD"] = List.GoodbyeModes.Always;
				oParams["READARCHIV"] = ListMembersHierarchy.Subscriber;
				oParams["ACCTOSUBS"] = ListMembersHierarchy.Moderator;
				oParams["CANPOST"] = ListMembersHierarchy.Subscriber;
				oParams["APPTIMEOUT"] = 0;
				oParams["MAXMAILSIZ"] = 0;
				oParams["MODERATION"] = List.ModerationModes.FirstMessages;
				oParams["MODSUCCMES"] = 2;
				oParams["SUCCMESREG"] = List.ModeratedMessagesRegionModes.List;
				oParams["POP3PORT"] = 110;
				oParams["ERPOP3PORT"] = 110;
				oParams["MAXATTNUM"] = 0;
				oParams["MSGSRC"] = List.MessageSources.IIS;
				oParams["MODAUTHREQ"] = AuthenticationMethod.ResentCode;
				oParams["POP3SERVER"] = "";
				oParams["ERRPOP3SRV"] = "";
				oParams["POP3LOGIN"] = "";
				oParams["FORBIDENAT"] = ".EXE,.SCR";
				oParams["EPOP3LOGIN"] = "";
				oParams["POP3PASS"] = "";
				oParams["ERPOP3PASS"] = "";
				oParams["NLISTPTRFW"] = 0;
				oParams["NLISTPTRBK"] = 0;
			}
			
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.List]);
			oTable.appendStart();
			oTable.blank();
			// Enum values are written as integer text into the one-character fields, and
			// TransformListHash parses them back; bools become "1" or "0".
			CodeBase.Field4 oField = new CodeBase.Field4(oTable, "ID");
			oField.assignInt((int)oParams["ID"]);
			//
			oField = new CodeBase.Field4(oTable, "Email");
			oField.assign((string)oParams["EMAIL"]);
			//
			oField = new CodeBase.Field4(oTable, "Auth4Post");
			oField.assign(((int)oParams["AUTH4POST"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "DefCharSet");
			oField.assignInt((int)oParams["DEFCHARSET"]);
			//
			oField = new CodeBase.Field4(oTable, "FromField");
			oField.assign(((int)oParams["FROMFIELD"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "ReplyToFie");
			oField.assign(((int)oParams["REPLYTOFIE"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "Signing");
			oField.assign(((int)oParams["SIGNING"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "Encrypting");
			oField.assign(((int)oParams["ENCRYPTING"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "AllowToSub");
			oField.assign(((int)oParams["ALLOWTOSUB"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "AllowToUns");
			oField.assign(((int)oParams["ALLOWTOUNS"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "AllowToCha");
			oField.assign(((int)oParams["ALLOWTOCHA"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "SubConfReq");
			oField.assign(((int)oParams["SUBCONFREQ"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "WelcomeMod");
			oField.assign(((int)oParams["WELCOMEMOD"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "ChaSubConf");
			oField.assign(((int)oParams["CHASUBCONF"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "ReportMode");
			oField.assign(((int)oParams["REPORTMODE"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "UnSubConf");
			oField.assign(((int)oParams["UNSUBCONF"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "Supervisor");
			oField.assignInt((int)oParams["SUPERVISOR"]);
			//
			oField = new CodeBase.Field4(oTable, "Public");
			oField.assign(((bool)oParams["PUBLIC"])?"1":"0");
			//
			oField = new CodeBase.Field4(oTable, "InsConfCod");
			oField.assign(((bool)oParams["INSCONFCOD"])?"1":"0");
			//
			oField = new CodeBase.Field4(oTable, "ShowEmail");
			oField.assign(((bool)oParams["SHOWEMAIL"])?"1":"0");
			//
			oField = new CodeBase.Field4(oTable, "GoodbyeMod");
			oField.assign(((int)oParams["GOODBYEMOD"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "ReadArchiv");
			oField.assign(((int)oParams["READARCHIV"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "AccToSubs");
			oField.assign(((int)oParams["ACCTOSUBS"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "CanPost");
			oField.assign(((int)oParams["CANPOST"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "AppTimeout");
			oField.assignInt((int)oParams["APPTIMEOUT"]);
			//
            oField = new CodeBase.Field4(oTable, "MaxMailSiz");
            oField.assignInt((int)oParams["MAXMAILSIZ"]);
            //
            oField = new CodeBase.Field4(oTable, "Moderation");
            oField.assign(((int)oParams["MODERATION"]).ToString());
            //
            oField = new CodeBase.Field4(oTable, "ModSuccMes");
            oField.assignInt((int)oParams["MODSUCCMES"]);
            //
            oField = new CodeBase.Field4(oTable, "SuccMesReg");
            oField.assign(((int)oParams["SUCCMESREG"]).ToString());
            //
			oField = new CodeBase.Field4(oTable, "POP3Port");
			oField.assignInt((int)oParams["POP3PORT"]);
			//
			oField = new CodeBase.Field4(oTable, "ErPOP3Port");
			oField.assignInt((int)oParams["ERPOP3PORT"]);
			//
			oField = new CodeBase.Field4(oTable, "MaxAttNum");
			oField.assignInt((int)oParams["MAXATTNUM"]);
			//
			oField = new CodeBase.Field4(oTable, "MsgSrc");
			oField.assign(((int)oParams["MSGSRC"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "ModAuthReq");
			oField.assign(((int)oParams["MODAUTHREQ"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "NListPtrBk");
			oField.assignInt((int)oParams["NLISTPTRBK"]);
			//
			oField = new CodeBase.Field4(oTable, "NListPtrFw");
			oField.assignInt((int)oParams["NLISTPTRFW"]);
			//
			CodeBase.Field4memo oMemo;
			// The POP3 memo fields are written from strings with Field4memo.assign, and
			// TransformListHash decodes them from bytes as UTF-8.
			oMemo = new CodeBase.Field4memo(oTable, "POP3Server");
			oMemo.assign((string)oParams["POP3SERVER"]);
			//
			oMemo = new CodeBase.Field4memo(oTable, "ErrPOP3Srv");
			oMemo.assign((string)oParams["ERRPOP3SRV"]);
			//
			oMemo = new CodeBase.Field4memo(oTable, "POP3Login");
			oMemo.assign((string)oParams["POP3LOGIN"]);
			//
			oMemo = new CodeBase.Field4memo(oTable, "EPOP3Login");
			oMemo.assign((string)oParams["EPOP3LOGIN"]);
			//
			oMemo = new CodeBase.Field4memo(oTable, "POP3Pass");
			oMemo.assign((string)oParams["POP3PASS"]);
			//
			oMemo = new CodeBase.Field4memo(oTable, "ErPOP3Pass");
			oMemo.assign((string)oParams["ERPOP3PASS"]);
			//
			oTable.append();

			// The new row is read back after append and converted, so the caller gets the same
			// shape that GetListInfo returns.
			Hashtable oInfo = ReadRecord(oTable);
			oTable.close();

			return TransformListHash(oInfo);
		}

		/// <summary>
		/// Load info about list with specific email incoming params assotiation
		/// </summary>
		/// <param name="strEmail">Email assigned to list</param>
		/// <returns>List record params</returns>
		public Hashtable FindListByEmail(string strEmail)
		{
			// Exact lookup of a list by its address on Email_IDX; returns null when no list has
			// it.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();

			//open table
			oTable.open(ref oCodeBase, TableNames[(int)Tables.List]);
			oTable.top();
			oTable.select("Email_IDX");
			if(oTable.seekN(strEmail, 129) != 0)
			{
				oTable.close();
				return null;
			}

			//read all infomation
			Hashtable oInfo = ReadRecord(oTable);
			oTable.close();
			return TransformListHash(oInfo);
		}

		/// <summary>
		/// Search list by specified id
		/// </summary>
		/// <param name="nID">List ID</param>
		/// <returns>List record params</returns>
		public Hashtable GetListInfo(int nID)
		{
			// ID 0 returns the template list, which CreateList copies.
			return TransformListHash(GetObjectInfo(Tables.List, nID));
		}

		/// <summary>
		/// Load info about all lists in database
		/// </summary>
		/// <returns>Collection of corresponding hastables</returns>
		public ArrayList GetLists()
		{
            // Walks the List table in record order and leaves out the template (ID 0); an empty
            // table skips the walk.
            CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.List]);
			oTable.top();

            ArrayList oRes = new ArrayList(oTable.recCount());
            CodeBase.Field4 oID = new CodeBase.Field4(oTable, "ID");
			if(oRes.Capacity>0)
			{
				int nRes = 0;
				while(nRes == 0)
				{
					if(oID.getInt()>0)
						oRes.Add(TransformListHash(ReadRecord(oTable)));
					nRes = oTable.skip();
				}
			}

			oTable.close();
			return oRes;
		}

		/// <summary>
		/// Load info about skip amount of lists in database
		/// </summary>
		/// <returns>Collection of corresponding hastables</returns>
		public ArrayList GetLists(int nStartIndex, int nCount)
		{
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.List]);

			try
			{
				// Paging works as in GetMembers(nStartIndex, nCount): the index is shifted by one
				// to pass the template row, nCount is cut to what remains, and rows with ID 0 or
				// below do not count. With 12 records, start 10 and count 5, the index becomes 11
				// and nCount becomes 1.
				nStartIndex++;
				int nTotalRecs = oTable.recCount();
				if(nStartIndex >= nTotalRecs)
				{
					return new ArrayList();
				}

				if(nStartIndex + nCount > nTotalRecs)
				{
					nCount = nTotalRecs - nStartIndex;
				}
				
				ArrayList oRes = new ArrayList(nCount);
				CodeBase.Field4 oID = new CodeBase.Field4(oTable, "ID");
				if(oRes.Capacity>0)
				{
					oTable.top();
					oTable.skip(nStartIndex);
					int nRes = 0;
					int nCounter = 0;
					while(nRes == 0)
					{
						if(oID.getInt() > 0)
						{
							oRes.Add(TransformListHash(ReadRecord(oTable)));
							if(++nCounter >= nCount)
							{
								return oRes;
							}
						}
						nRes = oTable.skip();
					}
				}
				return oRes;
			}
			finally
			{
				oTable.close();
			}
		}

        /// <summary>
        /// Get number of lists
        /// </summary>
        /// <returns>Number of lists</returns>
        public int CountLists()
        {
            CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Data4 oTable = new CodeBase.Data4();

            oTable.open(ref oCodeBase, TableNames[(int)Tables.List]);
            try
            {
                // One record is excluded for the template list.
                return oTable.recCount() - 1;
            }
            finally
            {
                oTable.close();
            }
        }

        /// <summary>
        /// Get number of lists
        /// </summary>
        /// <returns>Number of lists</returns>
        public int CountPublicLists()
        {
            // Counts by loading every public list, so each call reads and converts the whole
            // table.
            return GetPublicLists().Count;
        }

        /// <summary>
        /// Returns the lists with an ID above 0 whose Public flag reads as 1, in record order.
        /// </summary>
        public ArrayList GetPublicLists()
        {
            CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Data4 oTable = new CodeBase.Data4();
            oTable.open(ref oCodeBase, TableNames[(int)Tables.List]);
            oTable.top();

            ArrayList oRes = new ArrayList(oTable.recCount());
            CodeBase.Field4 oID = new CodeBase.Field4(oTable, "ID");
            CodeBase.Field4 oPublic = new CodeBase.Field4(oTable, "Public");
            if (oRes.Capacity > 0)
            {
                int nRes = 0;
                while (nRes == 0)
                {
                    if ((oID.getInt() > 0) && (oPublic.getInt() == 1))
                    {
                        oRes.Add(TransformListHash(ReadRecord(oTable)));
                    }
                    nRes = oTable.skip();
                }
            }

            oTable.close();
            return oRes;
        }

        /// <summary>
        /// Load info about skip amount of public lists in database
        /// </summary>
        /// <returns>Collection of corresponding hastables</returns>
        public ArrayList GetPublicLists(int nStartIndex, int nCount)
        {
            CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Data4 oTable = new CodeBase.Data4();
            oTable.open(ref oCodeBase, TableNames[(int)Tables.List]);

            oTable.top();

            ArrayList oRes = new ArrayList(oTable.recCount());
            CodeBase.Field4 oID = new CodeBase.Field4(oTable, "ID");
            CodeBase.Field4 oPublic = new CodeBase.Field4(oTable, "Public");
            if (oRes.Capacity > 0)
            {
                int nRes = 0;
                while (nRes == 0)
                {
                    if ((oID.getInt() > 0) && (oPublic.getInt() == 1))
                    {
                        // nStartIndex counts down over matching lists before any is added, then
                        // nCount counts down over the added ones. For start 2 and count 3, the
                        // first two public lists are passed, the next three are added, and the one
                        // after them ends the walk.
                        if (nStartIndex-- <= 0)
                        {
                            if (nCount-- <= 0)
                            {
                                break;
                            }

                            oRes.Add(TransformListHash(ReadRecord(oTable)));
                        }
                    }
                    nRes = oTable.skip();
                }
            }

            oTable.close();
            return oRes;
        }
		

		/// <summary>
		/// Delete all members subscribed to the list.
		/// </summary>
		/// <param name="nLID">List id</param>
		public void CancelListSubscriptions(int nLID)
		{
			// Deletes every MemberListSettings row of the list, including the Member 0 default
			// row, then packs the table.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			
			//open table
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberListSettings]);
			oTable.select("List_IDX");

			oTable.top();
			int nRes = oTable.seek(nLID);
			while(nRes == 0)
			{
				oTable.lockAll();
				oTable.deleteRec();
				nRes = oTable.seekNext(nLID);
			}
			oTable.pack();

			oTable.close();
		}

		/// <summary>
		/// Get all list members
		/// </summary>
		/// <param name="nLID">List id</param> 
		/// <returns>Array of member list settings</returns>
		public ArrayList GetListMembers(int nLID)
		{
			// Returns the settings rows of the list's real members and leaves out the Member 0
			// row, which holds the list's default settings.
			ArrayList aMembers = new ArrayList();
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			
			try
			{
				//open table
				oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberListSettings]);
				oTable.select("List_IDX");
				CodeBase.Field4 oMember = new CodeBase.Field4(oTable, "Member");

				oTable.top();
				int nRes = oTable.seek(nLID);
				while(nRes == 0)
				{
					if(oMember.getInt() != 0)
					{
						aMembers.Add(TransformMemberListSettingsHash(ReadRecord(oTable)));
					}
					nRes = oTable.seekNext(nLID);
				}
			}
			finally
			{
				oTable.close();
			}

			return aMembers;
		}

		/// <summary>
		/// Get list moderators PKID's
		/// </summary>
		/// <param name="nLID">List id</param> 
		/// <returns>Array of moderators PKID's</returns>
		public ArrayList GetListModerators(int nLID)
		{
			ArrayList aModerators = new ArrayList();
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			
			//open table
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberListSettings]);
			oTable.select("List_IDX");
			CodeBase.Field4 oMember = new CodeBase.Field4(oTable, "Member");
			CodeBase.Field4 oPerm = new CodeBase.Field4(oTable, "Permission");

			oTable.top();
			int nRes = oTable.seek(nLID);
			while(nRes == 0)
			{
				// Any permission at or above ListPermission.Moderator counts, compared as
				// integers; the result holds member IDs, not hashes.
				if(oMember.getInt()!= 0 && oPerm.getInt() >= (int)ListPermission.Moderator)
				{
					aModerators.Add(oMember.getInt());
				}
				nRes = oTable.seekNext(nLID);
			}

			oTable.close();
			return aModerators;
		}

		/// <summary>
		/// Hack incoming hashtable to accord object structure
		/// </summary>
		/// <param name="oParams">Inclominho params assotiation</param>
		/// <returns>Hacked params</returns>
		private Hashtable TransformListHash(Hashtable oParams)
		{
			// null passes through. Each one-character code is parsed into its enum or bool, and
			// the 'X' fields found in the hash are decoded from UTF-8 bytes; absent keys stay
			// null.
			if(oParams == null)
				return null;
			//Enum all foolish variables
			oParams["AUTH4POST"] = (AuthenticationMethod)int.Parse((string)oParams["AUTH4POST"]);
			oParams["FROMFIELD"] = (List.FromFields)int.Parse((string)oParams["FROMFIELD"]);
			oParams["REPLYTOFIE"] = (List.ReplyToFields)int.Parse((string)oParams["REPLYTOFIE"]);
			oParams["SIGNING"] = (SigningModes)int.Parse((string)oParams["SIGNING"]);
			oParams["ENCRYPTING"] = (EncryptingModes)int.Parse((string)oParams["ENCRYPTING"]);
			oParams["ALLOWTOSUB"] = (List.AllowToCommand)int.Parse((string)oParams["ALLOWTOSUB"]);
			oParams["ALLOWTOUNS"] = (List.AllowToCommand)int.Parse((string)oParams["ALLOWTOUNS"]);
			oParams["ALLOWTOCHA"] = (List.AllowToCommand)int.Parse((string)oParams["ALLOWTOCHA"]);
			oParams["WELCOMEMOD"] = (List.WelcomeModes)int.Parse((string)oParams["WELCOMEMOD"]);
			oParams["REPORTMODE"] = (List.ReportChangesModes)int.Parse((string)oParams["REPORTMODE"]);
			oParams["GOODBYEMOD"] = (List.GoodbyeModes)int.Parse((string)oParams["GOODBYEMOD"]);
			oParams["READARCHIV"] = (ListMembersHierarchy)int.Parse((string)oParams["READARCHIV"]);
			oParams["ACCTOSUBS"] = (ListMembersHierarchy)int.Parse((string)oParams["ACCTOSUBS"]);
			oParams["CANPOST"] = (ListMembersHierarchy)int.Parse((string)oParams["CANPOST"]);
			oParams["MODERATION"] = (List.ModerationModes)int.Parse((string)oParams["MODERATION"]);
			oParams["SUCCMESREG"] = (List.ModeratedMessagesRegionModes)int.Parse((string)oParams["SUCCMESREG"]);
			oParams["SUBCONFREQ"] = (AuthenticationMethod)int.Parse((string)oParams["SUBCONFREQ"]);
			oParams["CHASUBCONF"] = (AuthenticationMethod)int.Parse((string)oParams["CHASUBCONF"]);
			oParams["UNSUBCONF"] = (AuthenticationMethod)int.Parse((string)oParams["UNSUBCONF"]);
			oParams["MSGSRC"] = (List.MessageSources)int.Parse((string)oParams["MSGSRC"]);
			oParams["MODAUTHREQ"] = (AuthenticationMethod)int.Parse((string)oParams["MODAUTHREQ"]);
			oParams["PUBLIC"] = (int.Parse((string)oParams["PUBLIC"]) == 1)?true:false;
			oParams["INSCONFCOD"] = (int.Parse((string)oParams["INSCONFCOD"]) == 1)?true:false;
			oParams["SHOWEMAIL"] = (int.Parse((string)oParams["SHOWEMAIL"]) == 1)?true:false;

			//UTF-8 hack
			if(oParams["NAME"] != null)
				oParams["NAME"] = (new UTF8Encoding()).GetString((byte[])oParams["NAME"]);
			if(oParams["DESCRIP"] != null)
				oParams["DESCRIP"] = (new UTF8Encoding()).GetString((byte[])oParams["DESCRIP"]);
			if(oParams["LONGDESC"] != null)
				oParams["LONGDESC"] = (new UTF8Encoding()).GetString((byte[])oParams["LONGDESC"]);
			if(oParams["PRIVATEKEY"] != null)
				oParams["PRIVATEKEY"] = (new UTF8Encoding()).GetString((byte[])oParams["PRIVATEKEY"]);
			if(oParams["KEYPASWORD"] != null)
				oParams["KEYPASWORD"] = (new UTF8Encoding()).GetString((byte[])oParams["KEYPASWORD"]);
			if(oParams["SAFEATTACH"] != null)
				oParams["SAFEATTACH"] = (new UTF8Encoding()).GetString((byte[])oParams["SAFEATTACH"]);
			if(oParams["FORBIDENAT"] != null)
				oParams["FORBIDENAT"] = (new UTF8Encoding()).GetString((byte[])oParams["FORBIDENAT"]);
			if(oParams["POP3SERVER"] != null)
				oParams["POP3SERVER"] = (new UTF8Encoding()).GetString((byte[])oParams["POP3SERVER"]);
			if(oParams["POP3LOGIN"] != null)
				oParams["POP3LOGIN"] = (new UTF8Encoding()).GetString((byte[])oParams["POP3LOGIN"]);
			if(oParams["POP3PASS"] != null)
				oParams["POP3PASS"] = (new UTF8Encoding()).GetString((byte[])oParams["POP3PASS"]);
			if(oParams["ERRPOP3SRV"] != null)
				oParams["ERRPOP3SRV"] = (new UTF8Encoding()).GetString((byte[])oParams["ERRPOP3SRV"]);
			if(oParams["EPOP3LOGIN"] != null)
				oParams["EPOP3LOGIN"] = (new UTF8Encoding()).GetString((byte[])oParams["EPOP3LOGIN"]);
			if(oParams["ERPOP3PASS"] != null)
				oParams["ERPOP3PASS"] = (new UTF8Encoding()).GetString((byte[])oParams["ERPOP3PASS"]);
		
			return oParams;
		}
		#endregion
		
		#region MemberListSettings Functions

		/// <summary>
		/// Create specific members settings for specified list
		/// </summary>
		/// <param name="nListID">List pkid</param>
		/// <param name="nMemberID">Member's id. 0 to create default member setting</param>
		/// <returns>Created setting's Hashtable</returns>
		public Hashtable CreateMemberListSettings(int nListID, int nMemberID)
		{
			// For a real member, the list's Member 0 row supplies the defaults and is created
			// first if missing; only Subscribed is replaced with the current time. An nMemberID of
			// 0 builds that default row itself.
			Hashtable oParams;

			//update params
			if(nMemberID != 0)
			{
				oParams = GetMemberListSettingsInfo(nListID, 0);
				if(oParams == null)
					oParams = CreateMemberListSettings(nListID, 0);
				oParams["SUBSCRIBED"] = DateTime.Now;
			}
			else
			{
				oParams = new Hashtable();
				oParams["PERMISSION"] = ListPermission.Regular;
				oParams["SUBSMETHOD"] = SubscribeMethod.Adaptive;
				oParams["DIGESTFREQ"] = DigestFrequency.Daily;
				oParams["DIGESTSHIF"] = 0;
				oParams["TEXTLIMIT"] = 0;
				oParams["ATACHLIMIT"] = 0;
				oParams["NEXTDIGEST"] = DateTime.MinValue;
				oParams["SUBSCRIBED"] = DateTime.Now;
				oParams["SUCCPOSTS"] = 0;
			}
			
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberListSettings]);
			oTable.appendStart();
			oTable.blank();
			CodeBase.Field4 oField;

			//set field values
			oField = new CodeBase.Field4(oTable, "Member");
			oField.assignInt(nMemberID);
			//
			oField = new CodeBase.Field4(oTable, "List");
			oField.assignInt(nListID);
			//
			oField = new CodeBase.Field4(oTable, "Permission");
			// The template hash holds Permission as a ListPermission and the method codes as
			// enums. All of them are written as integers, and the method codes as one-digit text.
			oField.assignInt((int)oParams["PERMISSION"]);
			//
			oField = new CodeBase.Field4(oTable, "SubsMethod");
			oField.assign(((int)oParams["SUBSMETHOD"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "DigestFreq");
			oField.assign(((int)oParams["DIGESTFREQ"]).ToString());
			//
			oField = new CodeBase.Field4(oTable, "DigestShif");
			oField.assignInt((int)oParams["DIGESTSHIF"]);
			//
			oField = new CodeBase.Field4(oTable, "TextLimit");
			oField.assignInt((int)oParams["TEXTLIMIT"]);
			//
			oField = new CodeBase.Field4(oTable, "AtachLimit");
			oField.assignInt((int)oParams["ATACHLIMIT"]);
			//
			oField = new CodeBase.Field4(oTable, "NextDigest");
			oField.assignDateTime(((DateTime)oParams["NEXTDIGEST"]).ToString(m_strCodeBaseDateFormat));
			//
			oField = new CodeBase.Field4(oTable, "Subscribed");
			oField.assignDateTime(((DateTime)oParams["SUBSCRIBED"]).ToString(m_strCodeBaseDateFormat));
			//
			oField = new CodeBase.Field4(oTable, "SuccPosts");
			oField.assignInt((int)oParams["SUCCPOSTS"]);
			oTable.append();

			Hashtable oInfo = ReadRecord(oTable);
			oTable.close();

			return TransformMemberListSettingsHash(oInfo);
		}

		/// <summary>
		/// Get list of members PKID from MemberListSettings table
		/// </summary>
		/// <returns>List of arrays of members PKID and SubscribeMethod</returns>
		public ArrayList FindMembersIDForListWithSendingStyle(int nListID)
		{
			// Each entry is an object[2] holding the member ID as an int and its SubscribeMethod.
			// Member 0, the default row, and any non-positive ID are left out.
			ArrayList aMembers = new ArrayList();
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberListSettings]);
			CodeBase.Field4 oMember = new CodeBase.Field4(oTable, "Member");
			CodeBase.Field4 oSubsMethod = new CodeBase.Field4(oTable, "SubsMethod");
			oTable.top();
			oTable.select("List_IDX");

			int nRes = oTable.seek(nListID);
			while(nRes == 0)
			{
				if(oMember.getInt() > 0)
				{
					aMembers.Add(new object[2] {oMember.getInt(), (SubscribeMethod)int.Parse(oSubsMethod.str())});
				}
				nRes = oTable.seekNext(nListID);
			}

			oTable.close();
			return aMembers;
		}

		/// <summary>
		/// Return user list assotiation info
		/// </summary>
		/// <param name="nListID">List PKID</param>
		/// <param name="nMemberID">Member PKID</param>
		/// <returns>Hashtable with specified params</returns>
		public Hashtable GetMemberListSettingsInfo(int nListID, int nMemberID)
		{
			// The key is the list ID and then the member ID, each right-aligned in 10 characters,
			// matching ID_IDX of MemberListSettings. List 3 with member 0 is nine spaces, 3, nine
			// spaces, 0.
			return TransformMemberListSettingsHash(GetObjectInfo(Tables.MemberListSettings, nListID.ToString().PadLeft(10, ' ') + nMemberID.ToString().PadLeft(10, ' ')));
		}

		/// <summary>
		/// Get all member assotiations for specific user
		/// </summary>
		/// <param name="nUID">User id</param>
		/// <returns>ArrayList with all params</returns>
		public ArrayList GetMemberListSettingsForMember(int nUID)
		{
			// Returns the member's settings row for every list it belongs to, found through
			// Member_IDX.
			ArrayList aAssoc = new ArrayList();
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberListSettings]);
			oTable.top();
			oTable.select("Member_IDX");

			int nRes = oTable.seek(nUID);
			while(nRes == 0)
			{
				aAssoc.Add(TransformMemberListSettingsHash(ReadRecord(oTable)));
				nRes = oTable.seekNext(nUID);
			}

			oTable.close();
			return aAssoc;
		}

		/// <summary>
		/// Drop subscription in member subscription list specified by pkid
		/// </summary>
		/// <param name="nLID">List pkid</param>
		/// <param name="nUID">Member pkid</param>
		public void DropSubscription(int nLID, int nUID)
		{
			// Deletes the one settings row for the pair, keyed list first and member second; pack
			// runs whether or not a row was found.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberListSettings]);
            oTable.top();
            oTable.select("ID_IDX");
            if (oTable.seek(nLID.ToString().PadLeft(10) + nUID.ToString().PadLeft(10)) == 0)
            {
				oTable.lockAll();
				oTable.deleteRec();
			}
            oTable.pack();
            oTable.close();
		}

		/// <summary>
		/// Hack incoming hashtable to accord object structure
		/// </summary>
		/// <param name="oParams">Inclominho params assotiation</param>
		/// <returns>Hacked params</returns>
		private Hashtable TransformMemberListSettingsHash(Hashtable oParams)
		{
			// Permission is an 'I' field, so it arrives as an int and is cast directly; SubsMethod
			// and DigestFreq arrive as text and are parsed.
			if(oParams == null)
				return null;
			//
			oParams["PERMISSION"] = (ListPermission)oParams["PERMISSION"];
			oParams["SUBSMETHOD"] = (SubscribeMethod)int.Parse((string)oParams["SUBSMETHOD"]);
			oParams["DIGESTFREQ"] = (DigestFrequency)int.Parse((string)oParams["DIGESTFREQ"]);
			return oParams;
		}

		#endregion

		#region MemberWaybill Functions

		/// <summary>
		/// Create new member waybill record
		/// </summary>
		/// <param name="nLID">List pkid</param>
		/// <param name="nMWID">Message waybill id</param>
		/// <param name="nUID">Member pkid</param>
		/// <param name="eSubsMode">Member's subscription mode</param>
		/// <returns>Params for new waybill</returns>
		public Hashtable CreateMemberWaybill(int nLID, int nMWID, int nUID, SubscribeMethod eSubsMode)
		{
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			// For direct and adaptive sending, List is stored as 0 and the real list only in
			// FirstList, so such rows are keyed by list 0 in ID_IDX. Callers of
			// GetMemberWaybillInfo and DeleteMemberWaybill must pass 0 as the list for them.
			// Digest rows keep the real list, which Digest_IDX needs.
			int nRealLid = nLID;
			// make a list id as zero if sending is single or adaptive
            if (eSubsMode == SubscribeMethod.Direct || eSubsMode == SubscribeMethod.Adaptive)
            {
                nLID = 0;
            }
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberWaybill]);
			oTable.appendStart();
			oTable.blank();
			CodeBase.Field4 oField = new CodeBase.Field4(oTable, "Message");
			oField.assignInt(nMWID);
			oField = new CodeBase.Field4(oTable, "List");
			oField.assignInt(nLID);
			oField = new CodeBase.Field4(oTable, "FirstList");
			oField.assignInt(nRealLid);
			oField = new CodeBase.Field4(oTable, "Member");
			oField.assignInt(nUID);
			oField = new CodeBase.Field4(oTable, "Queued");
			// New rows start ungrouped (Grouping 0) and not queued, which puts adaptive and digest
			// rows into Adapt_IDX or Digest_IDX.
			oField.assign("0");
			oField = new CodeBase.Field4(oTable, "Grouping");
			oField.assignInt(0);
			oField = new CodeBase.Field4(oTable, "SubsMode");
			oField.assign(((int)eSubsMode).ToString());

			oTable.append();

			Hashtable oInfo = ReadRecord(oTable);
			oTable.close();

			return TransformMemberWaybillHash(oInfo);
		}

		/// <summary>
		/// Delete member's waybill record specified by it's id's. All member's sending to specific list will be canceled
		/// </summary>
		/// <param name="nMID">Message PKID</param>
		/// <param name="nLID">List pkid</param>
		/// <param name="nUID">Member pkid</param>
		public void DeleteMemberWaybill(int nMID, int nLID, int nUID)
		{
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			
			//open table
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberWaybill]);
			oTable.top();
			oTable.select("ID_IDX");
            // The key runs member, list, message, the reverse of the parameter order, each
            // right-aligned in 10 characters. pack runs whether or not a row was found.
            if (oTable.seek(nUID.ToString().PadLeft(10, ' ') + nLID.ToString().PadLeft(10, ' ') + nMID.ToString().PadLeft(10, ' ')) == 0)
            {
				oTable.lockAll();
				oTable.deleteRec();
            }
            oTable.pack();
			oTable.close();
		}

		/// <summary>
		/// Read all member's waybill info from database
		/// </summary>
		/// <param name="nMID">Message pkid</param>
		/// <param name="nLID">List pkid</param>
		/// <param name="nUID">Member pkid</param>
		/// <returns>Member waybill params</returns>
		public Hashtable GetMemberWaybillInfo(int nMID, int nLID, int nUID)
		{
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			
			//open table
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberWaybill]);
			oTable.top();
			oTable.select("ID_IDX");

			// Uses the same key as DeleteMemberWaybill; returns null when no such row exists.
			if(oTable.seek(nUID.ToString().PadLeft(10, ' ') + nLID.ToString().PadLeft(10, ' ') + nMID.ToString().PadLeft(10, ' ')) != 0)
			{
				oTable.close();
				return null;
			}

			//read data
			Hashtable oTmp = ReadRecord(oTable);
			oTable.close();
			
			return TransformMemberWaybillHash(oTmp);
		}

		/// <summary>
		/// Hack incoming hashtable to accord object structure
		/// </summary>
		/// <param name="oParams">Inclominho params assotiation</param>
		/// <returns>Hacked params</returns>
		private Hashtable TransformMemberWaybillHash(Hashtable oParams)
		{
			if(oParams == null)
				return null;

			// Queued becomes a bool and SubsMode becomes a SubscribeMethod; null passes through.
			oParams["QUEUED"] = (int.Parse((String)oParams["QUEUED"]) == 1)?true:false;
			oParams["SUBSMODE"] = (SubscribeMethod)int.Parse((String)oParams["SUBSMODE"]);
			
			return oParams;
		}

		#endregion
		
		#region Grouping functions
		/// <summary>
		/// Get information about one specific grouping
		/// </summary>
		/// <param name="nID">Grouping ID</param>
		/// <returns>Grouping Hashtable</returns>
		public Hashtable GetGroupingInfo(int nID)
		{
			return TransformGroupingHash(GetObjectInfo(Tables.Grouping, nID));
		}

		/// <summary>
		/// Get next grouping waiting for resending whose time has come
		/// </summary>
		/// <returns>Id of grouping or -1</returns>
		public int GetNextFailedGroupingToSend()
		{
			// Walks Resent_IDX, which holds only groupings waiting to be resent, and returns the
			// ID of the first one whose Time has already passed, or -1. The state is checked again
			// for each row. A Time that ParseDBDate cannot read becomes MaxValue and is never due.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.Grouping]);
			oTable.top();
			oTable.select("Resent_IDX");
			CodeBase.Field4 oIDField = new CodeBase.Field4(oTable, "ID");
			CodeBase.Field4 oTimeField = new CodeBase.Field4(oTable, "Time");
			CodeBase.Field4 oStateField = new CodeBase.Field4(oTable, "State");

			// State is one character, so the first digit of the enum's integer text is the whole
			// stored value.
			char chState = ((int)Grouping.State.TemporarilyNotSent).ToString()[0];
			
			int nID = -1;

			if(oTable.recCount()>0)
			{
				int nRes = 0;
				while(nRes == 0)
				{
					if(oStateField.getChar() == chState)
					{
						if(Database.ParseDBDate(oTimeField.dateTime()).CompareTo(DateTime.Now) < 0)
						{
							nID = oIDField.getInt();
							break;
						}
					}
					nRes = oTable.skip();
				}
			}
			oTable.close();

			return nID;
		}

		/// <summary>
		/// Create new grouping record in database
		/// </summary>
		/// <returns>Created Hashtable</returns>
		public Hashtable CreateGrouping()
		{
			// The ID is reserved from the Grouping.DBF counter before the row is written.
			int nID = GetNextID(Tables.Grouping);
			return CreateGrouping(nID);
		}

		/// <summary>
		/// Create new grouping record in database
		/// </summary>
		/// <param name="nID">Id to set</param>
		/// <returns>Created Hashtable</returns>
		public Hashtable CreateGrouping(int nID)
		{
			// Appends a grouping in the Created state for direct sending, with no error, recipient
			// 0, attempt 0 and Time at DateTime.MinValue. Callers such as BuildDigests and
			// BuildAdaptives set the recipient, mode and state afterwards.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.Grouping]);
			oTable.appendStart();
			oTable.blank();
			CodeBase.Field4 oField = new CodeBase.Field4(oTable, "ID");
			oField.assignInt(nID);
			oField = new CodeBase.Field4(oTable, "State");
			oField.assignInt((int)Grouping.State.Created);
			oField = new CodeBase.Field4(oTable, "SubsMode");
			oField.assignInt((int)SubscribeMethod.Direct);
			oField = new CodeBase.Field4(oTable, "Indexed");
			oField.assignInt(0);
			oField = new CodeBase.Field4(oTable, "ErrorType");
			oField.assignInt((int)Grouping.Error.None);
			oField = new CodeBase.Field4(oTable, "Time");
			oField.assignDateTime(DateTime.MinValue.ToString(m_strCodeBaseDateFormat));
			oField = new CodeBase.Field4(oTable, "Recipient");
			oField.assignInt(0);
			oField = new CodeBase.Field4(oTable, "Attempt");
			oField.assignInt(0);

			oTable.append();

			//read created record
			Hashtable oInfo = ReadRecord(oTable);
			oTable.close();

			return TransformGroupingHash(oInfo);
		}
		
		/// <summary>
		/// Get all waybills assotiated with specific grouping
		/// </summary>
		/// <param name="nID">Grouping id</param>
		/// <returns>ArrayList with waybills</returns>
		public ArrayList GetWaybillsInGroup(int nID)
		{
			// Returns all MemberWaybill rows assigned to the grouping, found through Group_IDX.
			ArrayList aRet = new ArrayList();
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberWaybill]);
			oTable.top();
			oTable.select("Group_IDX");

			int nRes = oTable.seek(nID);
			while(nRes == 0)
			{
				aRet.Add(TransformMemberWaybillHash(ReadRecord(oTable)));
				nRes = oTable.seekNext(nID);
			}

			oTable.close();

			return aRet;
		}

		/// <summary>
		/// Check resent data of grouping
		/// 
		/// This function is for service only - it must be called extremely rare and only in case
		/// of client or database crash.
		/// This function untie all resend state grouping from sleeping for long time
		/// </summary>
		public void CheckGroupingConsistency()
		{
			// Walks every Grouping row in record order rather than through a tag, so rows in every
			// state are seen.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.Grouping]);
			CodeBase.Field4 oState = new CodeBase.Field4(oTable, "State");
			CodeBase.Field4 oTime = new CodeBase.Field4(oTable, "Time");
			CodeBase.Field4 oAttempt = new CodeBase.Field4(oTable, "Attempt");
			oTable.top();

			int nRes = 0;
			// Groupings left in Processing state are moved to resend. Attempt 0 becomes 1, and higher
			// attempts stay the same. The delay is SENDING_STEPS[attempt - 1] minutes, counted
			// from now; for example, attempt 3 waits SENDING_STEPS[2].
			char chState = ((int)Grouping.State.Processing).ToString()[0];
			while(nRes == 0)
			{
				if(oState.getChar() == chState)
				{
					oTable.lockAll();
					oState.assign(((int)Grouping.State.TemporarilyNotSent).ToString());
					int i = oAttempt.getInt() - 1;
					if(i<0)
						i=0;
					oAttempt.assignInt(i + 1);
					oTime.assignDateTime((DateTime.Now + new TimeSpan(0, Grouping.SENDING_STEPS[i], 0)).ToString(m_strCodeBaseDateFormat));
				}
				nRes = oTable.skip();
			}

			oTable.close();
		}

		/// <summary>
		/// Untie grouping from message. Used after error unbuilding of grouping.
		/// 
		/// This function is for service only - it must be called extremely rare and only in case
		/// of client or database crash.
		/// </summary>
		/// <param name="nGroupingID">Corrupted grouping id</param>
		public void UntieGroupingMessage(int nGroupingID)
		{
			// Sets Grouping back to 0 on every member waybill of the grouping. That puts adaptive
			// and digest rows back into Adapt_IDX and Digest_IDX, where BuildAdaptives and
			// BuildDigests can group them again.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberWaybill]);
			CodeBase.Field4 oF = new CodeBase.Field4(oTable, "Grouping");
			oTable.top();
			oTable.select("Group_IDX");

			int nRes = oTable.seek(nGroupingID);
			while(nRes == 0)
			{
				oF.assignInt(0);
				nRes = oTable.seekNext(nGroupingID);
			}
			
			oTable.close();
		}

		/// <summary>
		/// Hack incoming hashtable to accord object structure
		/// </summary>
		/// <param name="oParams">Inclominho params assotiation</param>
		/// <returns>Hacked params</returns>
		private Hashtable TransformGroupingHash(Hashtable oParams)
		{
			if(oParams == null)
				return null;

			// The one-character State, SubsMode, ErrorType and Indexed fields become enums and a
			// bool; null passes through.
			oParams["STATE"] = (Grouping.State)int.Parse((String)oParams["STATE"]);
			oParams["SUBSMODE"] = (SubscribeMethod)int.Parse((String)oParams["SUBSMODE"]);
			oParams["ERRORTYPE"] = (Grouping.Error)int.Parse((String)oParams["ERRORTYPE"]);
			oParams["INDEXED"] = (int.Parse((String)oParams["INDEXED"]) == 1)?true:false;
			return oParams;
		}

		#endregion

		#region ListNesting Functions
		/// <summary>
		/// Create nesting record
		/// </summary>
		/// <param name="nFatherID">List id</param>
		/// <param name="nSonID">Id of nested list</param>        
		/// <returns>True if created successfully</returns>
		public bool SetNestedList(int nFatherID, int nSonID)
		{
			// Any existing link for the same pair is removed first, so repeated calls leave one
			// row; the method returns true whenever it returns.
			UnsetNestedList(nFatherID, nSonID);

			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();

			oTable.open(ref oCodeBase, TableNames[(int)Tables.ListNesting]);
            oTable.appendStart();
            oTable.blank();
            CodeBase.Field4 oField = new CodeBase.Field4(oTable, "List");
            oField.assignInt(nFatherID);
            oField = new CodeBase.Field4(oTable, "List2Nest");
            oField.assignInt(nSonID);
            oTable.append();

            oTable.close();
            return true;
		}

        /// <summary>
        /// Get number of lists
        /// </summary>
        /// <returns>Number of lists</returns>
        public int GetNumOfLists()
        {
            CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Data4 oTable = new CodeBase.Data4();

            oTable.open(ref oCodeBase, TableNames[(int)Tables.List]);
            try
            {
                // Returns the same count as CountLists, with the template list excluded.
                return oTable.recCount() - 1;
            }
            finally
            {
                oTable.close();
            }
        }

		/// <summary>
		/// kill nesting record
		/// </summary>
		/// <param name="nFatherID">List id</param>
		/// <param name="nSonID">Id of nested list</param>        
		/// <returns>True if killed successfully</returns>
		public bool UnsetNestedList(int nFatherID, int nSonID)
		{
			// Searches the parent's rows through List_IDX and deletes the first one that names
			// nSonID; the result is true only when such a row was found. An empty table leaves
			// nRes at int.MaxValue, so the result is false. pack runs in every case.
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();

			oTable.open(ref oCodeBase, TableNames[(int)Tables.ListNesting]);
            oTable.top();
            oTable.select("List_IDX");
            CodeBase.Field4 oField = new CodeBase.Field4(oTable, "List2Nest");
            int nRes = int.MaxValue;
            if (oTable.recCount() > 0)
            {
                nRes = oTable.seek(nFatherID);
                while (nRes == 0)
                {
                    //nesting record was found
                    if (oField.getInt() == nSonID)
                    {
                        oTable.lockAll();
                        oTable.deleteRec();
                        break;
                    }
                    nRes = oTable.seekNext(nFatherID);
                }
            }
			oTable.pack();

			oTable.close();
			return (nRes == 0);
		}
		
        /// <summary>
        /// Get nested lists ids
        /// </summary>
        /// <param name="nListID">Father list id</param>        
        /// <returns>Array with ids</returns>
        public ArrayList GetNestedListsIDs(int nListID)
        {
            // Returns the IDs of the lists directly nested in nListID, one level only.
            CodeBase.Code4 oCodeBase = CodeBase;
            CodeBase.Data4 oTable = new CodeBase.Data4();
            oTable.open(ref oCodeBase, TableNames[(int)Tables.ListNesting]);
            oTable.top();

            ArrayList lstNested = new ArrayList();
            
            CodeBase.Field4 oNestedID = new CodeBase.Field4(oTable, "List2Nest");

            oTable.select("List_IDX");
            if (oTable.recCount() > 0)
            {
                int nRes = oTable.seek(nListID);
                while (nRes == 0)
                {
                    lstNested.Add(oNestedID.getInt());
                    nRes = oTable.seekNext(nListID);
                }
            }

            oTable.close();

            return lstNested;
        }

        /// <summary>
        /// Hack incoming hashtable to accord object structure
        /// </summary>
        /// <param name="oParams">Inclominho params assotiation</param>
        /// <returns>Hacked params</returns>
        private Hashtable TransformListNestingHash(Hashtable oParams)
        {
            return oParams;
        }
		#endregion

		/// <summary>
		/// Groups due digest waybills, one grouping per member and list. It walks Subs_IDX over the
		/// digest subscribers in MemberListSettings. For each whose NextDigest is at or before now,
		/// every ungrouped digest waybill of that member and list is put into one new grouping, the
		/// grouping is addressed to the member, and NextDigest is set to the time oDelegate
		/// returns.
		/// </summary>
		public void BuildDigests(NextDelegate oDelegate)
		{
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();			
			int nRes;

			//open table
			oTable.open(ref oCodeBase, TableNames[(int)Tables.MemberListSettings]);

			// An empty table skips all the work.
			if(oTable.recCount() > 0)
			{
				oTable.top();
				CodeBase.Field4 oNextDigest = new CodeBase.Field4(oTable, "NextDigest");
				CodeBase.Field4 oListID = new CodeBase.Field4(oTable, "List");
				CodeBase.Field4 oMemberID = new CodeBase.Field4(oTable, "Member");
			
				//create index of digest lists
				oTable.select("Subs_IDX");
				String strDigest = ((int)SubscribeMethod.Digest).ToString();

				nRes = oTable.seek(strDigest);
				while(nRes == 0)
				{
					String strDate = oNextDigest.dateTime();
                    if (strDate.Length > m_strCodeBaseDateFormat.Length)
                    {
                        strDate = strDate.Remove(m_strCodeBaseDateFormat.Length, strDate.Length - m_strCodeBaseDateFormat.Length);
                    }
                    // There is no fallback here: an unparsable NextDigest throws out of
                    // BuildDigests.
                    DateTime dtTime = DateTime.ParseExact(strDate, m_strCodeBaseDateFormat, CultureInfo.CurrentCulture);
					if(dtTime.CompareTo(DateTime.Now) <= 0)
					{
						//Next digest state found
						//find all not grouped waybills for that user
						int nLID = oListID.getInt();
						// nMID holds the Member field of the settings row.
						int nMID = oMemberID.getInt();
						// search wb for digest in mmwaybill table
						CodeBase.Data4 oTable1 = new CodeBase.Data4();
						oTable1.open(ref oCodeBase, TableNames[(int)Tables.MemberWaybill]);
						oTable1.top();
						oTable1.select("Digest_IDX");
						Hashtable oNewGrouping = null;
						CodeBase.Field4 oGrouping = new CodeBase.Field4(oTable1, "Grouping");
						// Digest_IDX is keyed member then list, so member 7 with list 3 is nine
						// spaces, 7, nine spaces, 3.
						String strTotal = nMID.ToString().PadLeft(10, ' ') + nLID.ToString().PadLeft(10, ' ');
						nRes = oTable1.seek(strTotal);
						while(nRes == 0)
						{
							if(oNewGrouping == null)
							{
								// The grouping is created only when at least one waybill is found,
								// so a member with nothing queued gets no empty grouping.
								oNewGrouping = CreateGrouping();
							}
							oTable1.lockAll();
							oGrouping.assignInt((int)oNewGrouping["ID"]);
							// The same key is sought again instead of calling seekNext. Once
							// Grouping is set, the row drops out of the Grouping=0 filter of
							// Digest_IDX, so the seek finds the next ungrouped row and fails when
							// none is left.
							nRes = oTable1.seek(strTotal);
						}
						if(oNewGrouping != null)
						{
							// Each ChangeMember call reopens the Grouping table to set one field
							// of the new grouping.
							ChangeMember(Tables.Grouping, (int)oNewGrouping["ID"], "SubsMode", 1);
							ChangeMember(Tables.Grouping, (int)oNewGrouping["ID"], "Recipient", nMID);
							ChangeMember(Tables.Grouping, (int)oNewGrouping["ID"], "State", 1);
						}
						oTable1.close();						
						// NextDigest is advanced for every due subscriber, whether or not any
						// waybill was grouped. The delegate receives the transformed settings
						// hash, and its result is formatted with the engine date pattern.
						oNextDigest.assignDateTime(oDelegate(TransformMemberListSettingsHash(ReadRecord(oTable))).ToString(m_strCodeBaseDateFormat));
					}
					nRes = oTable.seekNext(strDigest);
				}
			}
			oTable.close();
		}

		/// <summary>
		/// Groups due adaptive waybills, one grouping per member. It walks the Member table in
		/// record order. For each member whose NextAdapt is at or before now, every ungrouped
		/// adaptive waybill is put into one new grouping, the grouping is addressed to the member,
		/// the member is dropped from the cache, and NextAdapt is recomputed from AdaptFreq.
		/// </summary>
		public void BuildAdaptives()
		{
			CodeBase.Code4 oCodeBase = CodeBase;
			CodeBase.Data4 oTable = new CodeBase.Data4();
			
			//open table
			oTable.open(ref oCodeBase, TableNames[(int)Tables.Member]);
			try
			{
				if(oTable.recCount()>0)
				{
					oTable.top();
					CodeBase.Field4 oNextAdapt = new CodeBase.Field4(oTable, "NextAdapt");
					CodeBase.Field4 oAdaptFreq = new CodeBase.Field4(oTable, "AdaptFreq");
					CodeBase.Field4 oMemberID = new CodeBase.Field4(oTable, "ID");

					int nRes1 = 0;

					while(nRes1 == 0)
					{
						//for all members
						String strDate = oNextAdapt.dateTime();
                        if (strDate.Length > m_strCodeBaseDateFormat.Length)
                        {
                            strDate = strDate.Remove(m_strCodeBaseDateFormat.Length, strDate.Length - m_strCodeBaseDateFormat.Length);
                        }
                        // There is no fallback here: an unparsable NextAdapt throws, and the
                        // finally block still closes the Member table.
                        DateTime dtTime = DateTime.ParseExact(strDate, m_strCodeBaseDateFormat, CultureInfo.CurrentCulture);
						if(dtTime.CompareTo(DateTime.Now) <= 0)
						{
							//member has reached his time for getting adaptive
							int nMID = oMemberID.getInt();
							//find all not grouped adaptive waybills for this user
							CodeBase.Data4 oTable1 = new CodeBase.Data4();
							oTable1.open(ref oCodeBase, TableNames[(int)Tables.MemberWaybill]);
							try
							{
                                oTable1.top();
                                oTable1.select("Adapt_IDX");
                                Hashtable oNewGrouping = null;
                                CodeBase.Field4 oGrouping = new CodeBase.Field4(oTable1, "Grouping");
                                int nRes = oTable1.seek(nMID);
                                while (nRes == 0)
                                {
                                    if (oNewGrouping == null)
                                    {
                                        oNewGrouping = CreateGrouping();
                                    }
                                    oTable1.lockAll();
                                    oGrouping.assignInt((int)oNewGrouping["ID"]);

                                    // As in BuildDigests, the same member is sought again because
                                    // a grouped row leaves Adapt_IDX.
                                    nRes = oTable1.seek(nMID);
                                }
                                if (oNewGrouping != null)
                                {
                                    // SubsMode, Recipient and State of the new grouping are each
                                    // set by a separate ChangeMember call.
                                    ChangeMember(Tables.Grouping, (int)oNewGrouping["ID"], "SubsMode", 2);
                                    ChangeMember(Tables.Grouping, (int)oNewGrouping["ID"], "Recipient", nMID);
                                    ChangeMember(Tables.Grouping, (int)oNewGrouping["ID"], "State", 1);
									// remove member from cache - it is needed to calculate right adaptive freq
									Cached.RemoveFromCache("Member", nMID.ToString());
                                    //Fill Next Adaptive time from Adapt Frequency (days).
                                    try
                                    {
                                        // NextAdapt changes only when a grouping was made, so a
                                        // member with no ungrouped adaptive waybills stays due and
                                        // is checked again on the next run. If the calculation
                                        // throws, a warning is logged and NextAdapt keeps its old
                                        // value.
                                        oNextAdapt.assignDateTime(Member.NextAdaptiveCalculation(oAdaptFreq.getInt()).ToString(m_strCodeBaseDateFormat));
                                    }
                                    catch (Exception eErr)
                                    {
                                        Belririo.Logger.Logger.LogMessage(Belririo.Logger.LogLevel.Warning, "AMLEngine: Next adaptive not recounted for user " + oMemberID.getInt() + " . The exception was thrown: " + eErr.Message + "\n" + eErr.StackTrace);
                                    }
                                }
                            }
							finally
							{
								oTable1.close();
							}
						}
						nRes1 = oTable.skip();
					}
				}
			}
			finally
			{
				oTable.close();
			}
		}

        #region IDisposable Members

        /// <summary>
        /// Shuts down every per-thread Code4 handle that the CodeBase property created for this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            foreach (CodeBase.Code4 oTable in m_oCodeBases.Values)
            {
                oTable.initUndo();
            }
        }

        #endregion

        /// <summary>
        /// Returns the Code4 handle for the calling thread, keyed by the thread's hash code, so
        /// each thread works through its own handle. A missing handle, or one whose errorCode is
        /// not 0, is replaced: the old one is shut down with initUndo and a new one is configured
        /// and stored.
        /// </summary>
        private CodeBase.Code4 CodeBase
        {
            get
            {
                CodeBase.Code4 oTable = (CodeBase.Code4)m_oCodeBases[Thread.CurrentThread.GetHashCode()];

                if ((oTable == null) || (oTable.errorCode != 0))
                {
                    if (oTable != null)
                    {
                        oTable.initUndo();
                    }

					oTable = new CodeBase.Code4();
					oTable.compatibility = 30;
					oTable.lockAttempts = -1;
					oTable.accessMode	= 0;
					oTable.readOnly		= 0;
					oTable.readLock		= 0;
					oTable.lockEnforce	= 1;

                    // The handle is stored only after it is fully configured, so other code on
                    // this thread never sees a half-set-up engine. A Hashtable takes many readers but
                    // one writer at a time, so threads starting together store their handles in turn.
                    lock (m_oCodeBases)
                        m_oCodeBases[Thread.CurrentThread.GetHashCode()] = oTable;
                }
                return oTable;
            }
        }

		/// <summary>
		/// The 16-character pattern for every date written with assignDateTime and parsed back by
		/// ReadRecord, ParseDBDate and the timeout, digest and adaptive loops. It is eight date
		/// digits followed by hours, minutes and seconds separated by colons.
		/// </summary>
		private static String m_strCodeBaseDateFormat = "yyyyMMddHH:mm:ss";
		/// <summary>
		/// The regex captures the digits and dots after the first colon of the embedded revision
		/// keyword; CreateDefaultAMLSettings stores the result as DBVersion.
		/// </summary>
		private static String VERSION = Regex.Match("$Revision: 1.39 $", @"^[^\:]*\:\s*([0-9\.]*)", RegexOptions.Compiled).Groups[1].Value;

		#region class data
		/// <summary>
		/// list of database file names
		/// </summary>
		private String m_strDirectory;
		/// <summary>
		/// Table file names, indexed by the integer value of each Tables member, so their order
		/// must match that enum; InitDatabase rewrites them in place to full paths.
		/// </summary>
		private String[] TableNames = new String[12] {"Message.DBF", "Member.DBF", "MemberEmail.DBF", "MessageWaybill.DBF", "List.DBF", "AML.DBF", "ListWaybill.DBF", 
														"MemberListSettings.DBF", "Grouping.DBF", "MemberWaybill.DBF", "MessageBuildingSettings.DBF", "ListNesting.DBF"};
        /// <summary>
        /// Holds one Code4 handle per thread, keyed by Thread.GetHashCode. The CodeBase property
        /// fills and reads it, and Dispose shuts the handles down.
        /// </summary>
        private Hashtable m_oCodeBases = new Hashtable();

		/// <summary>
		/// Locking object for autoincrement thread safety
		/// </summary>
		private Hashtable m_oAutoIncrementLockers = new Hashtable();
		#endregion
	}
}
