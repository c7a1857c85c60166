using HolodeckClient.Applications;
using HolodeckClient.User;
using HolodeckClient.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using SharedClasses.Utils;
using HolodeckClient.Event;
using System.Threading;
using System.Linq;

namespace HolodeckClient.UserLogin
{
	/// <summary>
	/// Builds login requests and hands the resulting user data to LSUserManager on the dispatcher
	/// thread.
	/// </summary>
	public static class LSUserLoginController
	{
		public delegate void SetLocalUserDelegate(string userID, string token, string firstname, string lastname, string image, bool verified);

		/// <summary>
		/// Changinges server domain which will be used on login
		/// </summary>
		/// <param name="ip"></param>
		/// <param name="port"></param>
		internal static void SetServerDomain(string ip, string port, bool saveSettings = true)
		{
			// An empty or null port falls back to the default. A non-numeric port makes int.Parse
			// throw before any setting is changed.
			if (string.IsNullOrEmpty(port))
			{
				LSSettings.WebserverHttpsPort = LSSettings.defaultHttpsPort;
			}
			else
			{
				LSSettings.WebserverHttpsPort = int.Parse(port);
			}
			LSSettings.WebserverIP = ip;
			if (saveSettings)
			{
				LSSettings.Save();
			}
			// Listeners get the full https base URI built from the stored settings.
			object[] webserverUrl = new object[] { Utils.Http.BuildUri(LSSettings.WebserverIP, LSSettings.WebserverHttpsPort, true) };
			LSEventHandler.DispatchLocalEvent(LSModule.USER, (int)LSUserEvent.WEBSERVER_URL_CHANGED, webserverUrl);
		}

		/// <summary>
		/// Sends shorttimeout get request to test if connection is available
		/// </summary>
		/// <param name="ip"></param>
		/// <param name="port"></param>
		/// <returns></returns>
		internal async static Task<bool> CheckConnectionAsync(string ip, string port)
		{
			// Empty strings return false without sending a request.
			return (ip == "" || port == "") ? false : await Http.GetAsync(ip, port, "/tryconnection");
		}

		/// <summary>
		/// Login as user. Varifying isnt ever needed.
		/// Used from login window & logout window.
		/// </summary>
		/// <param name="ip"></param>
		/// <param name="port"></param>
		/// <param name="usernameInput"></param>
		/// <param name="passwordInput"></param>
		/// <param name="isLocal"></param>
		/// <param name="successCallback"></param>
		/// <param name="failureCallback"></param>
		/// <param name="timeoutCallback"></param>
		internal static void LoginUser(string ip, string port, string usernameInput, string passwordInput, bool isLocal, Action successCallback, Action failureCallback, Action timeoutCallback)
		{
			// Without a host or port the method returns silently, and none of the callbacks is
			// called.
			if (string.IsNullOrEmpty(ip) || string.IsNullOrEmpty(port))
			{
				return;
			}
			HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create("https://" + ip + ":" + port + "/login");
			request.ContentType = "application/json";
			request.Method = "POST";
			//encode password
			string password = EncodePassword(passwordInput);
			string json = new JObject { { "username", usernameInput }, { "password", password } }.ToString(Newtonsoft.Json.Formatting.None);

			// The request runs on another thread, so its outcome arrives through the callbacks.
			// This catch only sees exceptions raised before DoWithResponse returns.
			try
			{
				DoWithResponse(request, json, failureCallback, timeoutCallback, (response) => {
					var json_response = new StreamReader(response.GetResponseStream()).ReadToEnd();

					// If a field is missing or the body is not valid JSON, the exception is thrown
					// inside the response callback, and DoWithResponse turns it into
					// failureCallback.
					JObject loginResponse = JObject.Parse(json_response);
					// Get the LSUserInfo
					JToken lsUserInfo = loginResponse["LSUserInfo"];
					string userID = (string)lsUserInfo["_id"];
					string firstname = (string)lsUserInfo["firstname"];
					string lastname = (string)lsUserInfo["lastname"];
					string image = (string)lsUserInfo["image"];
					string token = (string)loginResponse["token"];
					if (isLocal)
					{
						LoginLocalUser(userID, firstname, lastname, token, image, true);
					}
					// The server domain is saved only after a successful login, so a failed
					// attempt leaves the previous settings untouched.
					SetServerDomain(ip, port);
					successCallback.Invoke();
				});
			}
			catch (System.Net.WebException e)
			{
				LSConsole.WriteLine(e.Message, ConsoleColor.Yellow);
			}
		}

		/// <summary>
		/// Login as guest.
		/// Only unverified guests are logged in, based on 'verified' variable
		/// Used from login window & logout window.
		/// </summary>
		/// <param name="ip"></param>
		/// <param name="port"></param>
		/// <param name="firstnameInput"></param>
		/// <param name="lastnameInput"></param>
		/// <param name="guestImage"></param>
		/// <param name="verified"></param>
		/// <param name="isLocal"></param>
		/// <param name="successCallback"></param>
		/// <param name="failureCallback"></param>
		/// <param name="timeoutCallback"></param>
		internal static void LoginGuest(string ip, string port, string firstnameInput, string lastnameInput, string guestImage, bool verified, bool isLocal, Action successCallback, Action failureCallback, Action timeoutCallback)
		{
			// Guests always point the client at the local host with the default port, and this is
			// saved; ip and port are not used. Verified guests get no further action, so none of
			// the callbacks run.
			SetServerDomain("127.0.0.1", LSSettings.defaultHttpsPort.ToString());

			if (!verified)
			{
				LoginGuestUnverified(firstnameInput, lastnameInput, guestImage, isLocal, successCallback);
			} 
		}

