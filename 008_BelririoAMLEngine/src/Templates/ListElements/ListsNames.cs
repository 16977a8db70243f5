/*
 * Prints the names of the lists in the "Lists" context array, each optionally followed by its
 * address in angle brackets, joined by a configurable separator.
 */
using System;
using System.Collections;
using System.Text;

namespace Belririo.AML.Engine.Templates.ListElements
{
	public class ListsNames : Element
	{
		private string m_strSeparator = ", ";
		private bool m_bShowEmails = true;

		internal ListsNames()
		{
		}

		internal override void Init()
		{
			base.Init();
			if (this["separator"] != null)
			{
				m_strSeparator = this["separator"];
			}
			// Only a case-insensitive "false" hides addresses; any other value leaves them shown.
			if (this["emails"] != null && this["emails"].ToLower().Equals("false"))
			{
				m_bShowEmails = false;
			}
		}

		public override void Process(Hashtable oContext, StringBuilder oOutput)
		{
			if (oContext["Lists"] == null)
			{
				oOutput.Append(" Context doesnot contain the data for the element '" + Name + "' ");
				return;
			}
			bool bFirst = true;
			IListContainer[] oContainers = oContext["Lists"] as IListContainer[];
			foreach (IListContainer oContainer in oContainers)
			{
				// The separator goes before every entry but the first, e.g. two lists give "A
				// <a@x>, B <b@x>" with the defaults.
				if (!bFirst)
				{
					oOutput.Append(m_strSeparator);
				}
				else
				{
					bFirst = false;
				}
				oOutput.Append(Transform(oContainer.List.Name, oContext));
				if (m_bShowEmails)
				{
					oOutput.Append(Transform(" <" + oContainer.List.Email + ">", oContext));
				}
			}
		}
	}
}
