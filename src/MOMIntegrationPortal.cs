/*
 * Declares the portal contract that the tree reads, and the entity it hands back. GetAppSystems,
 * GetIBEntities and GetMsgTypeCategories take no argument, while the other lookups take integer
 * IDs. Five of them have a ForIB twin with the same parameters.
 */
using System.Data;

namespace SelsaRo.AIF.MOM.MOMIntegrationPortal
{
	/// <summary>
	/// The portal that the caller hands to BusinessEntityTreeView.MOMPortal. A call that fails
	/// returns null, and GetError(methodName) then gives the reason.
	/// </summary>
	public interface IMOMIntegrationPortalForClient
	{
		DataSet GetAppSystems();
		DataSet GetIBEntities();
		DataSet GetMsgTypeCategories();
		DataSet GetAppTypes(int appSysID);
		DataSet GetAppTypesForIB(int appSysID);
		DataSet GetSubAppTypes(int id, int appSysID);
		DataSet GetSubAppTypesForIB(int id, int appSysID);
		DataSet GetMsgTypes(int subSysID);
		DataSet GetMsgTypesForIB(int subSysID);
		DataSet GetAppTags(int subSysID);
		DataSet GetAppTagsForIB(int subSysID);
		DataSet GetMsgTypeForMOMService(int appTagID);
		string GetMsgSchema(int msgTypeID);
		string GetMsgSchemaForIB(int msgTypeID);
		string GetError(string methodName);
	}

	public class BusinessEntity
	{
		/// <summary>
		/// All four items are built with the entity, so callers can set IDs directly without a null
		/// check, as the tests' Entity helper does. Only ESBSDL starts out null.
		/// </summary>
		public BusinessEntityItem AppSys = new BusinessEntityItem();
		public BusinessEntityItem AppType = new BusinessEntityItem();
		public BusinessEntityItem AppTag = new BusinessEntityItem();
		public BusinessEntityItem MsgType = new BusinessEntityItem();
		public string ESBSDL;
	}

	public class BusinessEntityItem
	{
		public int ID;
		public string Value;
		public string Code;
	}
}