		private static void LoginGuestUnverified(string firstnameInput, string lastnameInput, string guestImage, bool isLocal, Action successCallback)
		{
			// A fresh ShortGuid is made per call, so the same guest name logging in twice gives
			// two distinct users, both with an empty token.
			string userID = ShortGuid.NewGuid().ToString(); //if its a new guest user we need to mimic a userInfo object with a new unique userID
			if (isLocal)
			{
				LoginLocalUser(userID, firstnameInput, lastnameInput, "", guestImage, false);
			}
			successCallback.Invoke();
		}

		/// <summary>
		/// Local user login sets the user ids and session tokens in settings
		/// most important step for distinguishing between all users
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="firstname"></param>
		/// <param name="lastname"></param>
		/// <param name="token"></param>
		/// <param name="image"></param>
		/// <param name="isUser"></param>
		#region LoginLocalUser
		private static void LoginLocalUser(string userID, string firstname, string lastname, string token, string image, bool isUser)
		{
			// SetLocalUser runs on the dispatcher thread, and Invoke blocks the calling thread
			// until it finishes.
			if (!Application.Current.Dispatcher.CheckAccess())
			{
				// current thread doesnt have direct access to elements created on the dispatcher thread
				// => we have to invoke the dispatcher thread
				SetLocalUserDelegate del = LSUserManager.SetLocalUser;
				Application.Current.Dispatcher.Invoke(del, userID, token, firstname, lastname, image, isUser);
			}
			else
			{
				LSUserManager.SetLocalUser(userID, token, firstname, lastname, image, isUser);
			}
		}
		#endregion LoginLocalUser
		/// <summary>
		/// Encodes a plain string for encryption
		/// </summary>
		/// <param name="plain"></param>
		/// <returns></returns>
		private static string EncodePassword(string plain)
		{
			// The output is three times the input length: padding, then every input char shifted
			// by modsize, then padding again. For example, "abcd" yields 12 characters. Changing
			// modsize or this layout changes what is sent as the password.
			int modsize = 17;
			char[] chars = plain.ToCharArray();
			StringBuilder sb = new StringBuilder();
			Random random = new Random();
			for (int i = 0; i < chars.Length; i++)
			{
				// Next(1, 26) returns 1 to 25, so each padding char comes from 25 consecutive
				// codes.
				int randomInt = random.Next(1, 26);
				char randomChar = (char)(97 + randomInt);
				sb.Append(randomChar.ToString());
			}
			for (int i = 0; i < chars.Length; i++)
			{
				chars[i] = (char)(chars[i] + (ushort)modsize);
				sb.Append(chars[i].ToString());
			}

			for (int i = 0; i < chars.Length; i++)
			{
				int randomInt = random.Next(1, 26);
				char randomChar = (char)(97 + randomInt);
				sb.Append(randomChar.ToString());
			}
			return sb.ToString();
		}

		/// <summary>
		/// Executes Webrequest async
		/// calls a success action or a failure action based on the outcome
		/// </summary>
		/// <param name="request"></param>
		/// <param name="json"></param>
		/// <param name="failureAction"></param>
		/// <param name="responseAction"></param>
		#region DoWithResponse
		private static void DoWithResponse(HttpWebRequest request, string json, Action failureAction, Action timeoutAction, Action<HttpWebResponse> responseAction)
		{
			// Timeouts and connection failures while opening the request stream go to
			// timeoutAction. Any other WebException goes to failureAction.
			Action wrapperAction = async () =>
			{
				try
				{
					// Write Request
					using (StreamWriter requestStream = new StreamWriter(await request.GetRequestStreamAsync()))
					{
						requestStream.Write(json);
						requestStream.Flush();
						requestStream.Close();
					}

					// Make the Webrequest
					request.BeginGetResponse(new AsyncCallback((IAsyncResult iar) =>
					{
						try
						{
							// Any exception while getting or handling the response ends in
							// failureAction, including one thrown by responseAction or
							// successCallback. Timeouts are not told apart here.
							using (var response = (HttpWebResponse)((HttpWebRequest)iar.AsyncState).EndGetResponse(iar))
								responseAction(response);
						}
						catch (Exception)
						{
							failureAction();
							LSConsole.WriteLine("Login failed. Please check if your login data is correct", ConsoleColor.Yellow);
						}
					}), request);
				}
				catch (WebException e)
				{
					if (e.Status == WebExceptionStatus.Timeout || e.Status == WebExceptionStatus.ConnectFailure)
					{
						timeoutAction();
					}
					else
					{
						failureAction();
					}
				}
			};
			// EndInvoke completes the asynchronous delegate call.
			wrapperAction.BeginInvoke(new AsyncCallback((IAsyncResult iar) =>
			{
				var action = (Action)iar.AsyncState;
				action.EndInvoke(iar);
			}), wrapperAction);
		}
		#endregion DoWithResponse
	}
}
