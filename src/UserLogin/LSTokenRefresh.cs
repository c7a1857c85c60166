/*
 * Keeps session tokens alive by refreshing them on a timer for users registered on this machine,
 * and passes the local user's refreshed token on to connected remote users. RegisterUser starts a
 * chain: a delayed task calls RefreshToken, which posts to the webserver's login/refresh endpoint.
 * The reply arrives in ResponseEventCallback, which publishes the new token and schedules the next
 * refresh. Each registered user owns a CancellationTokenSource, and cancelling it stops a pending
 * refresh. Application, user, power and user-manager events drive registration, deregistration and
 * clearing, and a failed refresh of the local user ends in a logout.
 */
using HolodeckClient.Applications;
using HolodeckClient.User;
using HolodeckClient.UserLogin.WindowViews;
using HolodeckClient.Utils;
using HolodeckClient.Utils.Interfaces;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedClasses.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using HolodeckClient.Network;
using HolodeckClient.Event;

namespace HolodeckClient.UserLogin
{
	public class LSTokenRefresh
	{

		private float tokenLifetimeInMinutes = 15; //15 minutes token lifetime
		private float refreshBufferInMinutes = 1; //1 minute before token expiration token will be replaced

		/// <summary>
		/// Both values are in milliseconds: 15 minutes gives 900000 and 1 minute gives 60000, so
		/// after each successful refresh the next one fires after 840000 ms, which is 14 minutes.
		/// </summary>
		private int tokenLifetime;
		private int refreshBuffer;

		/// <summary>
		/// Maps each user whose token this class refreshes to the source that cancels its pending
		/// refresh task. Users in connectedRemoteUsers get no refresh of their own, only copies of
		/// the local user's token.
		/// </summary>
		private Dictionary<string, CancellationTokenSource> registeredUsers;
		private List<string> connectedRemoteUsers;

		public static LSTokenRefresh Instance;
		/// <summary>
		/// Stores itself in the static Instance and subscribes to static events, which keep the
		/// instance reachable until Destroy removes the same handlers.
		/// </summary>
		public LSTokenRefresh()
		{
			Instance = this;
			tokenLifetime = (int)(tokenLifetimeInMinutes * 60 * 1000);
			refreshBuffer = (int)(refreshBufferInMinutes * 60 * 1000);

			registeredUsers = new Dictionary<string, CancellationTokenSource>();
			connectedRemoteUsers = new List<string>();

			SystemEvents.PowerModeChanged += OnPowerChange;
			Utils.Http.responseEventListener += ResponseEventCallback;
			Utils.Http.errorEventListener += ResponseErrorCallback;
			LSEventHandler.remoteEventListener += OnRemoteEvent;
			LSEventHandler.localEventListener += OnLocalEvent;

			LSUserManager.userRemovedListeners += OnUserRemoved;
		}

		public void Destroy()
		{
			SystemEvents.PowerModeChanged -= OnPowerChange;
			Utils.Http.responseEventListener -= ResponseEventCallback;
			Utils.Http.errorEventListener -= ResponseErrorCallback;
			LSEventHandler.remoteEventListener -= OnRemoteEvent;
			LSEventHandler.localEventListener -= OnLocalEvent;

			LSUserManager.userRemovedListeners -= OnUserRemoved;
		}

		public void RegisterUser(string userID)
		{
			LSConsole.WriteLine(DateTime.Now.ToString() + " [LSTokenRefresh] RegisterUser " + userID, ConsoleColor.Yellow);
			// A duplicate registration is only logged, so a user never gets two parallel refresh
			// chains.
			if(!registeredUsers.ContainsKey(userID))
			{
				var cts = new CancellationTokenSource();
				registeredUsers.Add(userID,cts);
				// The first refresh runs 30 s after registration, not after the full token
				// lifetime.
				CreateTokenRefreshTask(userID, cts, 30 * 1000);
			} else
			{
				LSConsole.WriteLine(DateTime.Now.ToString() + " LSTokenRefresh: user is already present", ConsoleColor.Yellow);
			}
		}
		public void RegisterRemoteUser(string userID)
		{
			LSConsole.WriteLine(DateTime.Now.ToString() + " [LSTokenRefresh] RegisterRemoteUser " + userID, ConsoleColor.Yellow);
			if (!connectedRemoteUsers.Contains(userID))
			{
				connectedRemoteUsers.Add(userID);
			} else
			{
				LSConsole.WriteLine(DateTime.Now.ToString() + " LSTokenRefresh: remote user is already connected", ConsoleColor.Yellow);
			}
		}
		public void DeregisterUser(string userID)
		{
			LSConsole.WriteLine(DateTime.Now.ToString() + " [LSTokenRefresh] DeregisterUser " + userID, ConsoleColor.Yellow);
			// Registered users are checked before remote ones. Cancelling before Dispose stops a
			// refresh still waiting in Task.Delay, because its continuation was scheduled with
			// this source's token.
			if (registeredUsers.ContainsKey(userID))
			{
				registeredUsers[userID].Cancel();
				registeredUsers[userID].Dispose();
				registeredUsers.Remove(userID);
			}else if (connectedRemoteUsers.Contains(userID)) {
				connectedRemoteUsers.Remove(userID);
			}
		}

