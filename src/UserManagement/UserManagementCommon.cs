/*
 * Plain data carriers with public fields and no logic, passed by UMSClient as request payloads.
 * They hold login credentials, a first-login password change that adds newPassword, and a security
 * group's details.
 */
namespace LandeRen.Foundation.UserManagement
{
	public class UMSModel
	{
		public string applicationId;
		public string tenantId;
		public string username;
		public string password;

		public UMSModel() { }



	}



	public class UMSChangePasswordModel
	{
		public string applicationId;
		public string tenantId;
		public string username;
		public string password;
		public string newPassword;
		public UMSChangePasswordModel(){ }



	}

	public class UMSGroupInfo
	{
		public string groupName;
		public string origGroupName;
		public string description;
		public string[] permissions;
		public string[] workflowPermissions;
		/// <summary>
		/// members is a separate count from the users array. Nothing here keeps the two in step.
		/// </summary>
		public int members;
		public string[] users;
		public string createdDate;
		public string createdBy;
		public string modifiedDate;
		public string distinguishedName;
		public string tenantId;
		public bool isAdminGroup;

		public UMSGroupInfo(){ }
	}
}
