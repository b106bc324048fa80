/*
 * Helpers that unwrap objects stored in WinForms TreeNode tags and turn DataTable rows into
 * lookups. GetRealNodeTagObject walks from the node to its TreeNodeTagInfo, then its
 * CommonNodeTag, then RealObject, and returns null as soon as any link is missing or of the wrong
 * type.
 */
using System.Windows.Forms;
using System.Collections;
using System.Data;

namespace SelsaRo.AIF.MOM.BusinessEntityTreeView
{
    public enum TreeNodeType
    {
        AppSys,
        SubSys,
        AppTagGroup,
        AppTag,
        MsgTypeGroup,
        MsgTypeCategory,
        MsgTypeForSubSys,
        MsgTypeForAppTag,
        IBEntity,
        IBSubSys,
        IBMsgTypeGroup,
        IBMsgTypeCategory,
        IBMsgTypeForSubSys,
        IBMsgTypeForAppTag,
        IBMsgType,
        IBAppTagGroup,
        IBAppTag
    }


    public class Common
    {
        public static TreeNodeTagInfo GetNodeTagObject(TreeNode theNode)
        {
            if (theNode == null)
            {
                return null;
            }
            // The as cast gives null rather than throwing when Tag is empty or holds another type.
            return theNode.Tag as TreeNodeTagInfo;
        }


        public static Hashtable GetRealNodeTagObject(TreeNode theNode)
        {
            if (theNode == null)
            {
                return null;
            }
            TreeNodeTagInfo nodeTagInfoObject = theNode.Tag as TreeNodeTagInfo;
            if (nodeTagInfoObject == null)
            {
                return null;
            }
            CommonNodeTag commonNodeTagObject = nodeTagInfoObject.Tag;
            if (commonNodeTagObject == null || commonNodeTagObject.RealObject == null)
            {
                return null;
            }
            // A RealObject that is not a Hashtable also gives null, so callers cannot tell this
            // apart from a missing tag.
            return commonNodeTagObject.RealObject as Hashtable;
        }


        public static Hashtable DataRowToHashtable(DataRow row)
        {
            if (row == null)
            {
                return null;
            }
            Hashtable ht = new Hashtable();
            DataTable theTable = row.Table;
            for (int i = 0; i < theTable.Columns.Count; i++)
            {
                DataColumn theColumn = theTable.Columns[i];
                // Keys are the column names and values are kept as stored, so a database null
                // arrives as DBNull.Value rather than null.
                ht.Add(theColumn.ColumnName, row[i]);
            }
            return ht;
        }

        public static DataRow FilteRowForDataTable(int iID, DataTable dt)
        {
            if (dt != null
                && dt.Rows.Count > 0)
            {
                // Rows.Find searches by primary key and throws MissingPrimaryKeyException if the
                // table defines none. When no row matches, it returns null.
                return dt.Rows.Find(iID);
            }
            return null;
        }
    }
}
