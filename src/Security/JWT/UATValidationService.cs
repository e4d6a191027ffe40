/*
 * Validates user authentication tokens against the user management service's identity. It plugs
 * issuer, audience and token-version rules into AbstractAuthService, and ValidateToken runs the
 * base Validate and then checks user details and tenant consistency before returning TokenDetails.
 * Two lazily built singletons read the static SingletonPropertyLoader when they are first created.
 * That loader has to be set through GetInstance(PropertyLoader) before either Value is first read,
 * or the instance is built with the initial null.
 */
using System;
using System.Collections.Generic;

using LandeRen.Foundation.Common;
using LandeRen.Foundation.Web;
using LandeRen.Foundation.Common.UserMgnt.DTO;
using LandeRen.Foundation.Common.UserMgnt.Exception;
using LandeRen.Foundation.Crypto.JWT;

namespace LandeRen.Foundation.Security.JWT
{
	public class UATValidationService : AbstractAuthService
	{
		/// <summary>
		/// SupportedTokenVersions returns this list, so the base class's version check is made
		/// against this single entry. To accept another token version, add its ID here.
		/// </summary>
		protected readonly List<string> USER_AUTHENTICATION_TOKEN_SUPPORTED_VERSIONS = new List<string>()
		{
			"de979883-da85-4e44-99f2-68367bbd630b"
		};

		/// <summary>
		/// The claims shape that ValidateToken asks Validate to produce, with GetTokenVersion
		/// returning UserAuthenticationTokenVersionID as the token's version.
		/// </summary>
		public class UATClaims : ClaimsWithTypeAndVersion
		{
			public string UserAuthenticationTokenVersionID { get; set; }

			public override string GetTokenVersion()
			{
				return UserAuthenticationTokenVersionID;
			}
			public UATClaims() {
			}

			public UATClaims(SOLRAZOUserAuthDetails solrazoUserAuthDetails) : base(solrazoUserAuthDetails)
			{
			}
		}

		/// <summary>
		/// The same identity serves as both the only authorized issuer and the only authorized
		/// audience.
		/// </summary>
		protected JWTIdentity UATIdentity { get; } = new JWTIdentity.Identity(new ServiceId(ServiceType.USER_MANAGEMENT_SERVICE.AppName), ServiceType.USER_MANAGEMENT_SERVICE, TenantId.GLOBAL);

		//supply global ums as this is validator for ums type only
		protected UATValidationService(PropertyLoader propertyLoader) : base(ServiceType.USER_MANAGEMENT_SERVICE, new ServiceId(ServiceType.USER_MANAGEMENT_SERVICE.AppName), propertyLoader)
		{
		}

		private static readonly object instanceLock = new object();
		/// <summary>
		/// This is shared by both lazy instances and read only inside their factories. Changing it
		/// after an instance is built does not affect that instance.
		/// </summary>
		protected static PropertyLoader SingletonPropertyLoader = null;


		/// <summary>
		/// In PublicationOnly mode, racing threads may each run the factory, but the first to
		/// finish is the one published and returned to all of them.
		/// </summary>
		private static readonly Lazy<UATValidationService> INSTANCE = new Lazy<UATValidationService>(
			() => new UATValidationService(SingletonPropertyLoader), System.Threading.LazyThreadSafetyMode.PublicationOnly
			);
		/// <summary>
		/// If this runs before any loader has been supplied, the singleton is built with a null
		/// loader, and a later GetInstance(loader) with a real loader is then refused.
		/// </summary>
		public static UATValidationService GetInstance() 
		{
				return INSTANCE.Value;
		}
		public static UATValidationService GetInstance(PropertyLoader propertyLoader)
		{
			// Once built, a different loader is refused. Passing the same loader again just
			// returns the instance. The lock makes the check, the store and the build one step.
			lock (INSTANCE)
			{
				// The lock is taken only here, so GetInstance() and GetInstanceIgnoringExpiration
				// can still trigger construction without it.
				if (INSTANCE.IsValueCreated && !ReferenceEquals(SingletonPropertyLoader, propertyLoader))
				{
					throw new FoundationException("UATValidationService has already been build using a different property loader");
				}
				else
				{
					SingletonPropertyLoader = propertyLoader;
							
					return INSTANCE.Value;
				}
			}
		}

		/// <summary>
		/// This instance is separate from INSTANCE and gets the widest clock skew, Int32.MaxValue.
		/// GetInstance(loader) never checks this instance, so it keeps whatever loader was set when
		/// it was first read.
		/// </summary>
		private static readonly Lazy<UATValidationService> INSTANCE_IGNORING_EXPIRATION = new Lazy<UATValidationService>(
			() =>
			{
				UATValidationService uatValidationService = new UATValidationService(SingletonPropertyLoader);
				uatValidationService.Context.MaxClockScew = Int32.MaxValue;
				return uatValidationService;
			}, System.Threading.LazyThreadSafetyMode.PublicationOnly
			);
		public static UATValidationService GetInstanceIgnoringExpiration()
		{
			return INSTANCE_IGNORING_EXPIRATION.Value;
		}

		protected override HashSet<JWTIdentity> AuthorizedIssuers
		{
			get
			{
				return new HashSet<JWTIdentity>()
				{
					UATIdentity
				};
			}
		}

		protected override HashSet<JWTIdentity> AuthorizedSubjects
		{
			get
			{
				return null;
			}
		}

		protected override HashSet<JWTIdentity> AuthorizedAudiences
		{
			get
			{
				return new HashSet<JWTIdentity>()
				{
					UATIdentity
				};
			}
		}

		protected override List<string> SupportedTokenVersions
		{
			get
			{
				return USER_AUTHENTICATION_TOKEN_SUPPORTED_VERSIONS;
			}
		}

		/// <summary>
		/// Steps run in a fixed order: reject blank input, strip the prefix, validate signature and
		/// claims in the base class, then check user details and tenant. Each failure throws
		/// InvalidTokenClaimsException except errors raised inside Validate itself.
		/// </summary>
		public TokenDetails ValidateToken(string jweToken)
		{
			if (string.IsNullOrWhiteSpace(jweToken))
			{
				throw new InvalidTokenClaimsException("Token is null or empty");
			}

			string token = jweToken;
			// Accepts tokens with or without the service prefix. A token of the prefix followed by
			// "abc" is validated as "abc".
			if (token.StartsWith(CONST.SERVICEAUTHTOKEN_PREFIX))
			{
				token = jweToken.Substring(CONST.SERVICEAUTHTOKEN_PREFIX.Length);
			}
			UATClaims claims = Validate<UATClaims>(token);

			SOLRAZOUserAuthDetails validDetail = claims.getVerifiedUserAuthDetails();

			if (validDetail == null)
			{
				throw new InvalidTokenClaimsException("Required User Details are not included in the claims.");
			}
			// Check is tenant provided match with tenant in token.
			if (String.IsNullOrEmpty(claims.sub) || !claims.sub.EndsWith(validDetail.tenantId))
			{
				throw new InvalidTokenClaimsException("User Details are not consistent with Tenant context!");
			}

			// exp counts seconds since the Unix epoch. The resulting DateTime holds UTC clock time
			// with Kind Unspecified.
			return new TokenDetails(ServiceType.USER_MANAGEMENT_SERVICE, validDetail, claims, DateTimeOffset.FromUnixTimeSeconds(claims.exp.Value).DateTime);

		}
	}
}
