/*
 * Contacts the registration SOAP service to activate, refresh and query product keys. It stores
 * the results in the XML config file, Settings.Registration, TLicence and
 * TContext.Current.ActivationInfo, and builds the plain-text reports for license commands.
 * LicenseRefresh first runs the nested GarroraJobs and Remote refreshers, which overwrite stored
 * keys when the server replies with a different one, and then formats what they stored. Each
 * instance wrapper makes one SOAP call, passing RegistrationServiceKey first and timing it with a
 * DebugTimer. ActivateProduct ties these together: it decodes the key, writes it through WriteData
 * so the checks that follow read the new key, contacts the server according to demo and paid
 * status, then rebuilds and writes the code the server handed back.
 * CheckForUpdatedRegistrationCode calls ActivateProduct when the server reports a superseding key
 * or a payment.
 */
using Garrora.Data;
using Core;
using Core.Licensing;
using static Core.Licensing.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Remoting;
using System.Security.Principal;

namespace Garrora
{
	/// <summary>
	/// Instances hold no state of their own: each SOAP wrapper builds its own proxy in a using
	/// block, and shared state lives in TContext.Current, Settings and TLicence, so ActivateProduct
	/// can create a fresh Registration for each call.
	/// </summary>
	public class Registration
	{
		/// <summary>
		/// Passed as the first argument of every SOAP call in this file, including those in the
		/// nested GarroraJobs and Remote classes.
		/// </summary>
		private const string RegistrationServiceKey = "REGISTRATION_SERVICE_KEY";

		/// <summary>
		/// Refreshes the licenses with the main Garrora registration server
		/// and writes them back to the database .
		/// Note, now also works out of contact mode
		/// </summary>
		/// <remarks>
		/// Can throw an exception
		/// </remarks>
		/// <returns>A string explaining what happened</returns>

		public static string LicenseRefresh()
		{
			// Builds the report in a fixed order: Jobs, Remote, each Remote 2016 flavour, then
			// Cover. Separators here are "\n\r", while the ShortInfo helpers end their lines with
			// Environment.NewLine, so the text contains both.
			var ret = "Checking network for new licenses...\n\r\n\r";
			// A server failure makes GetActivationCode return the stored Jobs key, which then
			// matches itself, so it shows up as no new license rather than as an exception.
			if (new Registration.GarroraJobs().CheckandSaveNewRegistrationCode())
			{
				ret += "Found new Garrora Jobs license\n\r";
				ret += JobsShortInfo();
			}
			else
			{
				ret += "No new Garrora Jobs license found";
			}
			ret += "\n\r";
			// Unlike the Jobs check, CheckandSaveNewRemoteRegistrationCode has no catch of its
			// own; only the SOAP call inside GetRemoteActivationCode is guarded, so errors before
			// that call reach this method's caller.
			if (new Remote().CheckandSaveNewRemoteRegistrationCode())
			{
				ret += "Found new Garrora Remote license\n\r";
				ret += RemoteShortInfo();
			}
			else
			{
				ret += "No new Garrora Remote license found";
			}
			ret += "\n\r";
			// Returns the minor flavours whose stored key changed; the list is empty when the
			// application's major flavour is not Desktop, which prints the single "No new" line
			// below.
			System.Collections.Generic.List<eMinorFlavour> minors = new Remote().CheckandSaveNewRemote2016RegistrationCode();
			if (minors.Count > 0)
			{
				foreach (eMinorFlavour minor in minors)
				{
					// The flavour is printed by its enum name here, while Remote2016ShortInfo
					// prints its display name from TConst.GarroraFlavours.
					ret += string.Format("Found {0}\n\r",minor);
					ret += Remote2016ShortInfo(minor);
					ret += "\n\r";
				}
			}
			else
			{
				ret += string.Format("No new {0} license found\n\r", TConst.GarroraRemote2016Name);
			}
			ret += "\n\r";
			bool entireLocalNetworkHasCover = true;
			// The Cover lines below come from Settings.System, read after this check has run.
			Utilities.GarroraCover.CheckGarroraCover(eMajorFlavour.Desktop, null, null, ref entireLocalNetworkHasCover);
			if (Settings.System.GarroraCover)
			{
				// ToShortDateString follows the current culture, so the date format varies by
				// machine.
				ret += "Garrora Cover expires on " + Settings.System.SupportDenied_ExpiryDate.ToShortDateString() + "\n\r";
			}
			else
			{
				ret += "No Garrora Cover\n\r";
			}

			return ret;
		}

		public static string JobsShortInfo()
		{
			string ret = "";
			ret += String.Format("{0} of {1} Garrora Jobs Licenses in use" + System.Environment.NewLine,
												TLicence.GarroraJobsInUse.ToString(),
												TLicence.GarroraJobsLicences);
			// The product code is printed before it is decoded, so an invalid or undecodable code
			// still appears in the report.
			ret += String.Format("\tProduct Code: {0}" + System.Environment.NewLine,
												TLicence.GarroraJobsProductKey);
			try
			{
				// Only ActivationException is caught below; any other exception from decoding
				// reaches the caller.
				Activation.ActivationInfo info = new Activation().DecodeProductCode(TLicence.GarroraJobsProductKey);
				if (info.CheckSumOkay)
				{
					// DateTime.MinValue in the decoded info means the code carries no expiry, so
					// the line is left out.
					if (info.Date != DateTime.MinValue)
					{
						ret += String.Format("\tExpire date: {0}" + System.Environment.NewLine,
												info.Date.ToShortDateString());
					}
					if (info.Features.GarroraJobsDemo)
					{
						ret += String.Format("\tDEMO license" + System.Environment.NewLine);
					}
				}
				else
				{
					ret += String.Format("\tInvalid Product Code!" + System.Environment.NewLine);
				}
			}
			catch (ActivationException e)
			{
				// Reports the error kind and message in place of the expiry details, so the report
				// carries on after a bad code.
				ret += String.Format("\tActivationException of type {0} thrown. Message was:{1}", e.Error.ToString(), e.Message);
			}
			return ret;
		}

