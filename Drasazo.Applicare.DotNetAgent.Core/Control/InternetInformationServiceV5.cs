/*
 * Maps IIS control onto the IISADMIN Windows service and edits environment variables for the
 * account that the AccountManager reports. Start and Stop act on one ServiceController built in
 * the constructor. The variable methods turn the account name into a SID on every call and pass
 * that SID on.
 */
using System.Collections.Specialized;
using System.ServiceProcess;

namespace Drasazo.Applicare.DotNetAgent.Core.Control
{
	public class InternetInformationServiceV5 : InternetInformationService
	{
        public const string IISADMINServiceName = "IISADMIN";

		private readonly AccountManager _accountManager;
		private readonly ServiceController _iisAdminService;

		public InternetInformationServiceV5()
		{
            _accountManager = new AccountManager();
			// One controller per instance, shared by Start and Stop.
			_iisAdminService = new ServiceController(IISADMINServiceName);
		}

        public override void Start()
        {
			_iisAdminService.StartSafe();
        }

        public override void Stop()
        {
			_iisAdminService.StopSafe();
        }

		/// <summary>
		/// Does nothing when no account name is found or its SID cannot be resolved.
		/// </summary>
		public override void AppendEnvironmentVariables(StringDictionary variables)
		{
			string name = _accountManager.GetAccountName();
			if (!string.IsNullOrEmpty(name))
			{
				// The name and SID are looked up again on each call, so a changed account is
				// picked up without rebuilding this object.
				string sid = _accountManager.LookupAccountSid(name);
				if (sid != null)
					_accountManager.AppendEnvironmentVariables(sid, variables);
			}     
		}

		/// <summary>
		/// Mirrors AppendEnvironmentVariables and skips silently on the same conditions.
		/// </summary>
		public override void RemoveEnvironmentVariables(StringDictionary variables)
		{
			string name = _accountManager.GetAccountName();
			if (!string.IsNullOrEmpty(name))
			{
				string sid = _accountManager.LookupAccountSid(name);
				if (sid != null)
					_accountManager.RemoveEnvironmentVariables(sid, variables);
			}
		}
	}
}
