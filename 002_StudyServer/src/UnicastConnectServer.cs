using System;
using System.Collections.Generic;
using System.Threading;

using STM;
using STM.Objects;
using StateOperation = STM.Enums.StateOperation;

namespace StudyServer
{
	/// <summary>
	/// Handles Unicast audio streaming connections.
	/// </summary>
	public class UnicastConnectServer : IDisposable
	{
		// the port start value may be overridden on the server using this registry value
		// DWORD value under HKLM\SOFTWARE\Pridelio\Shared Components\STMService\UnicastAudioPortStart
		private static int PORT_START = 5062;

		/// <summary>
		/// Marks a member with no port yet; the delay thread assigns a port only while the port
		/// still equals this.
		/// </summary>
		private static readonly int PORT_UNDEF = 0;

		private class UserItem
		{
			public IUser user;
			public int port;

			// used for STS_HACK, don't add real user to the list if this is
			// the remote sts_hack client whom we don't expect to connect to the server
			// (in p2p mode the real client will connect).
			public bool doNotAddToList;

			public UserItem(IUser u)
			{
				user = u;
				port = PORT_UNDEF;
				doNotAddToList = false;
			}

			/// <summary>
			/// Two items are equal when their users hash the same. A fresh item therefore finds the
			/// stored one in List.Contains and IndexOf, and duplicates are skipped.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (obj == null) return false;
				return user.GetHashCode() == obj.GetHashCode();
			}

			public override int GetHashCode()
			{
				return user.GetHashCode();
			}
		}

		// saves use group info
		private class ConferenceItem
		{
			public List<UserItem> users;
			public IClassRoom classroom;
			public String handler;
			public String id;
			/// <summary>
			/// Set whenever membership changes. The delay thread resends lists only for conferences
			/// with this set, then clears it.
			/// </summary>
			public bool updated;

			public ConferenceItem(IClassRoom c, String h, String i)
			{
				users = new List<UserItem>();
				classroom = c;
				handler = h;
				id = i;
				updated = false;
			}

			public override bool Equals(object obj)
			{
				return base.Equals(obj);
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			public override string ToString()
			{
				return base.ToString();
			}
		}

		private readonly IStateManager stm;
		// simple db for the conferences;
		private readonly Dictionary<String, ConferenceItem> conferences;
		/// <summary>
		/// Ports in use per client IP, so two members behind one IP never get the same port. An
		/// IP's entry is dropped when its list empties.
		/// </summary>
		private readonly Dictionary<String, List<int>> userPorts;
		private readonly Thread threadDelay;
		private Boolean running;
		private readonly DateTime lastEvent;
		private readonly AutoResetEvent usersUpdated;
		private readonly ManualResetEvent exitDelayThread;
		// used for syncing eventDelayThread
		private readonly Object syncConferences = "studyserverconferenceslist" + DateTime.Now.Ticks.ToString();
		/// <summary>
		/// Lists are pushed only after this many milliseconds pass with no new membership event.
		/// </summary>
		private readonly int eventDelayTime = 100;

