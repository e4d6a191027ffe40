/*
 * Runs one pass against the services at the given address. It logs a user in, validates the
 * returned user token, creates a group, lists the groups, then asks for licence information,
 * printing each result. The client base URLs and the licensing name and feature are static
 * settings, so they are set before any call. The same RequestContext is passed to every call.
 */
using LandeRen.Foundation.Common;
using LandeRen.Foundation.Licensing;
using LandeRen.Foundation.Security.JWT;
using LandeRen.Foundation.UserManagement;
using LandeRen.Foundation.Web;
using System;

namespace LandeRen.Foundation.Example
{
    /// <summary>
    /// Usage: UmsExample.exe BASE_URL (the user-management and configuration services, or their
    /// stand-in). Logs a user in, checks the user token, creates and lists a group, asks for a
    /// licence.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // args[0] is required; with no argument this line throws IndexOutOfRangeException.
            UMSClient.UMSBaseUrl = LicensingClient.LicensingBaseUrl = args[0];
            LicensingClient.ApplicationName = "CM";
            LicensingClient.LicenseFeatureId = "capture";
            RequestContext context = new RequestContext { TenantId = "tenant1", CallingService = ServiceType.CAPTURE_MANAGER };

            var login = UMSClient.UMSLogin(context, new UMSModel { tenantId = "tenant1", username = "bob", password = "bob-password" });
            Console.WriteLine("login: " + login.Item1 + " " + login.Item2);

            // Item3 of the login result is used as the user token, prefixed with "Bearer ".
            var user = UATValidationService.GetInstance().ValidateToken("Bearer " + login.Item3);
            Console.WriteLine("user token: tenant " + user.UserAuthDetails.tenantId + ", expires " + user.Expiration.ToString("u"));

            var created = UMSClient.CreateUMSSecurityGroup(context, new UMSGroupInfo { groupName = "operators", description = "Operators", tenantId = "tenant1" });
            Console.WriteLine("create group: " + created.Item1 + " " + created.Item2);

            var groups = UMSClient.GetUMSSecurityGroup(context);
            Console.WriteLine("groups: " + groups.Item1 + " " + groups.Item2);

            // A licence failure is only printed, so the program still ends normally.
            try
            {
                LicensingClient.GetLicenseInfo(context);
            }
            catch (Exception e)
            {
                Console.WriteLine("licence: " + e.GetType().Name + ": " + e.Message);
            }
        }
    }
}