		public static string Remote2016ShortInfo(eMinorFlavour minor)
		{
			string ret = "";
			// The display-name lookup sits outside the try, so anything it throws reaches the
			// caller instead of being written into the text.
			string flavourDescription = TConst.GarroraFlavours[Core.cUtils.Flavour(eMajorFlavour.Remote2016Module, minor)].DisplayName;
			ret += String.Format("{0} of {1} {2} Licenses in use" + System.Environment.NewLine,
											TLicence.Remote2016InUse(minor).ToString(),
											TLicence.Remote2016Licences(minor),
											flavourDescription);
			ret += String.Format("\tProduct Code: {0}" + System.Environment.NewLine,
												TLicence.GetRemoteProductKey(minor));
			try
			{
				// The key is fetched again for decoding. A null or empty key skips decoding and
				// reports the licence as missing or removed, which is how a flavour emptied after
				// a "NO LICENCE" reply in GetRemote2016ActivationCode appears.
				string key = TLicence.GetRemoteProductKey(minor);
				if (!string.IsNullOrEmpty(key))
				{
					Activation.ActivationInfo info = new Activation().DecodeProductCode(key);
					if (info.CheckSumOkay)
					{
						if (info.Date != DateTime.MinValue)
						{
							ret += String.Format("\tExpire date: {0}" + System.Environment.NewLine,
													info.Date.ToShortDateString());
						}
					}
					else
					{
						ret += String.Format("\tInvalid Product Code!" + System.Environment.NewLine);
					}
				}
				else
				{
					ret += String.Format("\tCode Not Found or Licence Removed!" + System.Environment.NewLine);
				}
			}
			catch (ActivationException e)
			{
				ret += String.Format("\tActivationException of type {0} thrown. Message was:{1}", e.Error.ToString(), e.Message);
			}
			return ret;
		}

		public static string RemoteShortInfo()
		{
			string ret = "";
			// Same layout as JobsShortInfo, but with no DEMO line and no empty-key guard, so an
			// empty RemoteProductKey is passed straight to DecodeProductCode.
			ret += String.Format("{0} of {1} Remote Licenses in use" + System.Environment.NewLine,
												TLicence.RemoteInUse.ToString(),
												TLicence.RemoteLicences);
			ret += String.Format("\tProduct Code: {0}" + System.Environment.NewLine,
												TLicence.RemoteProductKey);
			try
			{
				Activation.ActivationInfo info = new Activation().DecodeProductCode(TLicence.RemoteProductKey);
				if (info.CheckSumOkay)
				{
					if (info.Date != DateTime.MinValue)
					{
						ret += String.Format("\tExpire date: {0}" + System.Environment.NewLine,
												info.Date.ToShortDateString());
					}
				}
				else
				{
					ret += String.Format("\tInvalid Product Code!" + System.Environment.NewLine);
				}
			}
			catch (ActivationException e)
			{
				ret += String.Format("\tActivationException of type {0} thrown. Message was:{1}", e.Error.ToString(), e.Message);
			}
			return ret;
		}

		/// <summary>
		/// Provides information about the local Licence
		/// </summary>
		/// <remarks>
		/// Can throw an exception
		/// </remarks>
		/// <returns>A string explaining what happened</returns>

		public static string LocalLicenseInfo()
		{
			// Builds a composite format template first and fills placeholders {0} to {3} in one
			// String.Format call. Everything after that is appended to the formatted string, so
			// braces in later text are not treated as placeholders.
			string ret = "";
			ret += "Product Code: {0}" + System.Environment.NewLine;
			ret += "Company: {1}" + System.Environment.NewLine;
			ret += System.Environment.NewLine;
			ret += "{2} of {3} Desktop Licenses in use" + System.Environment.NewLine;
			ret = String.Format(ret,
													TContext.Current.ActivationInfo.ActivationCode,
													TContext.Current.ActivationInfo.CompanyName,
													TLicence.InUse(true).ToString(),
													TLicence.Max());

			// No catch surrounds this decode, so an ActivationException for the current activation
			// code reaches the caller and no report is returned.
			new Activation().DecodeProductCode(TContext.Current.ActivationInfo.ActivationCode);

			if (TLicence.HasRemote)
				ret += RemoteShortInfo();
			else
				ret += "Garrora Remote not available" + System.Environment.NewLine;

			if (TLicence.HasGarroraJobs)
				ret += JobsShortInfo();
			else
				ret += "Garrora Jobs not available" + System.Environment.NewLine;

			// The parameterless HasRemote2016 gates the block. Each flavour is then checked on its
			// own, in the same order as the list form of
			// CheckandSaveNewRemote2016RegistrationCode, and only licensed flavours are listed.
			if (TLicence.HasRemote2016())
			{
				if (TLicence.HasRemote2016(eMinorFlavour.GarroraRemote2016Scanner)) ret += Remote2016ShortInfo(eMinorFlavour.GarroraRemote2016Scanner);
				if (TLicence.HasRemote2016(eMinorFlavour.GarroraRemote2016Mobility)) ret += Remote2016ShortInfo(eMinorFlavour.GarroraRemote2016Mobility);
				if (TLicence.HasRemote2016(eMinorFlavour.GarroraRemote2016Client)) ret += Remote2016ShortInfo(eMinorFlavour.GarroraRemote2016Client);
				if (TLicence.HasRemote2016(eMinorFlavour.GarroraRemote2016Operator)) ret += Remote2016ShortInfo(eMinorFlavour.GarroraRemote2016Operator);
				if (TLicence.HasRemote2016(eMinorFlavour.GarroraRemote2016Portal)) ret += Remote2016ShortInfo(eMinorFlavour.GarroraRemote2016Portal);
				if (TLicence.HasRemote2016(eMinorFlavour.GarroraRemote2016PocketScanner)) ret += Remote2016ShortInfo(eMinorFlavour.GarroraRemote2016PocketScanner);
			}
			else
				ret += String.Format("{0} not available" + System.Environment.NewLine, TConst.GarroraRemote2016Name);
			ret += System.Environment.NewLine;

			// Fetched before the Cover section and used after it; the remote list replaces it once
			// the desktop users are printed.
			List<TLicence> list = TLicence.GetListNotRemote();
			ret += "Server says:" + System.Environment.NewLine;
			// SupportDenied takes priority over the expiry date. When it is set, the report says
			// no Cover and adds the date only if it is neither DateTime.MinValue nor 1 Jan 1900,
			// both of which are treated as no date.
			if (Settings.System.SupportDenied)
			{
				ret += "\tNo Garrora Cover";
				if (Settings.System.SupportDenied_ExpiryDate != DateTime.MinValue &&
						Settings.System.SupportDenied_ExpiryDate != new DateTime(1900, 1, 1))
				{
					ret += String.Format(" (expired: {0})",
						Settings.System.SupportDenied_ExpiryDate.ToShortDateString());
				}
				ret += System.Environment.NewLine;
			}
			else if (Settings.System.SupportDenied_ExpiryDate > DateTime.Now)
			{
				// Reached only when support is not denied and the expiry date is later than the
				// local DateTime.Now.
				ret += String.Format("\tgalbeZo Cover (expires {0})" + System.Environment.NewLine,
					Settings.System.SupportDenied_ExpiryDate.ToShortDateString());
			}
			else
			{
				// Support is not denied and the expiry date is not in the future, which includes a
				// MinValue or past date.
				ret += "\tNo Garrora Cover (No \"Megatron\" link)" + System.Environment.NewLine;
			}

			ret += System.Environment.NewLine;

			foreach (TLicence t in list)
			{
				// ActiveTime uses a custom TimeSpan pattern in which the backslashes escape the
				// literal separators: 1 day, 2 hours, 3 minutes and 4 seconds prints as
				// 01.02:03:04.
				string tmp = "User {0} is running on PC {1}, and has been for {2}" + System.Environment.NewLine;
				tmp = String.Format(tmp,
											t.CurrentUser.ToString(),
											t.Machine,
											t.ActiveTime.ToString("dd\\.hh\\:mm\\:ss"));
				ret += tmp;
			}

			// Remote users are listed by name only, with no machine or duration.
			list = TLicence.GetListRemote();

			foreach (TLicence t in list)
			{
				string tmp = "User {0} is running Garrora Remote" + System.Environment.NewLine;
				tmp = String.Format(tmp, t.CurrentUser.ToString());
				ret += tmp;
			}

			return ret;
		}