		public UnicastConnectServer(IStateManager aSTM)
		{
			stm = aSTM;
			conferences = new Dictionary<String, ConferenceItem>();
			userPorts = new Dictionary<string, List<int>>();
			usersUpdated = new AutoResetEvent(false);
			exitDelayThread = new ManualResetEvent(false);

			// We're only reading the value if it's available, no need for a mutex.
			try
			{
				// A missing key makes GetValue return null, which ?? maps back to the default. Any
				// read or convert error leaves 5062. PORT_START is static, so every instance
				// shares the override.
				PORT_START = Convert.ToInt32(Microsoft.Win32.Registry.GetValue(
					"HKEY_LOCAL_MACHINE\\Software\\Pridelio\\Shared Components\\STMService",
					"UnicastAudioPortStart",
					PORT_START) ?? PORT_START, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (Exception e)
			{
			}

			stm.Events.HookProperty("Audio/*/ConnectionType",
									ConnectTypeChangedAudio);
			stm.Events.HookProperty("Webcam/*/ConnectionType",
									 ConnectTypeChangedWebcam);


			// start delay thread
			lastEvent = DateTime.Now;
			// Must be true before the thread starts, or the loop exits at once.
			running = true;
			threadDelay = new Thread(DelayThreadProc);
			threadDelay.IsBackground = true;
			threadDelay.Start();
		}

		~UnicastConnectServer()
		{
			Dispose();
		}

		public void Dispose()
		{
			lock (syncConferences)
			{
				conferences.Clear();
			}
			running = false;
			exitDelayThread.Set();
			// Gives the thread two delay periods to exit, then aborts it.
			if (!threadDelay.Join(eventDelayTime * 2))
				threadDelay.Abort();
		}

		/*
		 * Avoids flooding STS unicast server with audio stream connections.
		 * Initiated connections are put to use-map and all updates are delayed by
		 * eventDelayTime ms after last audio stream connect event.
		 */
		private void DelayThreadProc()
		{
			List<Object[]> setstate = new List<Object[]>();
			try
			{
				// used for calculating some delay statistics
				double timeAverage = 0;
				double updateCount = 0;

				bool update = false;
				DateTime lastUpdate = DateTime.Now;
				// setup waithandles to listen to incoming eventDelayThread stopping or
				// update wait event from stm.
				// exit on the top of list as most important
				WaitHandle[] waitEvents = new WaitHandle[2]{
					exitDelayThread, usersUpdated};

				while (running)
				{
					// Example: the last event was 30 ms ago, so the wait is 70 ms. A new event
					// within those 70 ms restarts the count, so a steady stream of events
					// postpones the push.
					double msPassed = (DateTime.Now - lastUpdate).TotalMilliseconds;
					double wait = this.eventDelayTime - msPassed;
					int timeout = (update) ? (int)Math.Max(0, wait) : Timeout.Infinite;
					// With nothing pending the wait is infinite. A negative remainder becomes 0,
					// which times out at once.
					int handle = WaitHandle.WaitAny(waitEvents, timeout);
					// event delay thread exit
					if (handle == 0)
					{
						running = false;
						exitDelayThread.Reset();
						break;
					}
					// event delay thread update event delay
					else if (handle == 1)
					{
						if (update)
						{
							// https://en.wikipedia.org/wiki/Moving_average#Cumulative_moving_average
							timeAverage = (timeAverage + msPassed)/(updateCount += 1);
						}
						lastUpdate = DateTime.Now;
						update = true;
					}
					// event delay timeout and update events
					else
					{
						lock (syncConferences)
						{
							update = false;
							foreach (ConferenceItem c in this.conferences.Values)
							{
								if (!c.updated)
								{
									continue;
								}

								// get ports for users
								foreach (UserItem u in c.users)
								{
									// A port is assigned once and kept across later pushes until
									// the member is removed.
									if (u.port == PORT_UNDEF)
									{
										u.port = GetNextFreePort(u.user.Info.IP, PORT_START);
									}
								} // assign ports

								// Update users with other user ips+ports
								foreach (UserItem u in c.users)
								{
									String s = "";
									foreach (UserItem uo in c.users)
									{
										if (!uo.Equals(u) && !uo.doNotAddToList)
										{
											s += uo.user.Info.IP + ":" + uo.port.ToString() + ",";
										}
									}
									s = s.TrimEnd(',');
									PropertyBag l = new PropertyBag();
									l.SetProperty(c.handler + "/" + c.id + "/UnicastAddressList", s);
									l.SetProperty(c.handler + "/" + c.id + "/Port", u.port);
									l.VisibleToAll = false;
									l.CreateParent = false;
									l.WeakState = true;
									// Calls are queued here and sent after the lock is released,
									// so event callbacks are not blocked during STM calls.
									setstate.Add(new Object[] { c.classroom, u.user, l});

								} // while send sts and port infos to users
								c.updated = false;
							} // foreach conference
						} // sync conferences
						// perform setStates without locking
						for (int i = 0; i < setstate.Count; i++) try
						{
							// Each call has its own catch, so one failure does not skip the
							// remaining members.
							stm.CommonOperationsInterface.SetState((IClassRoom)setstate[i][0],
								(IUser)setstate[i][1], (IPropertyBag)setstate[i][2]);
						}
						catch (Exception exs)
						{
							// STM has error messaging if it fails...
						}
						// The list is reused for the next push.
						setstate.Clear();
					} // if event

				} // while running
			}
			catch (Exception e)
			{
				// no actions
			}
		}

		public void ConnectTypeChangedAudio(IClassRoom classroom, IUser user, String property,
			IStateList states, StateOperation operation)
		{
			ConnectTypeChanged(Names._Audio, classroom, user, property, states, operation);
		}

		public void ConnectTypeChangedWebcam(IClassRoom classroom, IUser user, String property,
			IStateList states, StateOperation operation)
		{
			ConnectTypeChanged(Names._Webcam, classroom, user, property, states, operation);
		}

		public void ConnectTypeChanged(String handlerTopic, IClassRoom classroom, IUser user,
			String property, IStateList states, StateOperation operation)
		{
			lock (syncConferences)
			{
				String value = "";
				if (states.Value != null)
				{
					value = states.Value.ToString();
				}

				// A SetState reading UNICAST, in any letter case, adds the member; a SetState of any
				// other value, or a removal of UNICAST, removes it. A null value counts as empty.
				bool unicast = value.ToUpperInvariant().Equals("UNICAST");
				if (!unicast && operation != StateOperation.SetState)
				{
					return;
				}

				// get group from property name. "Audio/username/#1"
				int pos = property.LastIndexOf("/");
				int posb = property.LastIndexOf("/", pos-1);
				String conf = property.Substring(posb+1, pos-posb-1);

				// find or create classroom
				ConferenceItem c;
				if (!conferences.ContainsKey(conf))
				{
					// Another value for a conference that does not exist has no member to remove.
					if (!unicast)
					{
						return;
					}
					c = new ConferenceItem(classroom, handlerTopic, conf);
					conferences.Add(conf, c);
				}
				else
				{
					c = conferences[conf];
				}

				// detect sts_hack, always pair audio with the p2p client
				IUser sts_hack_destuser = (handlerTopic != Names._Audio) ? null :
					GetDestUserForSTS_HACK(user, conf);

				// generated callback from STM
				UserItem item = new UserItem(user);
				// add user only if connect "unicast" was made
				if (operation == StateOperation.SetState && unicast)
				{
					if (handlerTopic == Names._Audio &&
						sts_hack_destuser != null)
					{
						// The requesting user still gets a port but is hidden from other members'
						// lists. The destination user joins as a normal member.
						item.doNotAddToList = true;
					}
					AddUserToGroup(c, item);
					if (handlerTopic == Names._Audio &&
						sts_hack_destuser != null)
					{
						AddUserToGroup(c,
							new UserItem(sts_hack_destuser));
					}
					return;
				}

				// otherwise remove user from group
				RemoveUserFromGroup(c, item);
			}
		}

		private static IUser GetDestUserForSTS_HACK(IUser user, String conf)
		{
			if (((IStateListOwner)user).StateListInterface.GetProperty(
				"Audio/" + conf + "/STSHack") == null)
			{
				return null;
			}
			try
			{
				IItem i = ((IStateListOwner)user).StateListInterface.GetProperty("Audio/" + conf) as IItem;
				// The "Audio/<conf>" property must hold a user item; anything else yields null.
				return (Types.IsUser(i)) ? (IUser)i : null;
			}
			catch (Exception e)
			{
			}
			return null;
		}

		private void AddUserToGroup(ConferenceItem c, UserItem u)
		{
			// A repeated join is ignored and triggers no push.
			if (!c.users.Contains(u))
			{
				c.users.Add(u);
				c.updated = true;
				usersUpdated.Set();
			}
		}

		private void RemoveUserFromGroup(ConferenceItem c, UserItem u)
		{
			int k = c.users.IndexOf(u);
			if (k != -1)
			{
				// The stored item is taken so its assigned port can be released.
				u = c.users[k];
				RemovePort(u.user.Info.IP, u.port);
				c.users.Remove(u);
				// When the last member leaves, the conference is dropped and no push is sent.
				if (c.users.Count == 0)
				{
					conferences.Remove(c.id);
				}
				else
				{
					c.updated = true;
					usersUpdated.Set();
				}
			}
		}

		/// <summary>
		/// Returns the lowest unused port at or above start for this IP. Example: 5062 and 5063 are
		/// taken, so 5064 is returned and recorded. Callers hold syncConferences.
		/// </summary>
		private int GetNextFreePort(String userIP, int start)
		{
			List<int> l;
			if (!userPorts.ContainsKey(userIP))
			{
				l = new List<int>();
				userPorts.Add(userIP, l);
			}
			l = userPorts[userIP];
			int i = start;
			while (l.Contains(i))
			{
				i++;
			}
			l.Add(i);
			return i;
		}

		/// <summary>
		/// Unknown IPs and ports are ignored.
		/// </summary>
		private void RemovePort(String userIP, int port)
		{
			if (!userPorts.ContainsKey(userIP))
			{
				return;
			}
			List<int> l = userPorts[userIP];
			if (l.Contains(port))
			{
				l.Remove(port);
			}
			if (l.Count == 0)
			{
				userPorts.Remove(userIP);
			}
		}
	}
}
