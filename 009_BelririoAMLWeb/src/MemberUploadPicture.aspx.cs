/*
 * Lets a member, or the admin acting for one, upload a picture or signature image that is scaled
 * down and stored as a JPEG under the application's photos folder. Page_Load picks the image kind
 * from the imgtype value into PS, marks the form as multipart and checks that the target member
 * exists. Usually the Save click passes no bytes, so the file posted in Picture is decoded. When
 * IsIntorel holds, Page_Load instead takes the upload name from the raw request and feeds that
 * file's bytes in. Save_Picture then checks rights, chooses the file path, saves the image and
 * redirects to MemberSettings.
 */
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Belririo.AML.Engine;
using ListItem=System.Web.UI.WebControls.ListItem;
using DataGrid=System.Web.UI.WebControls.DataGrid;
using Label=System.Web.UI.WebControls.Label;

namespace Belririo.AML.Web
{
	public class MemberUploadPicture : System.Web.UI.Page
	{
		/// <summary>
		/// Brown is shown when the request names a member by email or ID, Red when the page works
		/// on the signed-in user; Page_Load hides both first and then shows exactly one.
		/// </summary>
		protected System.Web.UI.WebControls.PlaceHolder Brown;
		protected System.Web.UI.WebControls.PlaceHolder Red;
		
		#region MemberList
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help9;
		protected System.Web.UI.WebControls.PlaceHolder DoneErr;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder1;
		protected System.Web.UI.WebControls.Button Save;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Help99;
		protected System.Web.UI.HtmlControls.HtmlInputFile Picture;
		protected Belririo.Web.UI.WebControls.ConditionalPlaceHolder Conditionalplaceholder2;
		protected System.Web.UI.WebControls.PlaceHolder DoneOK;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		/// <summary>
		/// Holds signature or picture; Save_Picture compares it to choose the file suffix and size
		/// bounds, and Page_Load sets it before any save path runs.
		/// </summary>
		protected string PS;

		private bool IsIntorel
		{
			get
			{
				// True when the SERVER_SOFTWARE variable contains WEBSvr/ASP; only then does
				// Page_Load look for the upload through PictureFileName.
				return Context.Request.ServerVariables["SERVER_SOFTWARE"].IndexOf("WEBSvr/ASP")>-1;
			}
		}

		private string PictureFileName
		{
			get
			{
				// read full message into a byte array
				byte[] x = new byte[Request.InputStream.Length];
				Request.InputStream.Read(x, 0, x.Length);
				// The body is turned into a string so the multipart headers can be searched as
				// text.
				string s = Convert.ByteArray2String(x);
				x=null;

				// find position of file name in message
				int p = s.IndexOf("name=\"Picture\""); if (p<0) return null;
				// Searching from the Picture field's position ties the filename to that form part;
				// a missing marker gives null, which File.Exists in Page_Load treats as not found.
				p = s.IndexOf("filename=\"",p); if (p<0) return null;
				// The offset 10 is the length of filename=" so the name starts right after the
				// opening quote and ends before the closing one. Path.GetFileName keeps only the
				// last segment, e.g. C:\pics\me.jpg becomes me.jpg where backslash separates
				// directories; elsewhere the backslash survives and the check below throws.
				int q = s.IndexOf('"', p+10);
				s = System.IO.Path.GetFileName(s.Substring(p+10, q-p-10));
				// do not allow a path with directories
				if (s.IndexOf('\\')>-1) 
					throw new System.Security.SecurityException();
				s=Context.Request.PhysicalApplicationPath + "Uploads" + System.IO.Path.DirectorySeparatorChar +  s;
				return s;
			}
		}
		#endregion
		private void Page_Load(object sender, System.EventArgs e)
		{
			Brown.Visible = false;
			Red.Visible = false;

			if (Request["imgtype"]!=null && Request["imgtype"]=="sign")
			{
				PS = "signature";
			}
			else
			{
				PS = "picture";
			}

			string strMail = Request["email"];
			string strID=Request["ID"];

			if(IsIntorel)
			{
				if (IsPostBack)
				{
					// The file must already exist under Uploads, otherwise nothing is saved on
					// this postback.
					string strFileName = PictureFileName;
					if(System.IO.File.Exists(strFileName))
						Save_Picture(strFileName);
				}
			}

			((System.Web.UI.HtmlControls.HtmlControl)Form1).Attributes["enctype"] = "multipart/form-data";
			if( strID == "")strID = null;

			// With neither email nor ID the signed-in user is the target; these lookups only
			// confirm the member exists, and rights are checked in Save_Picture.
			if (strMail == null & strID == null)
			{
				strMail = Global.AuthenticatedUser(this.Context).MainEmailAddress;
				this.Red.Visible = true;
			}
			else
				this.Brown.Visible = true;

			Member member;

			if (strID != null)
			{
				member = RemoteController.Remote.GetMember(int.Parse(strID));
				if (member == null) Response.Redirect("AuthorizationFailed.aspx", true);
			}
			else if (strMail != null)
			{
				member = RemoteController.Remote.FindMemberByEmail(strMail);
				if (member == null) Response.Redirect("AuthorizationFailed.aspx", true);
			}
			else
			{
				strMail = Global.AuthenticatedUser(this.Context).MainEmailAddress;
				member = RemoteController.Remote.FindMemberByEmail(strMail);
				if (member == null) Response.Redirect("AuthorizationFailed.aspx", true);
			}
		}
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			Save.Click += new EventHandler(Save_Picture);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		protected string GetFileName(int ID)
		{
			// A non-negative int always formats to twelve digits, so the loop cuts six two-digit
			// directory levels, each ending in the separator; e.g. ID 1234 gives
			// 00/00/00/00/12/34/ where the separator is a slash.
			string str =  ID.ToString("000000000000");
			string strFNM="";

			while (str.Length>0)
			{
				strFNM = strFNM + str.Substring(0,2) + System.IO.Path.DirectorySeparatorChar;
				str=str.Remove(0,2);
			}

			return strFNM;
		}

