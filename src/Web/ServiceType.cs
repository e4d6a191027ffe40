/*
 * Defines the known service identities, each a static ServiceType built from a short app name
 * passed to AllServiceTypes. The private constructor means these fields are the only instances
 * this class creates. getFromAppName maps a name back to an instance by scanning the base class's
 * knownTypes.
 */
using LandeRen.Foundation.Common.Web;
using System;

namespace LandeRen.Foundation.Web
{
    public class ServiceType : AllServiceTypes
    {
		public static ServiceType LOGGING_SERVICE = new ServiceType("log");
		/// <summary>
		/// This is an alias, not a new instance. AUDIT_SERVICE and LOGGING_SERVICE are the same
		/// object and share the app name "log".
		/// </summary>
		public static ServiceType AUDIT_SERVICE = LOGGING_SERVICE;
		public static ServiceType USER_MANAGEMENT_SERVICE = new ServiceType("ums");
		public static ServiceType CONFIG_SERVICE = new ServiceType("cfg");
		public static ServiceType SCDI_SERVICE = new ServiceType("scdi");
		public static ServiceType RMM_SERVICE = new ServiceType("rmm");
        public static ServiceType RMM_WEBUI = new ServiceType("rmmwebui");
        public static ServiceType CardWizard = new ServiceType("CardWizard");
		public static ServiceType CardWizard_WEBUI = new ServiceType("CardWizardwebui");
        public static ServiceType CardWizard_WebAPI = new ServiceType("cw-webapi");
        public static ServiceType CardWizard_AdminAPI = new ServiceType("cw-adminapi");
        public static ServiceType CardWizard_BusinessSvc = new ServiceType("cw-bs");
        public static ServiceType CardWizard_ExtensionSvc = new ServiceType("cw-ext");
        public static ServiceType DPI = new ServiceType("DPI");
		public static ServiceType TrueCredential = new ServiceType("TC");
		public static ServiceType IntelliTrust = new ServiceType("IT");
		public static ServiceType TMS = new ServiceType("tms");
		public static ServiceType BROKER = new ServiceType("broker");
		public static ServiceType SCBP = new ServiceType("SCBP");
		public static ServiceType CEM = new ServiceType("CEM");
		public static ServiceType TMS_WEBUI = new ServiceType("tmswebui");
		public static ServiceType EMV_SERVICE = new ServiceType("EMV");
		public static ServiceType TRUSTED_HUB_SERVICE = new ServiceType("trustedhub");
		public static ServiceType TRUSTED_ENDPOINT = new ServiceType("trustedep");
		public static ServiceType DEVICE_DISPATCHER = new ServiceType("dds");
		public static ServiceType KMS = new ServiceType("KMS");
		public static ServiceType CAPTURE_MANAGER = new ServiceType("CM");
		public static ServiceType Key_Manager_App = new ServiceType("KMS_APP");
        public static ServiceType Key_Manager_UI = new ServiceType("KMS_UI");
        public static ServiceType EMV_Profile_Manager_App = new ServiceType("EMV_APP");
        public static ServiceType EMV_Profile_Manager_UI = new ServiceType("EMV_UI");
        public static ServiceType HSM_Service = new ServiceType("HSM");

        /// <summary>
        /// The app name is handed to the base class, which exposes it as AppName. getFromAppName
        /// later compares against that value.
        /// </summary>
        private ServiceType(string serviceName) : base(serviceName)
		{
			
		}

		/// <summary>
		/// The comparison ignores case under the current culture, so "UMS" and "ums" both return
		/// USER_MANAGEMENT_SERVICE, and results can depend on the culture's casing rules. Entries
		/// in knownTypes that are not ServiceType are skipped, and the first match wins. A null
		/// appName, or a name with no match, returns null.
		/// </summary>
		public static ServiceType getFromAppName(string appName)
		{
			foreach(var item in knownTypes)
			{
				ServiceType st = item as ServiceType;
				if( st != null && item.AppName.Equals(appName, StringComparison.CurrentCultureIgnoreCase))
				{
					return st;
				}
			}
			return null;
		}
	}
}