		/// <summary>
		/// Provides information about currently used licences
		/// </summary>
		/// <remarks>
		/// Be paitent, may take a few minutes to run the first time scanChecked = 0
		/// disables network license checking if there is a file in place
		/// </remarks>
		/// <param name="displayAll">defines difference of output if using network licensing</param>
		/// <param name="scanChecked">holds parameter of how long the scan has been carried out</param>
		public static string LicenseInfo(bool displayAll, int scanChecked)
		{
			string ret = "";

			// While a scan runs, the reply escalates with the incremented count. A caller passing
			// 0 gets the "run again" hint, 1 gets "please be patient", 2 gets the longer plea, 3
			// or more gets the whole text replaced by "Grrr", and a negative count gets only the
			// prefix.
			if (Utilities.NetworkLicenses.RunningScan)
			{
				scanChecked++;
				ret = "Network license scan thread running, ";

				if (scanChecked == 1)
					ret += "run LICENSE NETWORK again in a few minutes.";
				else if (scanChecked == 2)
					ret += "please be patient";
				else if (scanChecked == 3)
					ret += "I said, please be patient, it may take a few minutes";
				else if (scanChecked >= 4)
					ret = "Grrr";
			}
			else
			{
				// A negative network total is treated as no scan result yet, so only the waiting
				// message is returned.
				if (Utilities.NetworkLicenses.NetworkLicences < 0)
				{
					ret = "Network license scan thread started, run LICENSE NETWORK again in a few minutes.";
					scanChecked = 0;
				}
				else
				{
					scanChecked = 0;
					// If this fixed-path file exists, the connection listing is switched off
					// whatever displayAll says.
					if (File.Exists("c:\\garrora4.wobble"))
					{
						ret = String.Format("{0} file found, network license scan switched off. Delete the file if you want to use network license scanning", "c:\\garrora4.wobble");
					}
					else
					{
						List<ConnectionSectionElement> conns = TDbConfig.ConfiguredConnections;
						// Invalid connections are skipped. A valid one is listed when displayAll
						// is set or it has licences in use, and a duplicate is flagged by name
						// instead of showing its count.
						foreach (ConnectionSectionElement item in conns)
						{
							if (item.Valid)
							{
								if ((displayAll) || (item.LicencesInUse > 0))
								{
									if (item.Duplicate)
									{
										ret += String.Format("{0} is a duplicate connection", item.Name);
									}
									else
									{
										ret += String.Format("{0} is currently using {1} licenses", item.Name, item.LicencesInUse);
									}
									ret += System.Environment.NewLine;
								}
							}
						}
						ret += System.Environment.NewLine;
						// The total is read from NetworkLicenses rather than summed from the lines
						// above, which may leave connections out.
						ret += String.Format("Total licenses in use over network = {0}", Utilities.NetworkLicenses.NetworkLicences);
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Result of EvaluateLicencingSituation: the three flags are set independently, and Expired
		/// is true when any one of them is.
		/// </summary>
		public class LicencingSituation
		{
			public bool DemoExpired { get; set; }

			public bool ActivationPeriodExpired { get; set; }

			public bool ProductExpired { get; set; }

			public bool? SentDemoExpireMessage { get; set; }

			public bool Expired
			{
				get
				{
					return (DemoExpired || ActivationPeriodExpired || ProductExpired);
				}
			}
		}

		/// <summary>
		/// Acts only when the current activation has a real date (not MinValue) that is already in
		/// the past; otherwise all flags stay false. Demo and non-demo codes are handled by two
		/// separate checks on the Demo flag.
		/// </summary>
		public static LicencingSituation EvaluateLicencingSituation()
		{
			LicencingSituation ret = new LicencingSituation();

			if (TContext.Current.ActivationInfo.Date != DateTime.MinValue &&
				TContext.Current.ActivationInfo.Date < DateTime.Now)
			{
				if (TContext.Current.ActivationInfo.Demo)
				{
					// LongTimeNoSee stops a past-dated demo from counting as expired; the audit
					// below then records a reset instead of an expiry.
					if (TContext.Current.ActivationInfo.LongTimeNoSee)
					{
						ret.DemoExpired = false;
					}
					else
					{
						ret.DemoExpired = true;
					}
					// The != true test lets both null and false trigger the audit, and setting the
					// context flag afterwards limits the demo audit to once per context.
					if (TContext.Current.SentDemoExpireMessage != true)
					{
						if (TContext.Current.ActivationInfo.LongTimeNoSee)
						{
							TAudit.RemoteWrite(TConst.eRemoteAuditType.Licence, String.Format("Demo reset after long time not run: {0}", TContext.Current.ActivationInfo.Date));
						}
						else
						{
							TAudit.RemoteWrite(TConst.eRemoteAuditType.Licence, String.Format("Demo expired: {0}", TContext.Current.ActivationInfo.Date));
						}

						TContext.Current.SentDemoExpireMessage = true;
					}
				}

				// For a non-demo code the outcome depends on payment: unpaid means the activation
				// grace period ran out, paid means the product itself expired. These audits have
				// no once-only guard, so each call writes one.
				if (TContext.Current.ActivationInfo.Demo == false)
				{
					if (!TContext.Current.ActivationInfo.PaidFor)
					{
						ret.ActivationPeriodExpired = true;
						TAudit.RemoteWrite(TConst.eRemoteAuditType.Licence, String.Format("Activation grace period expired: {0}", TContext.Current.ActivationInfo.Date));
					}
					else
					{
						ret.ProductExpired = true;
						TAudit.RemoteWrite(TConst.eRemoteAuditType.Licence, String.Format("Product expired: {0}", TContext.Current.ActivationInfo.Date));
					}
				}
			}

			return ret;

		}

		/// <summary>
		/// Uses the current activation's company and code. It returns false only for a Timeout
		/// result, so Unknown (no change, an empty code, or a swallowed error) counts as true.
		/// </summary>
		public bool CheckForUpdatedRegistrationCode(int timeout)
		{
			var registrationDetails = CheckForUpdatedRegistrationCode(TContext.Current.ActivationInfo.CompanyName, TContext.Current.ActivationInfo.ActivationCode, timeout);
			return registrationDetails.Item2 != eProductCodeResult.Timeout;
		}

		public Tuple<string, eProductCodeResult> CheckForUpdatedRegistrationCode(string companyName, string productCode, int timeout = 20000)
		{
			// The default result keeps the supplied code with Unknown. The method returns it
			// unchanged when nothing is superseded or paid, or returns whatever had been set
			// before an exception is swallowed below.
			var productCodeResult = new Tuple<string, eProductCodeResult>(productCode, eProductCodeResult.Unknown);

			if (String.IsNullOrEmpty(productCode))
				return productCodeResult;

			try
			{
				if (!String.IsNullOrEmpty(companyName) && !String.IsNullOrEmpty(productCode))
				{
					// Any WebException from the server lookup comes back as Timeout, which is
					// returned at once with an empty code and skips the payment check.
					var results = GetTopLevelProductCode(companyName, productCode, timeout);

					if (results.Item2 == eProductCodeResult.Timeout)
					{
						productCodeResult = new Tuple<string, eProductCodeResult>("", eProductCodeResult.Timeout);
						return productCodeResult;
					}

					string superseded = results.Item1;

					// An empty reply, or the same code, means nothing supersedes it. Otherwise the
					// superseding code is activated silently, and the code ActivateProduct returns
					// becomes the result.
					if (!String.IsNullOrEmpty(superseded) && superseded != productCode)
					{
						string original = productCode;
						eActivateResult activateRes = eActivateResult.Unknown;
						productCode = ActivateProduct(ref activateRes, true, companyName, superseded);
						TAudit.Write(TConst.AuditType.Registration, String.Format("Product key is superseded. Automatically update key from {0} to {1}",
							original, productCode));
						TAudit.RemoteWrite(TConst.eRemoteAuditType.Licence, String.Format("Product key is superseded. Automatically update key from {0} to {1}",
							original, productCode));
						productCodeResult = new Tuple<string, eProductCodeResult>(productCode, eProductCodeResult.Okay);
					}
				}

				// Reads the status from TContext.Current.ActivationInfo, which ActivateProduct
				// above may already have replaced, and runs even when companyName is empty.
				// Example: an unpaid code the server now reports as paid is reactivated, and the
				// result becomes whatever code ActivateProduct returns.
				if (TContext.Current.ActivationInfo.ProductStatus == Activation.eProductStatus.NotPaidForAndExpired ||
					TContext.Current.ActivationInfo.ProductStatus == Activation.eProductStatus.NotPaidForNotExpiredYet)
				{
					if (HasProductBeenPaidFor(companyName, productCode))
					{
						string original = productCode;

						eActivateResult activateRes = eActivateResult.Unknown;
						productCode = ActivateProduct(ref activateRes, true, companyName, productCode);
						TAudit.Write(TConst.AuditType.Registration, String.Format("Product has beed paid for. Automatically update key from {0} to {1}",
							original, productCode));
						TAudit.RemoteWrite(TConst.eRemoteAuditType.Licence, String.Format("Product has beed paid for. Automatically update key from {0} to {1}",
							original, productCode));
						productCodeResult = new Tuple<string, eProductCodeResult>(productCode, eProductCodeResult.Okay);
					}
				}
			}
			catch
			{
				// ignored
			}
 
			return productCodeResult;
		}


		/// <summary>
		/// The aliases share the underlying values of earlier names, so KeyHasExpired equals
		/// Expired and ToString on such a value may give either name; WrongKey alone adds a new
		/// value. ActivateProduct sets only values 0 to 6.
		/// </summary>
		public enum eActivateResult
		{
			Unknown = 0,
			ThankYouForActivating = 1,
			ThankYouForPurchasing = 2,
			ActivatedUntil = 3,
			Expired = 4,
			Error = 5,
			CannotConnect = 6,
			// the names the WelviMex registration window reads the same results under
			KeyHasExpired = Expired,
			SuccessActivatingFullLicence = ThankYouForActivating,
			SuccessRegisteringProduct = ThankYouForPurchasing,
			SuccessExtendingLicence = ActivatedUntil,
			WrongKey = 7
		}

		/// <summary>
		/// Timeout comes from any WebException in GetTopLevelProductCode; Okay means the server
		/// answered, or that CheckForUpdatedRegistrationCode updated the key.
		/// </summary>
		public enum eProductCodeResult
		{
			Unknown = 0,
			Okay = 1,
			Timeout = 2
		}

		/// <summary>
		/// Takes the contact, email, telephone and batch code from Settings.Registration, so
		/// WriteData writes those stored values back unchanged.
		/// </summary>
		public string ActivateProduct(ref eActivateResult activateRes, bool silently, string companyName, string activationCode)
		{
			return ActivateProduct(ref activateRes, silently, companyName, activationCode, Settings.Registration.ContactName, Settings.Registration.Email, Settings.Registration.TelephoneNumber, Settings.Registration.BatchCode);
		}

		public string ActivateProduct(ref eActivateResult activateRes, bool silently, string companyName, string activationCode, string contact, string email, string telephone, string batchCode)
		{
			// ret starts as the supplied code, so after any ActivationException the caller gets
			// back the code it passed in, with activateRes set to Error.
			string ret = activationCode;
			activateRes = eActivateResult.Unknown;

			try
			{
				Activation act = new Activation(companyName, activationCode);
				// Constructing Activation decodes the key. Only the Desktop and Remote2016 major
				// flavours pass; anything else becomes an ActivationException and is reported as
				// Error.
				if (act.MajorFlavour != eMajorFlavour.Desktop && act.MajorFlavour != eMajorFlavour.Remote2016)
					throw new ActivationException("Invalid activation key", Core.Licensing.Activation.Errors.CustomError);

				// WriteData sets TContext.Current.ActivationInfo to this key before the checks
				// below, so Demo, Expired and PaidFor are read from the key being activated, not
				// the previous one.
				WriteData(act, contact, email, telephone);

				if (!TContext.Current.ActivationInfo.Demo)
				{
					// An expired non-demo key stays written, but the server is not contacted.
					if (TContext.Current.ActivationInfo.Expired)
					{
						activateRes = eActivateResult.Expired;
					}
					else
					{
						if (!TContext.Current.ActivationInfo.PaidFor)
						{
							TAudit.RemoteWrite(TConst.eRemoteAuditType.Licence, "Product activated (fully paid mode)");
							Registration reg = new Registration();
							var dt = new DebugTimer("Garrora.Registration.ActivateProduct (1)");
							try
							{
								// For an unpaid key the server's reply replaces activationCode,
								// and that reply is what gets rebuilt and stored after the
								// branches.
								activationCode = reg.KeyActivated(companyName, activationCode, contact, telephone, email, batchCode);
								activateRes = eActivateResult.ThankYouForActivating;
							}
							catch
							{
								// A server failure changes only the result to CannotConnect; the
								// key written above stays in place and processing continues.
								activateRes = eActivateResult.CannotConnect;
							}
							dt.Stop();
						}
						else
						{
							TAudit.RemoteWrite(TConst.eRemoteAuditType.Licence, "Product activated");
							Registration reg = new Registration();
							var dt = new DebugTimer("Garrora.Registration.ActivateProduct (2)");
							try
							{
								// For a paid key the server's reply is discarded, and the supplied
								// code is rebuilt and stored as it is.
								reg.KeyActivated(companyName, activationCode, contact, telephone, email, batchCode);
								activateRes = eActivateResult.ThankYouForPurchasing;
							}
							catch (Exception)
							{
								activateRes = eActivateResult.CannotConnect;
							}
							dt.Stop();
						}
					}
				}
				else
				{
					TAudit.RemoteWrite(TConst.eRemoteAuditType.Licence, "Demo key activated");
					Registration reg = new Registration();
					var dt = new DebugTimer("Garrora.Registration.ActivateProduct (3)");
					try
					{
						reg.DemoKeyActivated(companyName, activationCode);
						activateRes = eActivateResult.ActivatedUntil;
					}
					catch
					{
						activateRes = eActivateResult.CannotConnect;
					}
					dt.Stop();
				}

				// Rebuilt from the possibly replaced code and written again. If the server's code
				// fails to decode, the ActivationException leaves the first write in place, and
				// ret still holds the supplied code.
				Activation test = new Activation(companyName, activationCode);
				TContext.Current.ActivationInfo = test;
				ret = activationCode;
				WriteData(test, contact, email, telephone);
			}
			catch (ActivationException)
			{
				activateRes = eActivateResult.Error;
			}

			return ret;
		}

		/// <summary>
		/// Writes company and code to the XML config file first, then to Settings.Registration
		/// along with the contact details, and finally makes this activation current in TContext.
		/// </summary>
		private void WriteData(Activation activation, string contact, string email, string tel)
		{
			Garrora.Utilities.ConfigFile.XMLProduct xmlProduct = new Garrora.Utilities.ConfigFile.XMLProduct();
			xmlProduct.CompanyName = activation.CompanyName;
			xmlProduct.ProductCode = activation.ActivationCode;

			Garrora.Utilities.ConfigFile.WriteProductToXMLConfigFile(xmlProduct);

			Settings.Registration.CompanyName = activation.CompanyName;
			Settings.Registration.Key = activation.ActivationCode;
			Settings.Registration.ContactName = contact;
			Settings.Registration.Email = email;
			Settings.Registration.TelephoneNumber = tel;

			TContext.Current.ActivationInfo = activation;
		}

		/// <summary>
		/// Blanks only the XML config entry; Settings.Registration and
		/// TContext.Current.ActivationInfo keep their values.
		/// </summary>
		public void ClearXmlConfigRegistrationData()
		{
			Utilities.ConfigFile.XMLProduct newValue = new Utilities.ConfigFile.XMLProduct();
			newValue.CompanyName = "";
			newValue.ProductCode = "";

			Utilities.ConfigFile.WriteProductToXMLConfigFile(newValue);
		}


		public bool DemoKeyRequested(string name, string contact, string telephone, string email, string batchCode, bool secondDemo, int demoDaysRemaining)
		{
			bool ret = false;

			using (Garrora.Soap.Registration.Registration srv = new Garrora.Soap.Registration.Registration())
			{
				srv.Url = TConst.RegistrationSoap.Url;
				TUserInfo ui = TBase.GetUserInfo();
				// The Core flavour enums are cast to the SOAP proxy's enums by numeric value, so
				// both sets must keep matching underlying values.
				Garrora.Soap.Registration.eMajorFlavour major = (Garrora.Soap.Registration.eMajorFlavour)TContext.Current.ApplicationFlavour.Major;
				Garrora.Soap.Registration.eMinorFlavour minor = (Garrora.Soap.Registration.eMinorFlavour)TContext.Current.ApplicationFlavour.Minor;
				DebugTimer dt = new DebugTimer("Garrora.Registration.DemoKeyRequested");
				// The server's bool picks the audit text below: true logs a plain request, false
				// logs that an older demo was found.
				ret = srv.DemoKeyRequested3(RegistrationServiceKey,
												ui.IPAddress, ui.MachineName,
												name, contact, telephone, email, batchCode,
												demoDaysRemaining,
												major, minor,
												TContext.Current.ApplicationVersion, TContext.Current.CoreVersion,
												secondDemo);
				dt.Stop();
			}

			string whichDemo;
			if (secondDemo)
			{
				whichDemo = "Demo key (second)";
			}
			else
			{
				whichDemo = "Demo key (first)";
			}

			if (ret)
			{
				TAudit.RemoteWrite(TConst.eRemoteAuditType.Licence, whichDemo + " requested");
			}
			else
			{
				TAudit.RemoteWrite(TConst.eRemoteAuditType.Licence, whichDemo + " requested, but found an old one");
			}
			return ret;
		}

		/// <summary>
		/// Returns the server's bool; proxy exceptions reach the caller, and ActivateProduct turns
		/// them into CannotConnect.
		/// </summary>
		public bool DemoKeyActivated(string name, string activationKey)
		{
			bool ret = false;
			using (Garrora.Soap.Registration.Registration srv = new Garrora.Soap.Registration.Registration())
			{
				srv.Url = TConst.RegistrationSoap.Url;
				TUserInfo ui = TBase.GetUserInfo();
				DebugTimer dt = new DebugTimer("Garrora.Registration.DemoKeyActivated");
				ret = srv.DemoKeyActivated(RegistrationServiceKey,
											ui.IPAddress,
											ui.MachineName,
											name,
											activationKey);
				dt.Stop();
			}
			return ret;
		}

		/// <summary>
		/// Returns the code string the server sends back; ActivateProduct keeps it as the new code
		/// only for unpaid keys.
		/// </summary>
		public string KeyActivated(string companyName, string activationKey, string contact, string telephone, string email, string batchCode)
		{
			string ret = "";
			using (Garrora.Soap.Registration.Registration srv = new Garrora.Soap.Registration.Registration())
			{
				srv.Url = TConst.RegistrationSoap.Url;
				TUserInfo ui = TBase.GetUserInfo();
				DebugTimer dt = new DebugTimer("Garrora.Registration.KeyActivated");
				ret = srv.KeyActivated2(RegistrationServiceKey,
											ui.IPAddress,
											ui.MachineName,
											companyName,
											activationKey,
											contact,
											telephone,
											email,
											batchCode);
				dt.Stop();
			}
			return ret;
		}

		/// <summary>
		/// Called by CheckForUpdatedRegistrationCode, whose catch-all absorbs any exception thrown
		/// here.
		/// </summary>
		public bool HasProductBeenPaidFor(string name, string activationKey)
		{
			bool ret = false;
			using (Garrora.Soap.Registration.Registration srv = new Garrora.Soap.Registration.Registration())
			{
				srv.Url = TConst.RegistrationSoap.Url;
				TUserInfo ui = TBase.GetUserInfo();
				DebugTimer dt = new DebugTimer("Garrora.Registration.HasProductBeenPaidFor");
				ret = srv.PaidFor(RegistrationServiceKey,
											ui.IPAddress,
											ui.MachineName,
											name,
											activationKey);
				dt.Stop();
			}
			return ret;
		}

		/// <summary>
		/// Unlike the other wrappers, the IsActivated call sends no IP address or machine name.
		/// </summary>
		public bool HasProductBeenActivated(string name, string activationKey)
		{
			bool ret = false;
			using (Garrora.Soap.Registration.Registration srv = new Garrora.Soap.Registration.Registration())
			{
				srv.Url = TConst.RegistrationSoap.Url;
				// ReSharper disable once UnusedVariable
				TUserInfo ui = TBase.GetUserInfo();
				DebugTimer dt = new DebugTimer("Garrora.Registration.HasProductBeenActivated");
				ret = srv.IsActivated(RegistrationServiceKey,
											name,
											activationKey);
				dt.Stop();
			}
			return ret;
		}

		/// <summary>
		/// withoutExpiration goes straight to the server's Activate call, and the returned string
		/// is passed back unchanged.
		/// </summary>
		public string Activate(string name, string activationKey, bool withoutExpiration)
		{
			string ret = "";
			using (Garrora.Soap.Registration.Registration srv = new Garrora.Soap.Registration.Registration())
			{
				srv.Url = TConst.RegistrationSoap.Url;
				TUserInfo ui = TBase.GetUserInfo();
				DebugTimer dt = new DebugTimer("Garrora.Registration.Activate");
				ret = srv.Activate(RegistrationServiceKey,
											ui.IPAddress,
											ui.MachineName,
											name,
											activationKey,
											withoutExpiration);
				dt.Stop();
			}
			return ret;
		}

		/// <summary>
		/// Only WebException is mapped to Timeout; any other exception leaves the using block and
		/// reaches the caller. On success, the server's reply, which may be empty, comes back with
		/// Okay.
		/// </summary>
		public Tuple<string, eProductCodeResult> GetTopLevelProductCode(string name, string activationKey, int timeout)
		{
			var productCodeResult = new Tuple<string, eProductCodeResult>("", eProductCodeResult.Unknown);

			string ret = "";
			eProductCodeResult failedResult = eProductCodeResult.Unknown;

			using (Garrora.Soap.Registration.Registration srv = new Garrora.Soap.Registration.Registration())
			{
				srv.Url = TConst.RegistrationSoap.Url;
				// ReSharper disable once UnusedVariable
				TUserInfo ui = TBase.GetUserInfo();
				// Applies the caller's timeout to this proxy only; CheckForUpdatedRegistrationCode
				// defaults it to 20000.
				srv.Timeout = timeout;
				DebugTimer dt = new DebugTimer("Garrora.Registration.GetTopLevelProductCode");

				try
				{
					ret = srv.GetSupersededCode(RegistrationServiceKey,
						name,
						activationKey);
					failedResult = eProductCodeResult.Okay;
				}
				catch (WebException)
				{
					failedResult = eProductCodeResult.Timeout;
				}

				dt.Stop();

				productCodeResult = new Tuple<string, eProductCodeResult>(ret, failedResult);
			}
			return productCodeResult;
		}



		#region Jobs methods
		/// <summary>
		/// Refreshes the Jobs key by sending the desktop activation's company and code, plus the
		/// number of Jobs licences in use, to the server.
		/// </summary>
		public class GarroraJobs
		{
			/// <summary>
			/// Any failure, including one while reading the in-use count, returns the stored Jobs
			/// key, which callers read as no change.
			/// </summary>
			private string GetActivationCode(string companyName, string activationKey)
			{
				string ret = "";
				using (Garrora.Soap.Registration.Registration srv = new Garrora.Soap.Registration.Registration())
				{
					srv.Url = TConst.RegistrationSoap.Url;
					TUserInfo ui = TBase.GetUserInfo();

					try
					{
						int inUse = TLicence.GarroraJobsInUse;
						ret = srv.GetGarroraJobsActivationCode(RegistrationServiceKey,
							ui.IPAddress,
							ui.MachineName,
							companyName,
							activationKey,
							inUse);
					}
					catch (Exception)
					{
						ret = TLicence.GarroraJobsProductKey;
					}
				}
				return ret;
			}

			/// <summary>
			/// Checks with the main Garrora registration server for a new activation key.
			/// If one has been registered for the Garrora product then the arguments
			/// provided, the new activation key details will be passed back by reference
			/// </summary>
			/// <param name="companyName">The name of the company, as used with Garrora Desktop</param>
			/// <param name="activationKey">The existing activation key, as used with Garrora Desktop</param>
			/// <remarks>
			/// Can throw an exception
			/// </remarks>
			/// <returns>True if an updated activationKey is returned</returns>

			public bool CheckForRegistration(ref string companyName, ref string activationKey)
			{
				bool ret = false;

				// The ref arguments are outputs only: the lookup uses the current desktop
				// activation, and they are overwritten only when a non-empty key comes back.
				// Because failures return the stored Jobs key, a non-empty stored key makes this
				// return true even without a server answer.
				string newActivationKey = GetActivationCode(
					TContext.Current.ActivationInfo.CompanyName,
					TContext.Current.ActivationInfo.ActivationCode);
				if (newActivationKey != "")
				{
					ret = true;
					companyName = TContext.Current.ActivationInfo.CompanyName;
					activationKey = newActivationKey;
				}

				return ret;
			}

			/// <summary>
			/// Checks with the main Garrora registration server for a new activation key.
			/// If one has been registered for the Garrora product then the stored
			/// Garrora Jobs licence details will be updated.
			/// </summary>
			/// <remarks>
			/// Includes a catch all and can't throw (as far as we know) so don't
			/// protect it with a try/catch
			/// </remarks>
			/// <returns>True if an updated activationKey is returned</returns>

			public bool CheckandSaveNewRegistrationCode()
			{
				bool ret = false;
				try
				{
					string newActivationKey = GetActivationCode(TContext.Current.ActivationInfo.CompanyName, TContext.Current.ActivationInfo.ActivationCode);
					// A different reply, including an empty one, overwrites the stored company and
					// Jobs key. An identical reply, or a failure that fell back to the stored key,
					// changes nothing.
					if (newActivationKey != TLicence.GarroraJobsProductKey)
					{
						ret = true;
						TLicence.GarroraJobsCompanyName = TContext.Current.ActivationInfo.CompanyName;
						TLicence.GarroraJobsProductKey = newActivationKey;
					}
				}
				catch
				{
					// ignored
				}
				return ret;
			}

			#endregion
		}

		#region Remote methods
		/// <summary>
		/// Follows the GarroraJobs pattern for the Remote licence and for each Remote 2016 minor
		/// flavour; each flavour has its own stored key but all share TLicence.RemoteCompanyName.
		/// </summary>
		public class Remote
		{
			private string GetRemoteActivationCode(string companyName, string activationKey)
			{
				string ret = "";
				using (Garrora.Soap.Registration.Registration srv = new Garrora.Soap.Registration.Registration())
				{
					srv.Url = TConst.RegistrationSoap.Url;
					TUserInfo ui = TBase.GetUserInfo();
					// Read before the try, so an exception from the in-use count is not caught
					// here.
					int inUse = TLicence.RemoteInUse;

					try
					{
						ret = srv.GetRemoteActivationCode(RegistrationServiceKey,
							ui.IPAddress,
							ui.MachineName,
							companyName,
							activationKey,
							inUse);
					}
					catch (Exception)
					{
						ret = TLicence.RemoteProductKey;
					}
				}
				return ret;
			}

			private string GetRemote2016ActivationCode(eMinorFlavour minor, string companyName, string activationKey)
			{
				string ret = "";
				using (Garrora.Soap.Registration.Registration srv = new Garrora.Soap.Registration.Registration())
				{
					srv.Url = TConst.RegistrationSoap.Url;
					TUserInfo ui = TBase.GetUserInfo();
					int inUse = TLicence.Remote2016InUse(minor);

					try
					{
						ret = srv.GetAnyRemote2016CodeV2(
							RegistrationServiceKey,
							ui.IPAddress,
							ui.MachineName,
							companyName,
							activationKey,
							minor.ToString(),
							inUse);

						// These status replies count as no answer and fall back to the stored key
						// for this flavour, so nothing changes.
						if ((ret == "UNKNOWN")
							|| (ret == "INVALID AUTH")
							|| (ret == "NO CUSTOMER")
							|| (ret == "INVALID ENUM")
							|| (ret == "EXCEPTION"))
						{
							ret = TLicence.GetRemoteProductKey(minor);
						}

						// "NO LICENCE" empties the key. When the flavour maps to a user-level
						// remote flavour, that flavour is reset to 0 on every enabled user holding
						// it, and the count is audited. Example: three enabled users with that
						// flavour become 0, and the audit reports 3.
						if (ret == "NO LICENCE")
						{
							ret = "";
							var f = TUser.GetRemoteFlavourFromMinor(minor);
							if (f != TUser.eRemoteFlavour.None_or_Inherited)
							{
								// Counting first means the update and its audit happen only when
								// at least one enabled user holds the flavour.
								int? c = Sql.ExecuteGetFirstValue(Sql.Format("Select Count(ID) From {0} Where IsDisabled = 0 and RemoteFlavour = {1} {!dad}", TUser.DatabaseTableName, (int)f));
								if ((c.HasValue) && (c.Value > 0))
								{
									Sql.Execute(Sql.Format("Update {0} set RemoteFlavour = 0 Where IsDisabled = 0 and RemoteFlavour = {1} {!dad}", TUser.DatabaseTableName, (int)f));
									TAudit.RemoteWrite(TConst.eRemoteAuditType.Licence, String.Format("Remote {0} licences has been removed from {1} users", f.ToString(), c.Value), inUse.ToString(), ui.IPAddress, ui.MachineName, companyName, activationKey, 0, TContext.Current);
								}
							}
						}
					}
					catch (Exception)
					{
						// Any exception, including one from the database work above, returns the
						// stored key, so the licence key stays as it was even if users were
						// already reset.
						ret = TLicence.GetRemoteProductKey(minor);
					}
				}
				return ret;
			}




			/// <summary>
			/// Checks with the main Garrora registration server for a new activation key.
			/// If one has been registered for the Garrora product then the arguments
			/// provided, the new activation key details will be passed back by reference
			/// </summary>
			/// <param name="companyName">The name of the company, as used with Garrora Desktop</param>
			/// <param name="activationKey">The existing activation key, as used with Garrora Desktop</param>
			/// <remarks>
			/// Can throw an exception (?)
			/// </remarks>
			/// <returns>True if an updated activationKey is returned</returns>

			public bool CheckForRemoteRegistration(ref string companyName, ref string activationKey)
			{
				bool ret = false;

				// Mirrors GarroraJobs.CheckForRegistration: the ref arguments are outputs only,
				// and a non-empty stored Remote key makes this return true even when the server
				// call fails.
				string newActivationKey = GetRemoteActivationCode(TContext.Current.ActivationInfo.CompanyName, TContext.Current.ActivationInfo.ActivationCode);
				if (newActivationKey != "")
				{
					ret = true;
					companyName = TContext.Current.ActivationInfo.CompanyName;
					activationKey = newActivationKey;
				}

				return ret;
			}

			/// <summary>
			/// Checks the given licence on the server and sets it to the licence it comes from
			/// </summary>

			public bool CheckandSaveNewRemote2016RegistrationCode(eMinorFlavour minor)
			{
				bool ret = false;
				// A changed key, empty included, is audited with its old and new values, then
				// stored along with the shared RemoteCompanyName.
				string newProductKey = GetRemote2016ActivationCode(minor, TContext.Current.ActivationInfo.CompanyName, TContext.Current.ActivationInfo.ActivationCode);
				string oldProductKey = TLicence.GetRemoteProductKey(minor);
				if (newProductKey != oldProductKey)
				{
					TAudit.RemoteWrite(TConst.eRemoteAuditType.Licence, "Licence code has changed from [" + oldProductKey + "] to [" + newProductKey + "]");
					ret = true;
					TLicence.RemoteCompanyName = TContext.Current.ActivationInfo.CompanyName;
					TLicence.SetNewRemoteProductKey(minor, newProductKey);
				}
				return ret;
			}

			public List<eMinorFlavour> CheckandSaveNewRemote2016RegistrationCode()
			{
				List<eMinorFlavour> ret = new List<eMinorFlavour>();
				// Only a Desktop application checks the Remote 2016 flavours; the order of the
				// calls fixes the order of the audit entries and of the returned list.
				if (TContext.Current.ApplicationFlavour.Major == eMajorFlavour.Desktop)
				{
					if (CheckandSaveNewRemote2016RegistrationCode(eMinorFlavour.GarroraRemote2016Scanner)) ret.Add(eMinorFlavour.GarroraRemote2016Scanner);
					if (CheckandSaveNewRemote2016RegistrationCode(eMinorFlavour.GarroraRemote2016Mobility)) ret.Add(eMinorFlavour.GarroraRemote2016Mobility);
					if (CheckandSaveNewRemote2016RegistrationCode(eMinorFlavour.GarroraRemote2016Client)) ret.Add(eMinorFlavour.GarroraRemote2016Client);
					if (CheckandSaveNewRemote2016RegistrationCode(eMinorFlavour.GarroraRemote2016Operator)) ret.Add(eMinorFlavour.GarroraRemote2016Operator);
					if (CheckandSaveNewRemote2016RegistrationCode(eMinorFlavour.GarroraRemote2016Portal)) ret.Add(eMinorFlavour.GarroraRemote2016Portal);
					if (CheckandSaveNewRemote2016RegistrationCode(eMinorFlavour.GarroraRemote2016PocketScanner)) ret.Add(eMinorFlavour.GarroraRemote2016PocketScanner);
				}
				return ret;
			}

			public bool ChkAndSaveAllRemoteLicenses()
			{
				// Runs the Remote check, then, for Desktop only, every Remote 2016 flavour, and
				// returns true whatever changed. Unlike the list form, it checks Operator before
				// Client.
				CheckandSaveNewRemoteRegistrationCode();

				if (TContext.Current.ApplicationFlavour.Major == eMajorFlavour.Desktop)
				{
					CheckandSaveNewRemote2016RegistrationCode(eMinorFlavour.GarroraRemote2016Scanner);
					CheckandSaveNewRemote2016RegistrationCode(eMinorFlavour.GarroraRemote2016Mobility);
					CheckandSaveNewRemote2016RegistrationCode(eMinorFlavour.GarroraRemote2016Operator);
					CheckandSaveNewRemote2016RegistrationCode(eMinorFlavour.GarroraRemote2016Client);
					CheckandSaveNewRemote2016RegistrationCode(eMinorFlavour.GarroraRemote2016Portal);
					CheckandSaveNewRemote2016RegistrationCode(eMinorFlavour.GarroraRemote2016PocketScanner);
				}
				return true;
			}

			/// <summary>
			/// Checks with the main Garrora registration server for a new activation key.
			/// If one has been registered for the Garrora product then the stored
			/// Remote licence details will be updated.
			/// </summary>
			/// <remarks>
			/// Includes a catch all and can't throw (as far as we know) so don't
			/// protect it with a try/catch
			/// </remarks>
			/// <returns>True if an updated activationKey is returned</returns>

			public bool CheckandSaveNewRemoteRegistrationCode()
			{
				bool ret = false;
				string newActivationKey = GetRemoteActivationCode(TContext.Current.ActivationInfo.CompanyName, TContext.Current.ActivationInfo.ActivationCode);
				// Same comparison as the Jobs check: a different reply, empty included, replaces
				// the stored key, while failures inside GetRemoteActivationCode return the stored
				// key and change nothing.
				if (newActivationKey != TLicence.RemoteProductKey)
				{
					ret = true;
					TLicence.RemoteCompanyName = TContext.Current.ActivationInfo.CompanyName;
					TLicence.RemoteProductKey = newActivationKey;
				}
				return ret;
			}

			#endregion

		}

		/// <summary>
		/// Plain settable holder with no behaviour of its own.
		/// </summary>
		public class GetAnyDemoKeyResponse
		{
			public bool Sucessful { get; set; }

			public string DemoKey { get; set; }

			public Exception Exception { get; set; }

			public bool DidWriteXMLConfig { get; set; }
		}
	}
}