		/// <summary>
		/// The callers pass the bitmap width and height first. The larger side is set to its bound
		/// and the other is scaled by integer division: 400 by 300 with bounds 80 and 100 gives 80
		/// by 60, and 300 by 600 gives 50 by 100. The scaled side is not checked against its own
		/// bound, so 1000 by 800 with bounds 150 and 50 gives 150 by 120. Equal sides both take the
		/// smaller bound.
		/// </summary>
		protected System.Drawing.Size velikost_nahledu(int sirka, int vyska, int maxx, int maxy)
		{
			int x1 = 0;
			int y1 = 0;

			if (vyska > sirka)
			{
				y1 = maxy;
				x1 = System.Convert.ToUInt16(sirka * y1 / vyska);
			}
			else if(sirka > vyska)
			{
				x1 = maxx;
				y1 = System.Convert.ToUInt16(vyska * x1 / sirka);
			}
			else
			{
				y1 = Math.Min(maxx, maxy);
				x1 = y1;
			}

			return new System.Drawing.Size(x1, y1);
		}

		protected void Save_Picture(object sender, System.EventArgs e)
		{
			// Null makes the byte[] overload decode the file posted in the Picture control.
			Save_Picture((byte[])null);
		}

		protected void Save_Picture(string strFileName)
		{
			System.IO.FileStream fs = System.IO.File.OpenRead(strFileName);
			byte[] buf = new byte[fs.Length];
			fs.Read(buf, 0, buf.Length);
			fs.Close();
			// The upload is deleted before decoding, so it is removed even if the image cannot be
			// read.
			System.IO.File.Delete(strFileName);

			Save_Picture(buf);

		}

		protected void Save_Picture(byte[] aContent)
		{
			try
			{
				string strMail = Request["email"];
				string strID=Request["ID"];
				if(strID == "")
					strID = null;

				Member member;
				if (strID != null)
				{
					member = RemoteController.Remote.GetMember(int.Parse(strID));
					if (member == null) Response.Redirect("AuthorizationFailed.aspx", true);
					// An ID may name another member only for the admin, an email always needs the
					// admin, and with neither the signed-in user changes their own image.
					if (member.Equals(Global.AuthenticatedUser(this.Context)) == false && Global.AuthenticatedUser(this.Context).Equals(RemoteController.Remote.AML.Admin) == false)
						Response.Redirect("AuthorizationFailed.aspx", true);
				}
				else if (strMail != null)
				{
					member = RemoteController.Remote.FindMemberByEmail(strMail);
					if (Global.AuthenticatedUser(this.Context).Equals(RemoteController.Remote.AML.Admin) == false)
						Response.Redirect("AuthorizationFailed.aspx", true);

				}
				else
				{
					strMail = Global.AuthenticatedUser(this.Context).MainEmailAddress;
					member = RemoteController.Remote.FindMemberByEmail(strMail);
					if (member == null) Response.Redirect("AuthorizationFailed.aspx", true);
				}

				string sPath = this.Context.Request.PhysicalApplicationPath + @"photos" + System.IO.Path.DirectorySeparatorChar + GetFileName(member.ID);

				try
				{
					System.IO.Directory.CreateDirectory(sPath);
				}
				catch
				{}

				int nNumb;
				// A member without a photo number gets a random one seeded from the clock; an
				// existing number is reused, so a new upload overwrites the earlier file of the
				// same kind.
				if (member.Photo==0)
				{
					System.Random rnd = new System.Random((int)System.DateTime.Now.Ticks);
					nNumb = rnd.Next();
				}
				else nNumb = member.Photo;

				string sFile;
				if (PS=="signature")
				{
					sFile = sPath + nNumb.ToString() + "_sign.jpg";
				}
				else
				{
					sFile = sPath + nNumb.ToString() + "_photo.jpg";
				}

				System.Drawing.Bitmap objBitmap;
			
				if (aContent!=null)
				{
					objBitmap = new System.Drawing.Bitmap(new System.IO.MemoryStream(aContent));
				}
				else
				{
					objBitmap = new System.Drawing.Bitmap(this.Picture.PostedFile.InputStream);
				}
				
				System.Drawing.Size sz;
			
				if (PS=="signature")
					sz = velikost_nahledu(objBitmap.Width, objBitmap.Height, 150, 50);
				else
					sz = velikost_nahledu(objBitmap.Width, objBitmap.Height, 80, 100);
				
				System.Drawing.Bitmap objBitmapNew;
				// This Bitmap constructor scales the source image to the computed size.
				objBitmapNew = new System.Drawing.Bitmap(objBitmap, sz);

				System.Drawing.Graphics objGraphics;
				objGraphics = System.Drawing.Graphics.FromImage(objBitmapNew);
				objGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

				objBitmapNew.Save(sFile, System.Drawing.Imaging.ImageFormat.Jpeg);
				
				objGraphics.Dispose();
				objBitmapNew.Dispose();
				objBitmap.Dispose();
				Picture.Dispose();
						
				member.Photo = nNumb;

				DoneOK.Visible = true;

				if (member.Equals(Global.AuthenticatedUser(this.Context)))
				{
					Response.Redirect("MemberSettings.aspx", true);
				} 
				else
				{
					Response.Redirect("MemberSettings.aspx?ID=" + member.ID, true);
				}
			} 
			catch (Exception)
			{
				// Any exception, from a bad ID to an unreadable image or a failed write, shows
				// DoneErr.
				this.DoneErr.Visible = true;
			}

		}
	}
}
