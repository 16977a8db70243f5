/*
 * Declares two static lookup hashtables and an enum naming the engine's tables; both hashtables
 * stay null until something assigns them.
 */
namespace Belririo.AML.Engine {
  using System.Collections;

  //==========================================================================
  internal class _Tables {
    //**********************************************************************
    internal static Hashtable Columns;

    internal static Hashtable Tables;
  } //Class

  //==========================================================================
  internal enum Tables {
    //**********************************************************************
    Message,
    /// <summary>
    /// Members take the default numbering in declaration order, Message 0 through ListNesting 11.
    /// </summary>
    Member,
    MemberEmail,
    MessageWaybill,
    List,
    AML,
    ListWaybill,
    MemberListSettings,
    Grouping,
    MemberWaybill,
    MessageBuildingSettings,
    ListNesting
  } //enum
}
