// Stand-in for the integration portal server, which can't be had here. It answers the calls of
// IMOMIntegrationPortalForClient from a portal data file in DataSet XML, read anew on each call.
using System;
using System.Collections;
using System.Data;

namespace SelsaRo.AIF.MOM.MOMIntegrationPortal
{
	public class FilePortal : IMOMIntegrationPortalForClient
	{
		private string path;
		private Hashtable errors = new Hashtable();

		public FilePortal(string path)
		{
			this.path = path;
		}

		private static void AddTable(DataSet ds, string name, string intColumns, string stringColumns)
		{
			DataTable table = ds.Tables.Add(name);
			foreach (string column in intColumns.Split(' '))
			{
				table.Columns.Add(column, typeof(int));
			}
			foreach (string column in stringColumns.Split(' '))
			{
				table.Columns.Add(column, typeof(string));
			}
		}

		private DataSet Read(string method)
		{
			DataSet file = new DataSet("Portal");
			AddTable(file, "AppSystems", "ID AppSysID", "FriendName AppSystem");
			AddTable(file, "IBEntities", "AppSysID", "FriendName EntityTag");
			AddTable(file, "AppTypes", "ID ParentID AppSysID", "FriendName AppType AppSystem EntityTag");
			AddTable(file, "MsgTypes", "ID AppTypeID", "FriendName MsgType Schema");
			AddTable(file, "AppTags", "ID AppTypeID MsgTypeID", "FriendName AppTag");
			AddTable(file, "MsgTypeCategories", "ID", "FriendName");
			try
			{
				file.ReadXml(path);
			}
			catch (Exception e)
			{
				errors[method] = e.Message;
				return null;
			}
			errors.Remove(method);
			return file;
		}

		/// <summary>
		/// The rows of source whose columns equal the values, given as column, value pairs.
		/// </summary>
		private static DataSet Rows(DataTable source, params object[] where)
		{
			DataTable result = source.Clone();
			foreach (DataRow row in source.Rows)
			{
				bool match = true;
				for (int i = 0; i < where.Length; i += 2)
				{
					match = match && row[(string)where[i]].Equals(where[i + 1]);
				}
				if (match)
				{
					result.ImportRow(row);
				}
			}
			DataSet ds = new DataSet();
			ds.Tables.Add(result);
			return ds;
		}

		private DataSet Select(string method, string table, params object[] where)
		{
			DataSet file = Read(method);
			return file == null ? null : Rows(file.Tables[table], where);
		}

		private string Schema(string method, int msgTypeID)
		{
			DataSet ds = Select(method, "MsgTypes", "ID", msgTypeID);
			if (ds == null || ds.Tables[0].Rows.Count == 0)
			{
				return null;
			}
			return ds.Tables[0].Rows[0]["Schema"] as string;
		}

		public DataSet GetAppSystems() { return Select("GetAppSystems", "AppSystems"); }
		public DataSet GetIBEntities() { return Select("GetIBEntities", "IBEntities"); }
		public DataSet GetMsgTypeCategories() { return Select("GetMsgTypeCategories", "MsgTypeCategories"); }
		public DataSet GetAppTypes(int appSysID) { return Select("GetAppTypes", "AppTypes", "ParentID", 0, "AppSysID", appSysID); }
		public DataSet GetAppTypesForIB(int appSysID) { return Select("GetAppTypesForIB", "AppTypes", "ParentID", 0, "AppSysID", appSysID); }
		public DataSet GetSubAppTypes(int id, int appSysID) { return Select("GetSubAppTypes", "AppTypes", "ParentID", id, "AppSysID", appSysID); }
		public DataSet GetSubAppTypesForIB(int id, int appSysID) { return Select("GetSubAppTypesForIB", "AppTypes", "ParentID", id, "AppSysID", appSysID); }
		public DataSet GetMsgTypes(int subSysID) { return Select("GetMsgTypes", "MsgTypes", "AppTypeID", subSysID); }
		public DataSet GetMsgTypesForIB(int subSysID) { return Select("GetMsgTypesForIB", "MsgTypes", "AppTypeID", subSysID); }
		public DataSet GetAppTags(int subSysID) { return Select("GetAppTags", "AppTags", "AppTypeID", subSysID); }
		public DataSet GetAppTagsForIB(int subSysID) { return Select("GetAppTagsForIB", "AppTags", "AppTypeID", subSysID); }
		public string GetMsgSchema(int msgTypeID) { return Schema("GetMsgSchema", msgTypeID); }
		public string GetMsgSchemaForIB(int msgTypeID) { return Schema("GetMsgSchemaForIB", msgTypeID); }

		public DataSet GetMsgTypeForMOMService(int appTagID)
		{
			DataSet file = Read("GetMsgTypeForMOMService");
			if (file == null)
			{
				return null;
			}
			DataTable tags = Rows(file.Tables["AppTags"], "ID", appTagID).Tables[0];
			object msgTypeID = tags.Rows.Count > 0 ? tags.Rows[0]["MsgTypeID"] : null;
			return Rows(file.Tables["MsgTypes"], "ID", msgTypeID);
		}

		public string GetError(string methodName)
		{
			return errors[methodName] as string;
		}
	}
}