		public void ClearAllUsers()
		{
			LSConsole.WriteLine(DateTime.Now.ToString() + " [LSTokenRefresh] ClearAllUsers", ConsoleColor.Yellow);
			// A default KeyValuePair has a null Key, and the check below uses that to tell whether
			// the local user was found. Every other source is cancelled and disposed, but the
			// local user's entry is added back, so its refresh chain keeps running.
			var localUser = new KeyValuePair<string, CancellationTokenSource>();
			foreach (var kvp in registeredUsers)
			{
				if (kvp.Key == LSUserManager.localUser.UserID)
				{
					localUser = kvp;
					continue;
				}
				kvp.Value.Cancel();
				kvp.Value.Dispose();
			}
			registeredUsers.Clear();
			if (localUser.Key != null)
			{
				registeredUsers.Add(localUser.Key, localUser.Value);
			}
			connectedRemoteUsers.Clear();
		}


		private void CreateTokenRefreshTask(string userID, CancellationTokenSource cts, int delay)
		{
			LSConsole.WriteLine(DateTime.Now.ToString() + " [LSTokenRefresh] CreateTokenRefreshTask " + userID, ConsoleColor.Yellow);
			// The continuation is tied to cts.Token: if the source is cancelled before the delay
			// ends, RefreshToken is not called. Once it has started, cancelling no longer affects
			// it.
			Task.Delay(delay).ContinueWith((t) => RefreshToken(userID), cts.Token);
		}

		private void RefreshToken(string userID)
		{
			LSConsole.WriteLine(DateTime.Now.ToString() + " [LSTokenRefresh] RefreshToken " + userID, ConsoleColor.Yellow);
			// Skips users that were deregistered between scheduling and running.
			if (!registeredUsers.ContainsKey(userID))
			{
				LSConsole.WriteLine(DateTime.Now.ToString() + " [LSTokenRefresh] RefreshToken " + userID + ", is not registered!", ConsoleColor.Red);
				return;
			}

			// Create a request for the URL.   
			string url = Http.BuildUri(LSSettings.WebserverIP, LSSettings.WebserverHttpsPort, true);

			var loginToken = new Newtonsoft.Json.Linq.JObject();
			loginToken.Add("userID", userID);
			// Sends the body {"userID": id} with the user's current token. Nothing is returned
			// here; the reply comes back through ResponseEventCallback.
			Http.SendRequest(Utils.Method.POST, url + "login/refresh", "", LSUserManager.GetLSUser(userID).Token, loginToken.ToString());
		}

		private delegate void OnTokenRefreshFailedDelegate(string userID);

		/// <summary>
		/// Failure handling opens a window, so it must run on the WPF dispatcher thread. It calls
		/// directly when already on that thread and otherwise uses a synchronous Invoke.
		/// </summary>
		public void OnTokenRefreshFailed(string userID)
		{
			if (!Application.Current.Dispatcher.CheckAccess())
			{
				// current thread doesnt have direct access to elements created on the dispatcher thread
				// => we have to invoke the dispatcher thread
				OnTokenRefreshFailedDelegate del = OnTokenRefreshFailed_Delegated;
				Application.Current.Dispatcher.Invoke(del, userID);
			}
			else
			{
				OnTokenRefreshFailed_Delegated(userID);
			}
		}

		private void OnTokenRefreshFailed_Delegated(string userID)
		{
			LSConsole.WriteLine(DateTime.Now.ToString() + " [LSTokenRefresh] OnTokenRefreshFailed_Delegated " + userID, ConsoleColor.Red);
			// A failure for the local user clears every other user, shows the logout window over
			// the main window and broadcasts LOGOUT_DONE. A remote user's failure only deregisters
			// that user.
			if (LSUserManager.IsLocalUser(userID))
			{
				ClearAllUsers();
				new LogoutWindowView() { Owner = Application.Current.MainWindow }.Show();
				LSEventHandler.DispatchLocalEvent(LSModule.APPLICATION, (int)LSApplicationEvent.LOGOUT_DONE, new object[] { userID });
			} else
			{
				DeregisterUser(userID);
			}
		}

		private void ResponseEventCallback(Utils.Method method, string url, string response)
		{
			// Only replies to login/refresh are handled; other traffic on the shared HTTP listener
			// is ignored. The reply is read for userID, token and isValide.
			if (url == Http.BuildUri(LSSettings.WebserverIP, true) + "login/refresh")
			{
				var response_obj = Newtonsoft.Json.Linq.JObject.Parse(response);
				string userID = (string)response_obj["userID"];
				string token = (string)response_obj["token"];
				bool isValid = (bool)response_obj["isValide"];
				LSConsole.WriteLine(DateTime.Now.ToString() + " [LSTokenRefresh] ResponseEventCallback " + userID + ", isValide: " + isValid.ToString(), ConsoleColor.Yellow);
				// A missing userID or token is treated the same as an invalid token.
				if (string.IsNullOrEmpty(userID) || string.IsNullOrEmpty(token))
				{
					LSConsole.WriteLine(DateTime.Now.ToString() + " [LSTokenRefresh] token refresh received incorrect data", ConsoleColor.Red);
					//Something is wrong => go to login window!
					OnTokenRefreshFailed(userID);
					return;
				}

				if (isValid)
				{
					//Token is valide => start next refresh in x minutes
					LSEventHandler.DispatchLocalEvent(LSModule.APPLICATION, (int)LSApplicationEvent.TOKEN_SUCCESSFULL_REFRESHED, new object[] { userID, token });
					// Each connected remote user gets its own TOKEN_SUCCESSFULL_REFRESHED event
					// carrying the local user's new token.
					if (LSUserManager.IsLocalUser(userID))
					{
						foreach (string remoteUser in connectedRemoteUsers)
						{
							LSEventHandler.DispatchLocalEvent(LSModule.APPLICATION, (int)LSApplicationEvent.TOKEN_SUCCESSFULL_REFRESHED, new object[] { remoteUser, token });
						}
					}
					// The next refresh is scheduled only if the user is still registered, and it
					// reuses the same source, so a deregistration made during the request ends the
					// chain.
					if (registeredUsers.TryGetValue(userID, out CancellationTokenSource cts))
						CreateTokenRefreshTask(userID, cts, tokenLifetime - refreshBuffer);
				}
				else
				{
					LSConsole.WriteLine(DateTime.Now.ToString() + " [LSTokenRefresh] token refresh received invalid token", ConsoleColor.Red);
					//Token isnt valide anymore => go to login window!
					OnTokenRefreshFailed(userID);
				}
			} 
		}

		private void ResponseErrorCallback(Utils.Method method, string url, string message, Utils.ResponseCode code)
		{

		}

		private void OnLocalEvent(LSModule _module, int _internalEvent, object[] _data)
		{
			if (_module == LSModule.APPLICATION)
			{
				switch ((LSApplicationEvent)_internalEvent)
				{
					// Logout and a failed webserver connection both clear all users except the
					// local user's refresh entry.
					case LSApplicationEvent.LOGOUT_DONE:
						ClearAllUsers();
						break;
					case LSApplicationEvent.FAILED_WEBSERVER_CONNECTION:
						ClearAllUsers();
						break;
					default:
						break;
				}
			}
		}

		private void OnRemoteEvent(LSModule _module, int _internalEvent, object[] _data)
		{
			if (_module == LSModule.USER)
			{
				switch ((LSUserEvent)_internalEvent)
				{
					case LSUserEvent.USER_ADDED:
						// _data[0] holds the user ID and _data[1] the user-info JSON. Only users
						// on the local user's holodeck ID are handled. The local refresh starts
						// only when this side is the host and the added user is the local user;
						// anyone else on that holodeck is tracked as remote.
						string userID = _data[0].ToString();
						var userinfoDesc = JsonConvert.DeserializeObject<LSUserInfoDescription>(_data[1].ToString());
						if (LSUserManager.localUser.Info.holodeckID == userinfoDesc.holodeckID)
						{
							//check if we are host and if it is the local user then start token refresh
							var connectionInfo = LSUIRemoteServer.GetConnectionDescription(userinfoDesc.macAddress);
							if (connectionInfo.isHost && LSUserManager.localUser.UserID == userID)
							{
								RegisterUser(userID);
							} else
							{
								RegisterRemoteUser(userID);
							}
						}
						break;
					case LSUserEvent.USER_REMOVED:
						if (_data != null && _data[0] != null)
						{
							string removedUserID = _data[0].ToString();
							// Removing the local user clears everyone else and keeps its own
							// refresh entry; any other user is deregistered alone.
							if (LSUserManager.localUser.UserID == removedUserID)
							{
								ClearAllUsers();
							}
							else {
								DeregisterUser(removedUserID);
							}
						}
						else
						{
							LSConsole.WriteLine(DateTime.Now.ToString() + " [Error] USER_REMOVED", ConsoleColor.Red);
						}
						break;
					default:
						break;
				}
			}
		}

		private void OnUserRemoved(LSUser _user)
		{
			DeregisterUser(_user.UserID);
		}


		private void OnPowerChange(object sender, PowerModeChangedEventArgs e)
		{
			switch (e.Mode)
			{
				// On resume from sleep, the local user's pending refresh is cancelled and the user
				// is removed through the static Instance.
				case PowerModes.Resume:
					LSConsole.WriteLine(DateTime.Now.ToString() + " [LSTokenRefresh] OnPowerChange. Deregister User on resume...", ConsoleColor.Red);
					Instance.DeregisterUser(LSUserManager.localUser.Info.userID);
					break;
			}
		}
	}
}
