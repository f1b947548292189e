/*
 * Keeps a lock-guarded list of reachable DDS servers for a client. The list is filled from server
 * alive broadcasts, configured forced servers, a saved server-list file, and WAN servers fetched
 * from a web service and cached in the registry. Start reads configuration and policy and creates
 * a 60-second alive timer and a ping timer. In primary-finding mode, each alive pulse loads due
 * forced and WAN servers, culls servers whose broadcasts stopped and may elect a primary. Each new
 * server triggers a ping round that grades its link. Callers borrow a server's stream through the
 * Get...Socket methods and return it with ReleaseSocket.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.Win32;

using DBackupCommsEngine;
using DDSErrorLib;

namespace DDSClientServices
{
	/// <summary>
	/// Most methods take aliveDDSServerArray.SyncRoot, and both timer callbacks run on thread-pool
	/// threads under the same lock, so callers and timers see one consistent list.
	/// </summary>
	public class DDSClientAliveServers
	{
        /// <summary>
        /// Link grades that AliveDDSServer.ConnectionLinkType derives from the fastest measured
        /// ping; the grade stays Unknown until a server's ping round has finished.
        /// </summary>
        public enum LinkType
        {
            Unknown=0,
            LAN=1,
            WAN=2,
            Slow=3
        }

		/// <summary>
		/// Leaves FindPrimaryServer false, so InitFromRegistry only opens and closes the client
		/// key, and the alive pulse never loads forced or WAN servers or elects a primary.
		/// </summary>
		public DDSClientAliveServers()
		{
		}

		/// <summary>
		/// With true, the instance also reads the CNS and the WAN and forced settings, fetches WAN
		/// servers, elects a primary when none is configured, and rewrites the server list file
		/// after culls.
		/// </summary>
		public DDSClientAliveServers( bool bFindPrimaryServer )
		{
			m_bFindPrimaryServer = bFindPrimaryServer;
		}


		public bool FindPrimaryServer
		{
			get { return m_bFindPrimaryServer; }
			set { m_bFindPrimaryServer = value; }
		}

        /// <summary>
        /// Returns the address of the first server flagged as active primary, whether or not its
        /// link speed is known; the result is empty when there is none.
        /// </summary>
        public string PrimaryServer
        {
            get
            {
                string szServer = "";

                GetPrimaryServer(out szServer );

                return szServer;
            }
        }

        /// <summary>
        /// Unlike PrimaryServer, this requires the primary's ping round to be complete, so the
        /// result stays empty until then.
        /// </summary>
        public string ActivePrimaryServer
        {
            get
            {
                string szServer = "";
                string temp = "";

                GetActivePrimaryServer(out szServer, out temp);

                return szServer;
            }
        }

        /// <summary>
        /// Does the same lookup as ActivePrimaryServer but returns the friendly name of the
        /// matching server.
        /// </summary>
        public string ActivePrimaryServerFriendlyName
        {
            get
            {
                string szServer = "";
                string friendlyName = "";

                GetActivePrimaryServer(out szServer, out friendlyName);

                return friendlyName;
            }
        }

        /// <summary>
        /// Everything here, including InitFromRegistry and any immediate forced or WAN load it
        /// triggers, runs under the server-list lock.
        /// </summary>
        public void Start()
        {
			//	Start timer, and start listening for messages.
			lock( aliveDDSServerArray.SyncRoot )
			{
				// The machine name is sent to the web service when WAN servers are fetched.
				_MachineName = SystemInformation.ComputerName;
                // Resetting both flags lets a restarted instance load forced and WAN servers
                // again.
                _loadedForcedServers = false;
                _loadedWANServers = false;

				DDSClientConfig config = new DDSClientConfig();
				config.LoadConfig();

				// Each configured forced entry is fed in as if it were an alive broadcast, so it
				// must already be in the eight-field newline format; ProcessDDSServerAliveIP logs
				// and drops entries in any other form.
				for (int i=0; i!=config.m_aForcedServers.Count; i++)
				{
					ProcessDDSServerAliveIP( config.m_aForcedServers[i].ToString(), true );
				}

				// The filters restrict which broadcast network names get added; an empty list
				// accepts every server.
				m_ServerFilters.Clear();
				for (int i=0; i!=config.m_ServerFilters.Count; i++)
				{
					m_ServerFilters.Add( config.m_ServerFilters[i].ToString() );
				}

				WelbeTix.ClientPolicyManager policy = new WelbeTix.ClientPolicyManager(true);
				policy.Load();
			
				// Takes comma-separated names from policy; a nonempty list stops the alive pulse
				// from electing a primary itself.
				m_PrimaryServers.LoadServerList( policy.GetStringValue("PrimaryServer") );

                //  Get the preferred speeds to set thresholds.
                m_iSlowConnectionThresholdMs = policy.GetInt32Value("SlowLinkThreshold");

                // A missing or unreadable WAN threshold falls back to 5 ms, the same as the field
                // default.
                try
                {
                    _wanConnectionThresholdMs = policy.GetInt32Value("WANLinkThreshold");
                }
                catch (Exception)
                {
                    _wanConnectionThresholdMs = 5;
                }

                //  Get the primary network names for either LAN or WAN
                m_szLanNetworkName = policy.GetStringValue("LBNetworkNameLAN");		//	Network name multicast
                // Broadcasts from LAN servers are matched against the LAN name, and registry WAN
                // entries against the WAN name.
                m_szWanNetworkName = policy.GetStringValue("LBNetworkNameWAN");		//	Network name multicast

				// Timers are created only when absent, so a second Start reuses them; Stop nulls
				// them, so a Start after Stop creates new ones.
				if (_timer == null)
				{
					// The first pulse comes after 60 s and then every 60 s after that; the delay
					// lets broadcasts fill the list before culling or primary election.
					_timer = new System.Threading.Timer( timerDelegate, this, 60000, 60000 );	//	Start in 60 seconds.  Time is to fill in server list.
				}
                if (_timer_ping == null)
                {
                    // Created disabled. ProcessDDSServerAliveIP arms it when a server is added,
                    // and HandlePingPulse re-arms it while any server still has pings to run.
                    _timer_ping = new System.Threading.Timer(timerDelegate_ping, this, Timeout.Infinite, 1000);
                }
                // Runs last, so forced and WAN loads triggered by zero delays see the network
                // names, thresholds and filters set above.
                InitFromRegistry();
			}            
        }

		/// <summary>
		/// Stops the ping timer, then the alive timer, then closes every server socket and empties
		/// the server list, the filters and the primary names. Sockets still lent to callers are
		/// closed too.
		/// </summary>
		public void Stop()
		{
			LBLogger log = new LBLogger( "DDSClientAliveServers" );
            log.Log(LBLogger.Level.Debug, "DDSClientAliveServers:Stopping");
            StopPingTimer(log);
            StopAliveTimer(log);

			lock( aliveDDSServerArray.SyncRoot )
			{
				foreach( AliveDDSServer ads in aliveDDSServerArray )
				{
					try
					{
						ads.CloseSocket();
					}
					catch( Exception e )
					{
						log.LogException( e );
					}
				}
				aliveDDSServerArray.Clear();
			}

			lock( m_ServerFilters )
			{
				m_ServerFilters.Clear();
			}

			m_PrimaryServers.Clear();

            log.Log(LBLogger.Level.Debug, "DDSClientAliveServers:Stopped");
        }

        /// <summary>
        /// Disposing stops further callbacks from being queued. The field is nulled even when
        /// Dispose throws, so a later Start builds a fresh timer.
        /// </summary>
        private void StopAliveTimer(LBLogger log)
        {
            if (_timer != null)
            {
                try
                {
                    _timer.Dispose();
                }
                catch (Exception e)
                {
                    log.LogException(e);
                }
                finally
                {
                    _timer = null;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as StopAliveTimer. HandlePingPulse checks this field for null
        /// before every Change call.
        /// </summary>
        private void StopPingTimer(LBLogger log)
        {
            if (_timer_ping != null)
            {
                try
                {
                    _timer_ping.Dispose();
                }
                catch (Exception e)
                {
                    log.LogException(e);
                }
                finally
                {
                    _timer_ping = null;
                }
            }
        }

        /// <summary>
        /// Reads the client settings key. For a primary-finding instance, the CNS is read first,
        /// then the forced servers, product key, load delays and first-initialized date; a zero
        /// delay loads forced or WAN servers immediately. If the key is missing, the first GetValue
        /// throws, the exception is logged, and the remaining fields keep their defaults.
        /// </summary>
        private void InitFromRegistry()
        {
            // The CNS comes first: a zero WAN load delay sends it at once.
            if (FindPrimaryServer)
            {
                InitFromPrivilegedRegistryKey();
            }
            RegistryKey key = null;
            try
            {
                string szKey = @"Software\TelroLin Software\ObnoTra\ObnoTra Client\";
                // Only a primary-finding instance writes DateFirstInitialized back, so only it
                // opens the key writable.
                bool bkeyWritable = m_bFindPrimaryServer;	//	Need write access only for primary.
                key = Registry.LocalMachine.OpenSubKey(szKey, bkeyWritable);

                if (FindPrimaryServer)
                {
                    // Load forced servers.  Forced servers are always added first to the server list, regardless of connection speeds (for Wide Area Setups).
                    object temp = key.GetValue("ForcedServers");
                    if (temp != null)
                    {
                        // Holds comma-separated ComputerName:SNS pairs, which LoadForcedServers
                        // parses later.
                        _forcedServers = temp.ToString().Trim();
                    }
                    temp = key.GetValue("ProductKey");
                    if (temp != null)
                    {
                        _productKey = temp.ToString();
                    }
                    temp = key.GetValue("ForcedServerLoadDelay");
                    if (temp != null)
                    {
                        // A nonzero value is left for HandlePulse, which loads forced servers once
                        // this many seconds have passed since the object was created.
                        _SecondsToWaitBeforeLoadingForcedServers = (double)Convert.ToDouble(temp);
                        if (_SecondsToWaitBeforeLoadingForcedServers == 0)
                        {
                            LoadForcedServers();        //  Load at startup if 0
                        }
                    }
                    temp = key.GetValue("WANServerLoadDelay");
                    if (temp != null)
                    {
                        _SecondsToWaitBeforeLoadingWANServers = (double)Convert.ToDouble(temp);
                        if (_SecondsToWaitBeforeLoadingWANServers == 0)
                        {
                            LoadWANServers();           //  Load at startup if 0
                        }
                        else
                        {
                            // For example, a value of 90 schedules the first WAN fetch 90 s from
                            // now; HandlePulse checks this time on each 60 s pulse, so the fetch
                            // happens on the first pulse after it.
                            _dateTimeNextWANServerLoadTime = DateTime.Now.AddSeconds(_SecondsToWaitBeforeLoadingWANServers);
                        }
                    }
                    temp = key.GetValue("WANServerReLoadDelay");
                    if (temp != null)
                    {
                        _SecondsToWaitBeforeReLoadingWANServers = Convert.ToDouble(temp);
                    }
                    // Registry overrides for the reload base delay and for the bounds of the long
                    // random wait used after a refusal.
                    temp = key.GetValue("WANServerReLoadDelaySecsMin");
                    if (temp != null)
                    {
                        _minSecondsWANServerLoadTimeOnNotAuthorized = Convert.ToInt32(temp);
                    }
                    temp = key.GetValue("WANServerReLoadDelaySecsMax");
                    if (temp != null)
                    {
                        _maxSecondsWANServerLoadTimeOnNotAuthorized = Convert.ToInt32(temp);
                    }
                    // DateFirstInitialized is date registry key is created (check DDSClientSettings).  This is reset whenever client is manually restarted.
                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-GB", true);
                    // The date is parsed with the en-GB culture, so a value stored as
                    // day/month/year is read the same way whatever the machine's culture is.
                    temp = key.GetValue("DateFirstInitialized");
                    if (temp != null && temp.ToString() != String.Empty)
                    {
                        _dateFirstInitialized = DateTime.Parse(temp.ToString(), culture);
                    }
                    else
                    {
                        // With no stored date, the current time is used and, for a primary-finding
                        // instance, written back so later starts measure from it. The date part
                        // uses the en-GB short date and the time part the current culture's short
                        // time.
                        _dateFirstInitialized = DateTime.Now;
                        if (m_bFindPrimaryServer)
                        {
                            key.SetValue("DateFirstInitialized", _dateFirstInitialized.ToString("d", culture) + " " + _dateFirstInitialized.ToShortTimeString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing key, is only logged, and Start carries on.
                LBLogger log = new LBLogger("DDSClientAliveServers");
                log.LogException(ex);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// This is used for primary servers only.  We need to initialize the CNS from the HKLM/LocalMachine/Software/ObnoTra/ObnoTra Client
        /// registry key.
        /// </summary>
        private bool InitFromPrivilegedRegistryKey()
        {
            // Returns true only when the CNS value exists; a missing key or value is logged and
            // leaves _CNS unchanged.
            bool result = false;
            LBLogger log = new LBLogger("DDSClientAliveServers");
            RegistryKey key = null;
            try
            {
                const string REGISTRY_POLICY_SUB_KEY = @"Software\TelroLin Software\ObnoTra\ObnoTra Client Service\";
                const bool keyWritable = true;
                key = Registry.LocalMachine.OpenSubKey(REGISTRY_POLICY_SUB_KEY, keyWritable);

                object temp = "";

                temp = key.GetValue("CNS");
                if (temp != null)
                {
                    _CNS = temp.ToString();
                }
                else
                {
                    // Thrown so that a missing value is logged through the same catch as a missing
                    // key.
                    throw new Exception("Unable to get CNS in DDSClientAliveServers.");
                }
                result = true;
            }
            catch (Exception ex)
            {
                log.LogException(ex);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
            return result;
        }

		/// <summary>
		/// Rebuilds the alive list from the saved server list file instead of from broadcasts,
		/// reloading the primary names from policy first. Returns the result of reading the file,
		/// or false if anything throws part-way.
		/// </summary>
		public bool LoadServersFromDDSServerListINI()
		{
			bool bResult = false;

			try
			{
				WelbeTix.ClientPolicyManager policy = new WelbeTix.ClientPolicyManager(true);
				policy.Load();	
			
				m_PrimaryServers.LoadServerList( policy.GetStringValue("PrimaryServer") );

				// Existing entries are replaced by whatever the file holds.
				aliveDDSServerArray.Clear();

				DDSServerList serverlist = new DDSServerList();
					
				ArrayList arrayServers = new ArrayList();

				bResult = serverlist.ReadServerList( ref arrayServers );
				if(bResult)
				{		
					// Each entry has the form TempWriteServerList writes. For example,
					// "SRV1:4000;Ping=3;Backup1;<guid>;Primary" splits into five fields; a
					// non-primary line ends with an empty fifth field and still has five.
					for( int i=0; i!=arrayServers.Count; i++)
					{
						String szServerInfo = arrayServers[i].ToString();
						char[] delim = {';'};
						String[] arrayData = szServerInfo.Split(delim);

						if( arrayData.Length == 5)
						{
							arrayData[0] = arrayData[0].ToUpper();

                            string serverIP = "";
                            int port = 0;

                            // A first field with no colon leaves the address empty and the port 0.
                            // A nonnumeric port also becomes 0, which the AliveDDSServer
                            // constructor ignores.
                            int iColonIdx = arrayData[0].IndexOf(':');
                            if( iColonIdx != -1 )
                            {
                                serverIP = arrayData[0].Substring( 0, iColonIdx );
                                if( !Int32.TryParse( arrayData[0].Substring( iColonIdx + 1 ), out port ) )
                                {
                                    port = 0;
                                }
                            }
                            
                            // The constructor takes the friendly name before the SNS, so field 2
                            // becomes the friendly name and field 3, lower-cased, becomes the SNS.
                            // A field 3 that is not a GUID throws and abandons the whole load.
                            string sns = arrayData[2];
                            string friendlyName = arrayData[3].ToLower();
							// Every entry loaded this way is marked forced, so CountdownPulse
							// never culls it.
							AliveDDSServer s = new AliveDDSServer( serverIP, port, true, m_iSlowConnectionThresholdMs, _wanConnectionThresholdMs, sns, friendlyName );
							// Restores the primary flag from the fifth field, compared
							// case-insensitively.
							s.ActivePrimaryServer = (String.Compare( arrayData[4], "Primary", true ) == 0);

							aliveDDSServerArray.Add( s );
						}
					}
				}
			}
			catch(Exception e)
			{
				LBLogger log = new LBLogger( "DDSClientAliveServers" );
				log.LogException( e );
				bResult = false;
			}

			return bResult;
		}


		/// <summary>
		/// The alive timer callback. It is static, so the instance arrives as the timer state;
		/// exceptions are logged here so none escape onto the timer thread.
		/// </summary>
		private static void TimerEventProcessor( Object thisObject )
		{
			try
			{
				DDSClientAliveServers me = (DDSClientAliveServers)thisObject;
                if (me.FindPrimaryServer)
                {
                    // A primary is elected only when policy lists no primary names.
                    // ChoosePrimaryServer adds the chosen name, so once it succeeds this branch is
                    // skipped on later pulses.
                    if (me.m_PrimaryServers.Count == 0)
                    {
                        me.ChoosePrimaryServer();
                    }
                }

                me.HandlePulse();
			}
			catch(Exception e)
			{
				LBLogger log = new LBLogger( "DDSClientAliveServers" );
				log.LogException( e );
			}
		}


        /// <summary>
        /// The ping timer callback, using the same instance passing and logging as
        /// TimerEventProcessor.
        /// </summary>
        private static void TimerEventProcessor_Ping( Object thisObject )
        {
            try
            {
                DDSClientAliveServers me = (DDSClientAliveServers)thisObject;
                me.HandlePingPulse();
            }
            catch (Exception e)
            {
                LBLogger log = new LBLogger("DDSClientAliveServers");
                log.LogException(e);
            }
        }

		/// <summary>
		/// A snapshot count, which may change as soon as the lock is released.
		/// </summary>
		public int ServerCount()
		{
			int iCount = 0;
			lock( aliveDDSServerArray.SyncRoot )
			{
				iCount = aliveDDSServerArray.Count;
			}
			return iCount;
		}
		
		
		/// <summary>
		/// Runs once per alive-timer tick. Under the lock it performs any due forced and WAN loads,
		/// ages every entry through CountdownPulse, and removes those whose countdown reached zero.
		/// The server list is rewritten after the lock is released.
		/// </summary>
		public void HandlePulse()
		{
            bool bServersModified = false;

			lock( aliveDDSServerArray.SyncRoot )
			{
                //  Don't load till the services are starting on a new PC otherwise this might happen before or straight after a primary.
                if (m_bFindPrimaryServer && !_loadedForcedServers)
                {
                    // Measured from object construction, not from Start.
                    TimeSpan timeCheck = DateTime.Now - _dateTimeSubsystemStart;
                    if (timeCheck.TotalSeconds > _SecondsToWaitBeforeLoadingForcedServers)
                    {
                        LoadForcedServers();    //  Must call this within a lock.
                    }
                }

                // LoadWANServers pushes _dateTimeNextWANServerLoadTime forward after each failure,
                // so retries follow the schedule it sets.
                if (m_bFindPrimaryServer && !_loadedWANServers && DateTime.Now > _dateTimeNextWANServerLoadTime)
                {
                    LoadWANServers();
                }

				// Culled entries are collected first and removed afterwards, so removal does not
				// shift indexes in the loop that visits them.
				ArrayList aDDSServersForCull = new ArrayList();
				for( int i=0; i!=aliveDDSServerArray.Count; i++ )
				{
					AliveDDSServer s = (AliveDDSServer)aliveDDSServerArray[i];
					// Each pulse decrements the entry's countdown and each broadcast resets it.
					// With the default timeout of 3, a non-forced server not heard from for three
					// pulses, about three minutes, is removed.
					if( s.CountdownPulse() )
					{	
						aDDSServersForCull.Add( s );
					}
                    // The 50 ms pause runs while the lock is held, so with 20 servers other
                    // callers wait at least a second on each pulse.
                    Thread.Sleep( 50 );
				}

				for( int iCount=0; iCount!=aDDSServersForCull.Count; iCount++ )
				{
					AliveDDSServer s = (AliveDDSServer)aDDSServersForCull[iCount];
					s.CloseSocket();
					Trace.WriteLine( "Removing DDSServer: " + s.IP );
					aliveDDSServerArray.Remove( s  );
                    bServersModified = true;
				}
				aDDSServersForCull.Clear();
			}

            // Only primary-finding instances rewrite the file after culls.
            if (bServersModified && FindPrimaryServer)
            {
                TempWriteServerList();
            }
		}


        /// <summary>
        /// Parses _forcedServers, such as "NAME1:SNS1, NAME2:SNS2", into synthetic broadcasts and
        /// feeds them to ProcessDDSServerAliveIP as forced LAN servers. The loaded flag is set
        /// before parsing, so an empty or malformed list is not tried again.
        /// </summary>
        private void LoadForcedServers()
        {
            if (_loadedForcedServers)
            {
                // Guard against increasing timeout after successful connection.
                return;
            }
            LBLogger log = new LBLogger("DDSClientAliveServers");
            log.Log(@"Attempting to load forced servers...");
            _loadedForcedServers = true;

            if (_forcedServers.Length == 0)
            {
                return;
            }

            char[] delim = new char[] { ',' };
            string[] arrayForced = _forcedServers.Split(delim);
            foreach (string forced in arrayForced)
            {
                string p = forced.Trim();
                if (p.Length > 0)
                {
                    char[] delim2 = new char[] { ':' };
                    string[] split = p.Split(delim2);
                    if (split.Length == 2)
                    {
                        // The fields are the name, free-space high and low words 1 and 1, version
                        // 9, not-primary 0, the LAN network name so the network check passes, the
                        // name again as friendly name, and the SNS. The free space therefore reads
                        // as (1 << 32) + 1 = 4294967297.
                        string szBroadcast = String.Format("{0}\n{1:d}\n{2:d}\n{3:d}\n{4:d}\n{5}\n{6}\n{7}",
                                            split[0], 1, 1, 9, 0, m_szLanNetworkName, split[0], split[1]);
                        log.Log("Adding forced server: " + szBroadcast);
                        ProcessDDSServerAliveIP(szBroadcast, true);
                    }
                    else
                    {
                        // An entry such as "SRV1" or "SRV1:a:b" does not split into exactly two
                        // parts, so it is skipped with this message.
                        log.Log(LBLogger.Level.Critical, @"Bad forced server found.  Format is <ComputerName>:<SNS>.");
                    }

                }
            }
        }

        /// <summary>
        /// Reads ClientWebServiceURL from the client key and keeps the built-in default when the
        /// key or value is missing, because the resulting exception is caught and logged.
        /// </summary>
        private string ClientServicesURL
        {
            get
            {
                string sz = @"https://clientservices.example/WebServiceClientOperations.asmx";
                RegistryKey key = null;
                try
                {
                    string szKey = @"Software\TelroLin Software\ObnoTra\ObnoTra Client\";
                    key = Registry.LocalMachine.OpenSubKey(szKey, false);
                    sz = key.GetValue("ClientWebServiceURL").ToString();
                }
                catch (Exception ex)
                {
                    LBLogger log = new LBLogger("DDSClientAliveServers");
                    log.LogException(ex);
                }
                finally
                {
                    if (key != null)
                    {
                        key.Close();
                    }
                }
                return sz;
            }
        }

        /// <summary>
        /// Fetches this machine's WAN server configuration from the client web service, stores it
        /// in the registry as WANServers, and loads it from there. On failure, the next attempt is
        /// scheduled with a random delay. Once it succeeds, _loadedWANServers stops further fetches
        /// until Start resets it.
        /// </summary>
        private void LoadWANServers()
        {
            if (_loadedWANServers)
            {
                // Guard against increasing timeout after successful connection.
                return;
            }

            LBLogger log = new LBLogger("DDSClientAliveServers");
            log.Log("Attempting to load WAN servers...");

            bool bAuthorized = true;
            try
            {
                DDSClientServices.com.obnotra.www.CYDARIAServerConfigurationForClientV2[] cfg = null;
                // Makes up to three attempts, 5 s apart after ordinary errors; a "Not Authorized"
                // reply ends them at once.
                int iRetryCount = 3;
                while (iRetryCount-- > 0)
                {
                    com.obnotra.www.WebServiceClientOperations webService = null;

                    try
                    {
                        WelbeTix.ClientPolicyManager policy = new WelbeTix.ClientPolicyManager(true);
                        policy.Load();
                        string szType = policy.GetStringValue("Type");

                        webService = new com.obnotra.www.WebServiceClientOperations();
                        webService.Url = ClientServicesURL;
                        // The product key, CNS, machine name and the policy's Type value identify
                        // the client to the service.
                        cfg = webService.GetCYDARIAServerConfigurationForClientArray5(_productKey, _CNS, _MachineName, szType);
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Matched on the exception message, ignoring case. The stored WANServers
                        // value is emptied, so a later LoadWANServersFromRegistry finds nothing to
                        // add.
                        if (ex.Message.ToLower() == "Not Authorized".ToLower())
                        {
                            bAuthorized = false;
                            log.Log("Warning: Machine not currently authorized.");
                            ClearWANServersRegistrySetting();
                            break;
                        }
                        else
                        {
                            log.LogException(ex);
                            Thread.Sleep(5000);
                        }
                    }
                    finally
                    {
                        if (webService != null)
                        {
                            webService.Dispose();
                            webService = null;
                        }
                    }
                }

                // After a refusal cfg is still null, so the exception below is thrown and logged,
                // and the finally block schedules the retry.
                if (cfg != null)
                {
                    string szConfigurations = "";
                    foreach (DDSClientServices.com.obnotra.www.CYDARIAServerConfigurationForClientV2 iter in cfg)
                    {
                        if (iter.IPAddress != null && iter.IPAddress.Length > 0)
                        {
                            if (szConfigurations.Length > 0)
                            {
                                szConfigurations += ", ";
                            }
                            szConfigurations += iter.IPAddress + ":" + iter.Port + ":" + iter.GroupName + ":" + iter.ConfigurationName + ":" + iter.SNS.ToLower();
                        }
                    }

                    RegistryKey key = null;
                    try
                    {
                        string szKey = @"Software\TelroLin Software\ObnoTra\ObnoTra Client\";
                        key = Registry.LocalMachine.OpenSubKey(szKey, true);
                        // The list goes through the registry: LoadWANServersFromRegistry reads it
                        // back from this value.
                        key.SetValue("WANServers", szConfigurations);
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                    finally
                    {
                        if (key != null)
                        {
                            key.Close();
                        }
                    }
                }
                else
                {
                    throw new Exception("Failed to get WAN servers from client services.");
                }

                if (bAuthorized)
                {
                    LoadWANServersFromRegistry();
                    _loadedWANServers = true;
                }
            }
            catch (Exception e)
            {
                log.LogException(e);
            }
            finally
            {
                // Runs after both success and failure, but only a failed load reschedules.
                if (!_loadedWANServers)
                {
                    if (bAuthorized)
                    {
                        // With the default reload delay of 120 s, the retry comes 120 to 239 s
                        // later, because Random.Next excludes its upper bound.
                        int randomNumber = randomNumbers.Next((int)_SecondsToWaitBeforeReLoadingWANServers, (int)_SecondsToWaitBeforeReLoadingWANServers * 2);
                        _dateTimeNextWANServerLoadTime = DateTime.Now.AddSeconds(randomNumber);
                    }
                    else
                    {
                        // Not authorized.  Wait up to the configured maximum to try again, or less if the machine has just been installed.
                        TimeSpan checkTime = DateTime.Now - _dateFirstInitialized;
                        // TimeSpan.Days counts whole days, so the long wait applies only from two
                        // full days after first initialization; for example, 36 hours gives Days =
                        // 1 and the short wait.
                        if (checkTime.Days > 1)
                        {
                            Random r = new Random();
                            // With the defaults this is 1800 to 21599 s, about 30 minutes to 6
                            // hours. It uses a fresh Random rather than the shared one.
                            int iRandomWaitTimeSec = r.Next(_minSecondsWANServerLoadTimeOnNotAuthorized, _maxSecondsWANServerLoadTimeOnNotAuthorized);
                            _dateTimeNextWANServerLoadTime = DateTime.Now.AddSeconds(iRandomWaitTimeSec);
                        }
                        else
                        {
                            // A newly installed machine that is not yet authorized retries sooner:
                            // 120 to 599 s with the default reload delay.
                            int randomNumber = randomNumbers.Next((int)_SecondsToWaitBeforeReLoadingWANServers, (int)_SecondsToWaitBeforeReLoadingWANServers * 5);
                            _dateTimeNextWANServerLoadTime = DateTime.Now.AddSeconds(randomNumber);
                        }
                    }
                    log.Log(LBLogger.Level.Debug, "Next WAN server load retry time: " + _dateTimeNextWANServerLoadTime.ToShortDateString() + " " + _dateTimeNextWANServerLoadTime.ToShortTimeString());
                }
            }
        }

        /// <summary>
        /// Writes an empty WANServers value; failures, such as a missing key, are only logged.
        /// </summary>
        private static void ClearWANServersRegistrySetting()
        {
            RegistryKey key = null;
            try
            {
                string szKey = @"Software\TelroLin Software\ObnoTra\ObnoTra Client\";
                key = Registry.LocalMachine.OpenSubKey(szKey, true);
                key.SetValue("WANServers", "");
            }
            catch (Exception e)
            {
                LBLogger log = new LBLogger("DDSClientAliveServers");
                log.LogException(e);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Turns each "address:port:group:config:sns" entry of WANServers into a synthetic
        /// broadcast and passes it to ProcessDDSServerAliveIP as a forced, non-LAN server.
        /// Exceptions are rethrown to LoadWANServers, which then leaves _loadedWANServers false and
        /// schedules a retry.
        /// </summary>
        private void LoadWANServersFromRegistry()
        {
            RegistryKey key = null;
            LBLogger log = new LBLogger("DDSClientAliveServers");
            try
            {
                string szKey = @"Software\TelroLin Software\ObnoTra\ObnoTra Client\";

                key = Registry.LocalMachine.OpenSubKey(szKey, false);
                object temp = key.GetValue("WANServers");
                if (temp != null)
                {
                    string wanServers = temp.ToString();
                    
                    char[] delim = new char[]{ ',' };
                    // The writer joins entries with ", ", so every entry after the first starts
                    // with a space; only the address part is trimmed.
                    string[] arrayWanServers = wanServers.Split( delim );
                    foreach( string iter in arrayWanServers )
                    {
                        //  Now split this into server:port:group:config:sns
                        char[] delim2 = new char[]{ ':' };
                        string[] split = iter.Split( delim2 );
                        // An entry with a missing field, or with extra colons in its address,
                        // fails this count and is skipped with an alert.
                        if( split.Length == 5 )
                        {
                            string wanServerAddress = split[0].Trim();
                            if( wanServerAddress.Length > 0 )
                            {
                                // The group becomes the network name field, so it must match the
                                // WAN network name from policy or ProcessDDSServerAliveIP rejects
                                // the server. The configuration name becomes the friendly name.
                                string ip_port = wanServerAddress + ':' + split[1];
                                string group = split[2];
                                string config = split[3];
                                string sns = split[4];

                                //  Much like the client alive broadcast from the server.
                                string szBroadcast = String.Format("{0}\n{1:d}\n{2:d}\n{3:d}\n{4:d}\n{5}\n{6}\n{7}",
                                                 ip_port, 1, 1, 9, 0, group, config, sns);
                                
                                log.Log( "Adding WAN server: " + szBroadcast );

                                // Passing false selects the WAN network name for the check and
                                // leaves the friendly name in its original case.
                                ProcessDDSServerAliveIP( szBroadcast, true, false );
                            }
                        }
                        else
                        {
                            log.Log( LBLogger.Level.Alert, "Incorrect wanServer format!" );
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// Runs on each ping-timer tick. It parks the timer first so ticks cannot pile up while
        /// pings are slow, then gives every server one ping pulse. It re-arms the timer for 1 s
        /// only while some server still has pulses left; otherwise it writes the server list, now
        /// carrying the measured ping rates, and leaves the timer parked.
        /// </summary>
        public void HandlePingPulse()
        {
            // Becomes true when any server's PingPulse reports that it still has pulses left.
            bool allPingsOver = false;
            if (_timer_ping != null)
            {
                // An infinite due time stops the timer; the period has no effect until the timer
                // is re-armed.
                _timer_ping.Change(Timeout.Infinite, 1000);
            }
            lock (aliveDDSServerArray.SyncRoot)
            {
                for (int i = 0; i != aliveDDSServerArray.Count; i++)
                {
                    AliveDDSServer alive = (AliveDDSServer)aliveDDSServerArray[i];
                    if (alive.PingPulse())
                    {
                        allPingsOver = true;
                    }
                }

                if (!allPingsOver)
                {
                    // The timer stays parked after this write until a new server arrives.
                    TempWriteServerList();
                }
                else
                {
                    if (_timer_ping != null)
                    {
                        _timer_ping.Change(1000, 1000);
                    }
                }
            }
        }

		/// <summary>
		/// True when any entry carries the primary flag, even before its link speed is known.
		/// </summary>
		public bool HaveActivePrimaryServer()
		{
			lock( aliveDDSServerArray.SyncRoot )
			{
				for( int i=0;i!=aliveDDSServerArray.Count;i++)
				{
					if( ((AliveDDSServer)aliveDDSServerArray[i]).ActivePrimaryServer == true )
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the first entry that is both flagged primary and has finished its ping round;
		/// the outputs stay empty when there is none.
		/// </summary>
		public bool GetActivePrimaryServer( out String szActivePrimaryServer, out String friendlyName )
		{
			lock( aliveDDSServerArray.SyncRoot )
			{
                szActivePrimaryServer = "";
                friendlyName = "";

				for( int i=0;i!=aliveDDSServerArray.Count;i++)
				{
                    AliveDDSServer alive = (AliveDDSServer)aliveDDSServerArray[i];
					if(  alive.ActivePrimaryServer &&
                         alive.SpeedCalculated )
					{
						szActivePrimaryServer = ((AliveDDSServer)aliveDDSServerArray[i]).IP;
                        friendlyName = ((AliveDDSServer)aliveDDSServerArray[i]).FriendlyName;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the first flagged primary, whatever its ping state.
		/// </summary>
		public bool GetPrimaryServer( out String szPrimaryServer )
		{
			szPrimaryServer = "";

			lock( aliveDDSServerArray.SyncRoot )
			{
				for( int i=0;i!=aliveDDSServerArray.Count;i++)
				{
					if(  ((AliveDDSServer)aliveDDSServerArray[i]).ActivePrimaryServer == true )
					{
						szPrimaryServer = ((AliveDDSServer)aliveDDSServerArray[i]).IP;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// This overload treats every broadcast as coming from a LAN server.
		/// </summary>
		public void ProcessDDSServerAliveIP( String szData, Boolean bForced )
		{
			ProcessDDSServerAliveIP( szData, bForced, true );
		}


        /// <summary>
        /// Validates an eight-field newline-separated alive message. It then either refreshes the
        /// entry with the same SNS or, if the network filters allow it, adds a new entry, arms the
        /// ping timer for it and rewrites the server list. A message flagging its sender as primary
        /// raises the remote policy change event when the sender is the current primary.
        /// </summary>
        public void ProcessDDSServerAliveIP(String szData, Boolean bForced, Boolean bLANServer )
		{
			LBLogger log = new LBLogger( "DDSClientAliveServers" );

			//	Simple format
			//	<Host name>:port
			//	Free disk space low dword
			//	Freed disk space high dword
			//	Server protocol version
			//	Is primary server
			//	Multicast address
			//	Friendly name
            //  SNS

			char[] delim = { '\n' };
			String[] arrayData = szData.Split( delim );

            
            String szRawServerName = "";
			// Split always returns at least one element, so the raw name is available for the log
			// even when the message is malformed.
			if( arrayData.Length > 0 )
			{
				szRawServerName = arrayData[0].ToUpper();
			}

			// Messages with any other number of fields are ignored.
			if( arrayData.Length != 8 )
			{
				log.Log( "Invalid server alive format received.  Possible earlier version server found (" + szRawServerName + ")." );
				return;			//	Not supposed to happen
			}

            //  szData may come with a port
            string szHost = szRawServerName;
            // Port 0 means no port was given, and AliveDDSServer then leaves its stream's port
            // unchanged.
            int port = 0;
            string szNetworkNameToCheckAgainst = bLANServer ? m_szLanNetworkName : m_szWanNetworkName;
			string szServerNetworkName = arrayData[6];
			// LAN friendly names are upper-cased; WAN ones keep their case.
			if( bLANServer )
			{
				szServerNetworkName = szServerNetworkName.ToUpper();
			}
			try
			{
				// A nonnumeric version field throws and is logged by the catch below, as a bad
				// port is.
				if( Convert.ToInt32(arrayData[3]) != 9 )
				{
					log.Log( LBLogger.Level.Alert, "Server found (" + arrayData[0] + " [" + szServerNetworkName + "]" + ") but is a different version." );
					return;
				}
				// Compares field 5, ignoring case, with the LAN or WAN network name chosen above.
				if( String.Compare( arrayData[5], szNetworkNameToCheckAgainst, true ) != 0 )
				{
					log.Log( LBLogger.Level.Alert, "Server found (" + arrayData[0] + " [" + szServerNetworkName + "]" + ") but is a different network name (" + arrayData[5] + ") ." );
					return;
				}

				// With a colon, the host and port are split off the original-case field, so
				// "srv1:4000" gives host "srv1" and port 4000. Without a colon, the upper-cased
				// field is the host.
				int iColonIdx = arrayData[0].IndexOf( ":" );
				if( iColonIdx != -1 )
				{
					szHost = arrayData[0].Substring( 0, iColonIdx ).Trim();
					port = Convert.ToInt32( arrayData[0].Substring( iColonIdx + 1 ).Trim() );
				}
			}
			catch( Exception e )
			{
				log.LogException( e );
				return;
			}

			log.Trace( "Received server broadcast from: " + szHost );

			bool bExists = false;
            // Entries are matched by SNS, not by host, so a server that changes address but keeps
            // its SNS refreshes its existing entry.
            String SNS = arrayData[7].ToLower();


            //  Seen machines
            lock( aliveDDSServerArray.SyncRoot )
			{
				// Field 1 is taken as the high 32 bits and field 2 as the low bits; for example, 2
				// and 5 give (2 << 32) + 5 = 8589934597. Nonnumeric values throw out of this
				// method.
				UInt64 ulHighWord = Convert.ToUInt64( arrayData[1] );
				UInt64 ulLowWord = Convert.ToUInt64( arrayData[2] );
				UInt64 ulCombined = ( ulHighWord << 32 ) + ulLowWord;

				for( int i=0;i!=aliveDDSServerArray.Count;i++)
				{
					AliveDDSServer s = (AliveDDSServer)aliveDDSServerArray[i];

                    // SNS values are GUID strings. The comparison ignores case, and
                    // AliveDDSServer.SNS returns the lower-case GUID form.
                    if (String.Compare(s.SNS, SNS, true) == 0) 
					{
						//	This would also be a good place to set the primary, because the network board will be active now.
						s.ResetDeadCountdown();
						// A refresh updates the free space but leaves primary status, host and
						// port unchanged.
						s.CurrentFreeDiskSpace = ulCombined;
						log.Trace( "ResetDeadCount OK" );
						bExists = true;
						break;
					}
				}

				// bExists is reused here to mean that the filters accept the new server.
				if(!bExists)
				{
					if( m_ServerFilters.Count == 0 )
					{
						bExists = true;
					}
					else
					{
						bExists = false;
						for(int iCount=0;iCount!=m_ServerFilters.Count;iCount++)
						{
							// Filters are compared, ignoring case, with the friendly name field,
							// not with the host.
							if( String.Compare( m_ServerFilters[iCount].ToString(), szServerNetworkName, true ) == 0 )
							{
								bExists = true;
								break;
							}
						}
					}

                    if( bExists )
					{
						// The forced flag travels with the entry; when it is true, CountdownPulse
						// never culls the server.
						AliveDDSServer adds = new AliveDDSServer( szHost, port, bForced, m_iSlowConnectionThresholdMs, _wanConnectionThresholdMs, szServerNetworkName, SNS );

						// Primary status is assigned only on first sight and only while no entry
						// is primary, so through this path at most one entry is marked primary.
						if( !HaveActivePrimaryServer() )
						{
							log.Log( LBLogger.Level.Typical, "No active primary server - checking broadcast DDS Server status for '" + szServerNetworkName + "'..." );
							adds.ActivePrimaryServer = m_PrimaryServers.IsPrimaryServer( szServerNetworkName );
							log.Log( LBLogger.Level.Typical, "Status for '" + szServerNetworkName + "' is " + adds.ActivePrimaryServer.ToString() );
						}

						adds.CurrentFreeDiskSpace = ulCombined;
						// TempWriteServerList takes the same lock again, which works because the
						// lock is re-entrant for the thread already holding it.
						aliveDDSServerArray.Add( adds );

						log.Log( LBLogger.Level.Typical, "Added DDSServer: " + szHost + " [" + szServerNetworkName + "]" + " - Primary=" + adds.ActivePrimaryServer );
						TempWriteServerList();

                        // Now work out ping-ness.  This is used to calculate what kind of speed link it is.
                        int iWaitUntilNextTime = 5000;  //  To ensure things really do start nicely.
                        // Random.Next(30000) returns 0 to 29999 and draws below 5000 are repeated,
                        // so the ping round starts 5 to 30 s after the server is added. Every
                        // addition re-arms the single ping timer, so a burst of new servers pushes
                        // the start back.
                        do
                        {
                            iWaitUntilNextTime = randomNumbers.Next(30000); // Up to 30 seconds.
                        }
                        while (iWaitUntilNextTime < 5000);                  // But not less than 5

                        // Makes up to five attempts to re-arm the ping timer, 2 s apart after a
                        // failure.
                        int iCategoryChecker = 5;
                        while (iCategoryChecker-- > 0)
                        {
                            try
                            {
                                if (_timer_ping != null)
                                {
                                    _timer_ping.Change(iWaitUntilNextTime, 1000);
                                }
                                break;
                            }
                            catch (Exception e)
                            {
                                log.LogException(e);
                                Thread.Sleep(2000);
                            }
                        }
                        if (iCategoryChecker == 0)
                        {
                            log.Log("Error: Failed to set ping timer.");
                        }
					}
				}
			}

            // Field 4 is "1" when the sender says it is primary. The event fires only when the
            // sender's host equals, ignoring case, the address of the entry already flagged
            // primary. The handler is copied to a local first, so an unsubscribe between the check
            // and the call cannot leave it null.
            if (arrayData[4] == "1")
            {
                String sz;
                if (GetPrimaryServer(out sz))
                {
                    if (String.Compare(szHost, sz, true) == 0)
                    {
                        // Then primary server changed!
                        RemotePolicyChangeEventHandler handler = _remoteChanged;
                        if (handler != null)
                        {
                            handler(this, new EventArgs());
                        }
                    }
                }
            }

            return;
		}

		/// <summary>
		/// Removes the first entry whose address equals szServer exactly, closing its socket and
		/// rewriting the list; unknown names are ignored.
		/// </summary>
		public void ProcessDDSServerShutdown( String szServer )
		{
			lock( aliveDDSServerArray.SyncRoot )
			{
				for( int i=0;i!=aliveDDSServerArray.Count;i++)
				{
					if( ((AliveDDSServer)aliveDDSServerArray[i]).IP == szServer )
					{
						AliveDDSServer ads = (AliveDDSServer)aliveDDSServerArray[i];
						ads.CloseSocket();

						aliveDDSServerArray.RemoveAt(i);
						TempWriteServerList();
						return;
					}
				}
			}
		}

		/// <summary>
		/// Serializes every entry as "ADDRESS:PORT;Ping=MIN;friendly;sns;", with "Primary" appended
		/// for the primary; LoadServersFromDDSServerListINI reads this format back. Entries are
		/// gathered under the lock and written after it is released. Ping shows 65535 until a timed
		/// ping succeeds.
		/// </summary>
		public void TempWriteServerList()
		{
			DDSServerList serverlist = new DDSServerList();
		
			ArrayList arrayServers = new ArrayList();
		
			lock( aliveDDSServerArray.SyncRoot )
			{
				for( int i=0;i!=aliveDDSServerArray.Count;i++)
				{
					AliveDDSServer ads = (AliveDDSServer)aliveDDSServerArray[i];

                    String s = ads.IP + ':' + ads.Port + ";Ping=" + ads.PingRate + ";" + ads.FriendlyName + ";" + ads.SNS + ";";
					if( ads.ActivePrimaryServer )
					{
						s += "Primary";
					}

					arrayServers.Add( s );
				}
			}

			serverlist.WriteServerList( arrayServers );
		}

		/// <summary>
		/// Picks a random server address not in excludedIPs and adds it to that list, so repeated
		/// calls walk through different servers. It makes Count random draws with replacement; for
		/// example, with four servers and three excluded, each draw has a one-in-four chance of a
		/// hit.
		/// </summary>
		public bool GetDDSServerIP( ref ArrayList excludedIPs, ref String szIP )
		{
			bool bFound = false;

			lock( aliveDDSServerArray.SyncRoot )
			{
				int iRandomIndex = 0;
				int i;
				for( i=0; i!=aliveDDSServerArray.Count; i++ )
				{
					iRandomIndex = randomNumbers.Next( aliveDDSServerArray.Count );
					bool bAlreadyGot = false;

					String TestIP = ((AliveDDSServer)aliveDDSServerArray[iRandomIndex]).IP;

					int iSubCount;
					for( iSubCount=0; iSubCount!=excludedIPs.Count; iSubCount++ )
					{
						if( ((String)excludedIPs[iSubCount]) == TestIP )
						{
							bAlreadyGot = true;
							break;
						}
					}

					if( !bAlreadyGot )
					{
						szIP = TestIP;
						// Adding the pick to the caller's list is what keeps the next call from
						// returning it again.
						excludedIPs.Add( TestIP );
						bFound = true;
						break;
					}
				}
			}
			
			return bFound;
		}

        /// <summary>
        /// Works like GetDDSServerIP, but a candidate must also pass CheckConnected; a disconnected
        /// server is not added to excludedIPs and may be drawn again. On success the stream is lent
        /// with a reference that the caller must give back through ReleaseSocket.
        /// </summary>
        public bool GetDDSServerSocket(ref ArrayList excludedIPs, ref String szIP, ref NetStream netStream)
        {
            bool bFound = false;

            lock (aliveDDSServerArray.SyncRoot)
            {
                int iRandomIndex = 0;
                int i;
                for (i = 0; i != aliveDDSServerArray.Count; i++)
                {
                    iRandomIndex = randomNumbers.Next(aliveDDSServerArray.Count);
                    bool bAlreadyGot = false;

                    String szTestIP = ((AliveDDSServer)aliveDDSServerArray[iRandomIndex]).IP;

                    int iSubCount;
                    for (iSubCount = 0; iSubCount != excludedIPs.Count; iSubCount++)
                    {
                        if (((String)excludedIPs[iSubCount]) == szTestIP)
                        {
                            bAlreadyGot = true;
                            break;
                        }
                    }

                    if (!bAlreadyGot)
                    {
                        AliveDDSServer ads = (AliveDDSServer)aliveDDSServerArray[iRandomIndex];
                        if (ads.CheckConnected())
                        {
                            szIP = szTestIP;
                            netStream = ads.netStream;
                            // The reference count keeps CountdownPulse from closing an idle
                            // socket, and it drops only in ReleaseSocket.
                            ads.RefSocket();
                            excludedIPs.Add(szTestIP);
                            bFound = true;
                            break;
                        }
                    }
                }
            }

            return bFound;
        }

        /// <summary>
        /// Finds the server by address, ignoring case. Returns false when the server is unknown or
        /// its stream cannot be connected.
        /// </summary>
        public bool GetDDSServerSocket(String szIP, ref NetStream netStream)
        {
            bool bFound = false;

			lock( aliveDDSServerArray.SyncRoot )
            {
                for( int i=0; i!=aliveDDSServerArray.Count; i++ )
                {

					AliveDDSServer ads = (AliveDDSServer)aliveDDSServerArray[i];

                    if (String.Compare( ads.IP, szIP, true ) == 0)
                    {
						if( !ads.CheckConnected() )
						{
							break;
						}
						
						netStream = ads.netStream;
						ads.RefSocket();

                        bFound = true;
                        break;
                    }
                }
            }

            return bFound;
        }


        /// <summary>
        /// An empty IP selects the primary server.
        /// </summary>
        public bool GetNamedOrPrimaryDDSServerSocket(ref string szIP, ref NetStream netStream)
        {
			// Only an exactly empty string selects the primary; null or whitespace is treated as a
			// name.
			if(szIP == "" )
			{
                return GetPrimaryDDSServerSocket(ref szIP, ref netStream);
			}
			else
			{
				return GetDDSServerSocket( szIP, ref netStream );
			}
		}

        /// <summary>
        /// Get primary DDS server network stream not on slow link (and skip any on slow link, returning an error).
        /// </summary>
        public bool GetPrimaryDDSServerSocketNoSlowLink(ref string szIP, ref NetStream netStream, ref bool bSpeedCalculated, ref LinkType linkType)
        {
            // Only the first flagged primary is considered. If its ping round is unfinished, its
            // link is slow or it cannot connect, the method returns false without trying other
            // servers. bSpeedCalculated ends up reflecting the last entry visited, which is that
            // primary when one exists.
            bool bFound = false;

            lock (aliveDDSServerArray.SyncRoot)
            {
                for (int i = 0; i != aliveDDSServerArray.Count; i++)
                {
                    AliveDDSServer ads = (AliveDDSServer)aliveDDSServerArray[i];
                    bSpeedCalculated = ads.SpeedCalculated;
                    if (ads.ActivePrimaryServer)
                    {
                        // For example, with the default thresholds, a primary whose fastest ping
                        // was 90 ms is graded Slow and refused here.
                        if (!ads.SpeedCalculated ||
                                ads.ConnectionLinkType == LinkType.Slow ||
                                !ads.CheckConnected())
                        {
                            break;
                        }

                        linkType = ads.ConnectionLinkType;
                        szIP = ads.IP;
                        netStream = ads.netStream;
                        ads.RefSocket();
                        bFound = true;
                        break;
                    }
                }
            }
            return bFound;
        }

		/// <summary>
		/// Lends the first flagged primary's stream whatever its link speed; returns false when no
		/// primary exists or it cannot connect.
		/// </summary>
		public bool GetPrimaryDDSServerSocket( ref string szIP, ref NetStream netStream )
		{
			bool bFound = false;

			lock( aliveDDSServerArray.SyncRoot )
			{
				for( int i=0; i!=aliveDDSServerArray.Count; i++ )
				{
					AliveDDSServer ads = (AliveDDSServer)aliveDDSServerArray[i];
					if( ads.ActivePrimaryServer )
					{
						if( !ads.CheckConnected() )
						{
							break;
						}

						szIP = ads.IP;
						netStream = ads.netStream;
						ads.RefSocket();
						bFound = true;
						break;
					}
				}
			}

			return bFound;
		}

        /// <summary>
        /// Get primary DDS server link speed status.
        /// </summary>
        public bool IsPrimaryServerSpeedSet(ref Boolean bCalculated, ref LinkType linkType, out bool isSSL)
        {
            // Reads the primary's ping state and SSL setting without lending a socket. It makes up
            // to ten attempts, 1 s apart, when reading throws.
            Boolean bFound = false;
            isSSL = false;

            int iAttempts = 0;
            while (iAttempts < 10)
            {
                try
                {
                    lock (aliveDDSServerArray.SyncRoot)
                    {
                        for (int i = 0; i != aliveDDSServerArray.Count; i++)
                        {
                            AliveDDSServer ads = (AliveDDSServer)aliveDDSServerArray[i];
                            if (ads.ActivePrimaryServer)
                            {
                                bFound = true;
                                bCalculated = ads.SpeedCalculated;
                                linkType = ads.ConnectionLinkType;
                                isSSL = ads.IsSSL;
                                break;
                            }
                        }
                    }
                    break;
                }
                catch( Exception e )
                {
                    LBLogger log = new LBLogger("DDSClientAliveServers");
                    log.LogException(e);
                    System.Threading.Thread.Sleep(1000);
                }
                finally
                {
                    iAttempts++;
                }
            }
            return bFound;
        }

		public bool GetNamedDDSServerSocket( String szServer, ref String szIP, ref NetStream netStream )
		{
			// The request is upper-cased and then compared case-sensitively with each entry's
			// address.
			szServer = szServer.ToUpper();
			bool bFound = false;

			lock( aliveDDSServerArray.SyncRoot )
			{
				for( int i=0; i!=aliveDDSServerArray.Count; i++ )
				{
					AliveDDSServer ads = (AliveDDSServer)aliveDDSServerArray[i];
					if( ads.IP == szServer )
					{
						if( !ads.CheckConnected() )
						{
							break;
						}
						
						szIP = ads.IP;
						netStream = ads.netStream;
						ads.RefSocket();
						bFound = true;
						break;
					}
				}
			}

			return bFound;
		}

		/// <summary>
		/// Iterates over entries by index: the caller starts at 0 and repeats until the method
		/// returns false. Each returned server also gets a socket reference.
		/// </summary>
		public bool GetNextServerIP( ref int iIndex, ref String szIP )
		{
			bool bReturn = false;
			lock( aliveDDSServerArray.SyncRoot )
			{
				if( aliveDDSServerArray.Count > iIndex )
				{
					szIP = ((AliveDDSServer)aliveDDSServerArray[iIndex]).IP;
					((AliveDDSServer)aliveDDSServerArray[iIndex]).RefSocket();
					iIndex ++;
					bReturn = true;
				}
			}

			return bReturn;
		}

        /// <summary>
        /// The alive servers' addresses, each as "address;friendly name" with includeFriendlyNames.
        /// False when no server is alive.
        /// </summary>
        public bool GetDDSServers(ref String[] servers, bool includeFriendlyNames)
        {
            // The array is rebuilt under the lock, so it is a snapshot.
            lock (aliveDDSServerArray.SyncRoot)
            {
                servers = new String[aliveDDSServerArray.Count];
                for (int i = 0; i != aliveDDSServerArray.Count; i++)
                {
                    AliveDDSServer server = (AliveDDSServer)aliveDDSServerArray[i];
                    servers[i] = includeFriendlyNames ? server.IP + ";" + server.FriendlyName : server.IP;
                }
            }
            return servers.Length > 0;
        }

		/// <summary>
		/// Iterates over connected servers by index. If the entry at iIndex cannot connect, the
		/// method returns false without advancing, so iteration ends at the first unreachable
		/// server. Each returned stream carries a reference that the caller must release.
		/// </summary>
		public bool GetNextServerSocket( ref int iIndex, ref String szIP, ref String friendlyName, ref NetStream netStream )
		{
			bool bReturn = false;
			lock( aliveDDSServerArray.SyncRoot )
			{
				if( aliveDDSServerArray.Count > iIndex )
				{
					AliveDDSServer ads = (AliveDDSServer)aliveDDSServerArray[iIndex];
					if( ads.CheckConnected() )
					{
						szIP = ads.IP;
                        friendlyName = ads.FriendlyName;
						netStream = ads.netStream;
						ads.RefSocket();
						iIndex ++;
						bReturn = true;
					}
				}
			}

			return bReturn;
		}

        /// <summary>
        /// Same as the four-argument overload, but the friendly name is discarded.
        /// </summary>
        public bool GetNextServerSocket( ref int iIndex, ref String szIP, ref NetStream netStream )
        {
			String szDummy = "";
            return GetNextServerSocket( ref iIndex, ref szIP, ref szDummy, ref netStream );
        }

		/// <summary>
		/// Releases without closing; the socket stays open until CountdownPulse finds it idle.
		/// </summary>
		public bool ReleaseSocket( NetStream netStream )
		{
			return ReleaseSocket( netStream, false );
		}

        /// <summary>
        /// Finds the entry that owns netStream by reference, drops one reference and, when asked,
        /// closes the stream at once. Streams not owned by any entry are ignored.
        /// </summary>
        public bool ReleaseSocket(NetStream netStream, bool bForceClose)
        {
            bool bResult = false;

            lock (aliveDDSServerArray.SyncRoot)
            {
                for (int i = 0; i != aliveDDSServerArray.Count; i++)
                {
                    AliveDDSServer s = (AliveDDSServer)aliveDDSServerArray[i];
                    if (s.netStream == netStream)
                    {
                        s.DeRefSocket();
                        if (bForceClose)
                        {
                            s.CloseSocket();
                        }
                        break;
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// Elects a primary only once every entry has finished its ping round. Among servers not on
        /// a slow link, the one reporting the most free disk space wins, and the first listed wins
        /// ties. The choice is saved to the client policy and added to the primary names, which
        /// stops the alive pulse from calling this again; if saving fails, the flag is removed and
        /// false is returned.
        /// </summary>
        public Boolean ChoosePrimaryServer()
        {
            bool bFound = false;
            lock( aliveDDSServerArray.SyncRoot )
            {
                try
                {
                    AliveDDSServer deciderServer = null;
                    // Starting from zero means a server reporting no free space is never chosen;
                    // with no servers, the method returns false.
                    UInt64 uiMostFreeSpace = 0;

                    for (int i = 0; i != aliveDDSServerArray.Count; i++)
                    {
                        AliveDDSServer ads = (AliveDDSServer)aliveDDSServerArray[i];
                        // Any server still measuring cancels the whole election until a later
                        // pulse.
                        if (!ads.SpeedCalculated)
                        {
                            deciderServer = null;
                            break;
                        }
                        // For example, with A reporting 500 on a LAN link, B reporting 800 on a
                        // slow link and C reporting 700 on a WAN link, B is skipped and C wins.
                        if (ads.CurrentFreeDiskSpace > uiMostFreeSpace && ads.ConnectionLinkType != LinkType.Slow)
                        {
                            // Servers on a slow link are never chosen.
                            uiMostFreeSpace = ads.CurrentFreeDiskSpace;
                            deciderServer = ads;
                        }
                    }

                    if (deciderServer != null)
                    {
                        Console.WriteLine("Chosen primary server: " + deciderServer.FriendlyName);

                        // The flag is set before the policy write so that TempWriteServerList
                        // below records this server as primary.
                        deciderServer.ActivePrimaryServer = true;

                        // Now we need to save out policy!
                        try
                        {
                            // The chosen friendly name is written as PrimaryServer, the same value
                            // that Start and LoadServersFromDDSServerListINI read back.
                            WelbeTix.ClientPolicyManager policy = new WelbeTix.ClientPolicyManager(false);
                            policy.Load();
                            policy.SetStringValue("PrimaryServer", deciderServer.FriendlyName);
                            policy.Save();
                            Console.WriteLine("Updated local policy OK: " + deciderServer.FriendlyName);

                            TempWriteServerList();

                            // Makes m_PrimaryServers.Count nonzero, which TimerEventProcessor
                            // checks before electing again.
                            m_PrimaryServers.AddServer(deciderServer.FriendlyName);
                            bFound = true;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Warning.  Failed to write new PrimaryServer to local client policy.");
                            Console.WriteLine("Local policy update FAILED.");
                            Console.WriteLine(e.Message);
                            // Clearing the flag keeps the in-memory state in line with the
                            // unchanged policy, so the next pulse tries again.
                            deciderServer.ActivePrimaryServer = false;
                        }
                    }
                }
                catch
                {
                }
            }
            return bFound;
        }

		

		private const int m_iLANBakServerVersionNumber = 9;
        /// <summary>
        /// The alive timer, which drives HandlePulse every 60 s.
        /// </summary>
        private System.Threading.Timer _timer;
        /// <summary>
        /// The ping timer, parked except while servers are being pinged.
        /// </summary>
        private System.Threading.Timer _timer_ping;

		private bool m_bFindPrimaryServer;
        /// <summary>
        /// Set once forced servers have been attempted; only Start resets it.
        /// </summary>
        private bool _loadedForcedServers;
        /// <summary>
        /// Set only after a successful WAN load.
        /// </summary>
        private bool _loadedWANServers;
        private String _CNS;
        private String _MachineName;
		/// <summary>
		/// Holds the server entries; its SyncRoot is the lock shared by most methods and both timer
		/// callbacks.
		/// </summary>
		private ArrayList aliveDDSServerArray = new ArrayList();
		private ArrayList m_ServerFilters = new ArrayList();
		/// <summary>
		/// Shared by the random server picks, the ping start delays and the WAN retry delays.
		/// </summary>
		private System.Random randomNumbers = new System.Random();

		/// <summary>
		/// Per-instance delegates pointing at the static callbacks; the instance itself is passed
		/// as the timer state.
		/// </summary>
		private System.Threading.TimerCallback timerDelegate = new System.Threading.TimerCallback( TimerEventProcessor );
        private System.Threading.TimerCallback timerDelegate_ping = new System.Threading.TimerCallback(TimerEventProcessor_Ping);

		/// <summary>
		/// Names of the servers allowed to be primary, taken from policy or added by
		/// ChoosePrimaryServer.
		/// </summary>
		private PrimaryServers m_PrimaryServers = new PrimaryServers();
        /// <summary>
        /// These defaults are replaced by policy values in Start; AliveDDSServer keeps its own
        /// defaults when these are zero or less.
        /// </summary>
        private int m_iSlowConnectionThresholdMs = 70;			//	SLOW!
        private int _wanConnectionThresholdMs = 5;     //  WAN / Local?

        private String m_szLanNetworkName = "";
        private String m_szWanNetworkName = "";

        #region IDDSClientAliveServers Members

        /// <summary>
        /// The raw ForcedServers registry value; an empty value means there are none.
        /// </summary>
        private String _forcedServers = "";
        private String _productKey = "";

        /// <summary>
        /// Subscribers are told when a broadcast from the current primary flags its sender as
        /// primary.
        /// </summary>
        private RemotePolicyChangeEventHandler _remoteChanged;
        public event RemotePolicyChangeEventHandler m_eventRemotePolicyChange
        {
            add
            {
                _remoteChanged += value;
            }
            remove
            {
                _remoteChanged -= value;
            }
        }

        #endregion

        #region Background loading of WAN/LAN servers

        /// <summary>
        /// Construction time; the forced-server delay is counted from here.
        /// </summary>
        DateTime _dateTimeSubsystemStart = DateTime.Now;
        /// <summary>
        /// In seconds. Both load delays can be overridden in the registry, and a zero loads at
        /// startup.
        /// </summary>
        double _SecondsToWaitBeforeLoadingForcedServers = 60;
        double _SecondsToWaitBeforeLoadingWANServers = 60;
        /// <summary>
        /// Base for the random retry delay after a failed WAN load: 1x to 2x when authorized, and
        /// 1x to 5x when refused on a new install.
        /// </summary>
        double _SecondsToWaitBeforeReLoadingWANServers = 120;
        /// <summary>
        /// Bounds of 30 minutes and 6 hours for retries after a refusal on an older install.
        /// </summary>
        int _minSecondsWANServerLoadTimeOnNotAuthorized = 30 * 60;
        int _maxSecondsWANServerLoadTimeOnNotAuthorized = 360 * 60;
        /// <summary>
        /// Used when the registry gives no WANServerLoadDelay, putting the first fetch 60 s after
        /// construction.
        /// </summary>
        DateTime _dateTimeNextWANServerLoadTime = DateTime.Now.AddSeconds(60);
        DateTime _dateFirstInitialized = DateTime.Now;

        #endregion

        /// <summary>
        /// Per-server state: the network stream lent to callers, a reference count, the dead and
        /// inactivity countdowns driven by the alive pulse, and a ping round that sets the link
        /// type.
        /// </summary>
        private class AliveDDSServer
        {
            /// <summary>
            /// Alive pulses left before the server is culled; each broadcast resets it.
            /// </summary>
            protected int _iDeadCountdown;
            private bool m_bForcedServer;
            private NetStream _netStream;
            /// <summary>
            /// References held by callers of the Get...Socket methods; while it is nonzero, the
            /// inactivity countdown does not run.
            /// </summary>
            private int m_iSocketRefCount;
            private bool m_bPrimaryServer;
            private UInt64 m_ulCurrentFreeDiskSpace;

            /// <summary>
            /// Configurable default delays.
            /// </summary>
            private int m_iServerAliveTimeout = 3;
            /// <summary>
            /// Alive pulses without use left before an idle socket is closed; CheckConnected
            /// refills it from m_iInactivityTimeout.
            /// </summary>
            public int m_iInactivityCount = 2;        // Reset on active use
            private int m_iInactivityTimeout = 2;	   //  Reset here.
            /// <summary>
            /// Number of timed pings; one extra untimed pulse comes before them.
            /// </summary>
            private const int iPingsInTotal = 10;
            private bool _useSSL = true;

            /// <summary>
            /// Ping counts.  Arbitrary 10 pings, not worth more overhead, but a few pings required to set successfully.
            /// </summary>
            private int m_iCurrentPingCountdown = iPingsInTotal + 1;
            /// <summary>
            /// Sum of the timed pings; only the minimum feeds the link type.
            /// </summary>
            private int m_iCurrentPingTotalMs = 0;
            /// <summary>
            /// The fastest timed ping. It stays 65535 until one succeeds, returns to 65535 after a
            /// failure that finds it above 20 ms, and is read as WAN.
            /// </summary>
            private int m_iMinPingMs = 65535;
            /// <summary>
            /// Passed negated to the log call, so that argument is true only for the first failed
            /// timed ping.
            /// </summary>
            private bool m_bLoggedPingErrorToNet = false;

            private Random randomNumbers = new Random();
            private int _slowLinkThresholdMs = 70;
            private int _wanLinkThresholdMs = 5;
            private String _friendlyName = "";
            private Guid _SNS = new Guid();

            /// <summary>
            /// Reads the registry first because that creates the stream the IP and Port setters
            /// write to. A port of 0 or less keeps the stream's own port, and thresholds of 0 or
            /// less keep the 70 and 5 ms defaults. An SNS that is not a GUID throws.
            /// </summary>
            public AliveDDSServer(String szIP, int port, Boolean bForcedServer, int slowLinkThreshold, int wanLinkThreshold, String friendlyName, String SNS)
            {
                InitFromRegistry();
                IP = szIP; // Format is IP:[Port]
                if (port > 0)
                {
                    Port = port;
                }
                if (slowLinkThreshold > 0)
                {
                    _slowLinkThresholdMs = slowLinkThreshold;
                }
                if (wanLinkThreshold > 0)
                {
                    _wanLinkThresholdMs = wanLinkThreshold;
                }
                _iDeadCountdown = m_iServerAliveTimeout;
                m_bForcedServer = bForcedServer;
                _friendlyName = friendlyName;
                _SNS = new Guid( SNS );
            }

            /// <summary>
            /// Reads both timeouts and the SSL switch from the client key. Each timeout has a floor
            /// of 2 pulses, and SSL is on unless UseSSL says otherwise.
            /// </summary>
            private void InitFromRegistry()
            {
                LBLogger log = new LBLogger("DDSClientAliveServers");
                RegistryKey key = null;
                try
                {
                    string szKey = @"Software\TelroLin Software\ObnoTra\ObnoTra Client\";
                    Boolean bkeyWritable = false;
                    key = Registry.LocalMachine.OpenSubKey(szKey, bkeyWritable);

                    Object oRead = key.GetValue("ServerAliveTimeout");
                    if (oRead != null)
                    {
                        m_iServerAliveTimeout = Convert.ToInt32(oRead);
                        // With a floor of 2, a server survives at least one missed alive pulse: 2,
                        // then 1, then culled at 0.
                        if (m_iServerAliveTimeout < 2)
                        {
                            m_iServerAliveTimeout = 2;
                        }
                    }

                    oRead = key.GetValue("ClientPortInactivityTimeout");
                    if (oRead != null)
                    {
                        m_iInactivityTimeout = Convert.ToInt32(oRead);
                        if (m_iInactivityTimeout < 2)
                        {
                            m_iInactivityTimeout = 2;
                        }
                    }

                    oRead = key.GetValue("UseSSL");
                    if (oRead != null)
                    {
                        _useSSL = Convert.ToBoolean(oRead);
                    }
                    if (_useSSL)
                    {
                        log.Log("Using SSL.");
                        _netStream = new SecureNetStream();
                    }
                    else
                    {
                        log.Log("Using non-secure stream.");
                        _netStream = new NonSecureNetStream();
                    }
                }
                catch (Exception e)
                {
                    log.LogException(e);
                }
                finally
                {
                    if (key != null)
                    {
                        key.Close();
                    }
                }
            }

            #region Properties

            /// <summary>
            /// The address and port live on the stream, not in this object.
            /// </summary>
            public String IP
            {
                get
                {
                    return _netStream.IP;
                }
                set
                {
                    _netStream.IP = value;
                }

            }

            public int Port
            {
                get
                {
                    return _netStream.Port;
                }
                set
                {
                    _netStream.Port = value;
                }
            }

            /// <summary>
            /// Not necessarily friendly name.
            /// </summary>
            public String FriendlyName
            {
                get { return _friendlyName; }
                set { _friendlyName = value; }
            }

            /// <summary>
            /// Stored as a Guid, so the getter returns the lower-case hyphenated form whatever case
            /// was passed in.
            /// </summary>
            public String SNS
            {
                get
                {
                    return _SNS.ToString();
                }
                set
                {
                    _SNS = new Guid(value);
                }
            }


            public NetStream netStream
            {
                get { return _netStream; }
            }

            public bool ActivePrimaryServer
            {
                get { return m_bPrimaryServer; }
                set { m_bPrimaryServer = value; }
            }

            public UInt64 CurrentFreeDiskSpace
            {
                get { return m_ulCurrentFreeDiskSpace; }
                set { m_ulCurrentFreeDiskSpace = value; }
            }

            /// <summary>
            /// True after all 11 ping pulses: the untimed first one plus ten timed ones.
            /// </summary>
            public Boolean SpeedCalculated
            {
                get { return m_iCurrentPingCountdown == 0; }
            }

            public bool IsSSL
            {
                get
                {
                    return netStream.IsSSL;
                }
            }

            /// <summary>
            /// The fastest timed ping, not an average.
            /// </summary>
            public int PingRate
            {
                get
                {
                    return m_iMinPingMs;
                }
            }

            /// <summary>
            /// Grades the link from the fastest ping. With the default thresholds of 5 and 70, 3 ms
            /// is LAN, 30 ms is WAN and 90 ms is Slow. The no-success marker 65535 is graded WAN
            /// because that test comes first.
            /// </summary>
            public LinkType ConnectionLinkType
            {
                get
                {
                    if (!SpeedCalculated)
                    {
                        return LinkType.Unknown;
                    }
                    
                    if (m_iMinPingMs == 65535 || (m_iMinPingMs >= _wanLinkThresholdMs && m_iMinPingMs < _slowLinkThresholdMs))
                    {
                        return LinkType.WAN;
                    }
                    else if (m_iMinPingMs >= _slowLinkThresholdMs)
                    {
                        return LinkType.Slow;
                    }
                    else if (m_iMinPingMs < _wanLinkThresholdMs)
                    {
                        return LinkType.LAN;
                    }
                    return LinkType.Unknown;
                }
            }

            /// <summary>
            /// Runs the same WAN range test, but without the speed check or the 65535 case.
            /// </summary>
            public bool IsWANConnection
            {
                get
                {
                    return m_iMinPingMs >= _wanLinkThresholdMs && m_iMinPingMs < _slowLinkThresholdMs;
                }
            }
            #endregion

            public void ResetInactivityCount()
            {
                m_iInactivityCount = m_iInactivityTimeout;
            }

            /// <summary>
            /// Runs one alive pulse. It decrements the dead countdown and reports true when it
            /// reaches zero, except for forced servers, which are pinned at 2. When the server
            /// survives and no caller holds its socket, the inactivity count falls too, and the
            /// socket is closed when it reaches zero; CheckConnected refills it on the next use.
            /// </summary>
            public Boolean CountdownPulse()
            {
                bool bKillMe = ( --_iDeadCountdown ) == 0;
                
                if( m_bForcedServer )
                {
                    _iDeadCountdown = 2;	//	Forced servers never get to die.
                    bKillMe = false;
                }

                if( !bKillMe &&
                     m_iSocketRefCount == 0 )
                {
                    if( m_iInactivityCount > 0 )
                    {
                        m_iInactivityCount--;
                        // With the default of 2, an unreferenced socket is closed on the second
                        // pulse, about two minutes, after its last CheckConnected.
                        if( m_iInactivityCount == 0 )
                        {
                            CloseSocket();
                        }
                    }
                }
                return bKillMe;
            }


            /// <summary>
            /// Runs one ping-timer pulse: it returns false once the round is complete, otherwise it
            /// pings the address once and returns true. The first pulse only probes, so its time is
            /// not counted and its failure is not logged. Each later success can lower the minimum
            /// and adds to the total; a failure while the minimum is above 20 ms resets it to
            /// 65535.
            /// </summary>
            public Boolean PingPulse()
            {
                if (m_iCurrentPingCountdown == 0)
                {
                    Trace.WriteLine("Speed set for " + IP + " at " + m_iMinPingMs);
                    return false;
                }

                int iPingResult = -1;

                try
                {
                    iPingResult = Pinger.PingHost2(IP);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.Message + " - " + IP);
                }

                if (iPingResult != -1)
                {
                    // For example, if pings take 40, then 12, then 15 ms, the first is discarded
                    // and the minimum becomes 12.
                    if (m_iCurrentPingCountdown != iPingsInTotal + 1)
                    {
                        if (iPingResult < m_iMinPingMs)
                        {
                            m_iMinPingMs = iPingResult;
                        }
                        m_iCurrentPingTotalMs += iPingResult;
                    }
                    m_iCurrentPingCountdown--;
                }
                else
                {
                    if (m_iCurrentPingCountdown != iPingsInTotal + 1)       // Do not log the first one.  That's determining that we need to do the exercise to determine speed first.
                    {
                        // A failure after a ping of 20 ms or less keeps that minimum, so the
                        // server keeps its grade.
                        if (20 < m_iMinPingMs)
                        {
                            m_iMinPingMs = 65535;
                        }
                        LBLogger log = new LBLogger("DDSClientAliveServers");
                        log.Log( LBLogger.Level.Alert, "Ping failed.  Roaming link speed assumed.  If a LAN-based server, check server firewall settings to enable ICMP-0 (Ping).", !m_bLoggedPingErrorToNet );
                        m_bLoggedPingErrorToNet = true;
                    }
                    // Failed pings still count toward the round, so a host that never answers
                    // finishes with 65535 and is graded WAN.
                    m_iCurrentPingCountdown--;
                }

                return true;
            }

            public void ResetDeadCountdown()
            {
                _iDeadCountdown = m_iServerAliveTimeout;
            }


            /// <summary>
            /// A successful check counts as use and refills the inactivity count.
            /// </summary>
            public Boolean CheckConnected()
            {
                Boolean bOk = _netStream.CheckConnected();
                if( bOk )
                {
                    ResetInactivityCount();
                }
                return bOk;
            }


            public void CloseSocket()
            {
                _netStream.Close();
            }

            
            /// <summary>
            /// Must be paired with DeRefSocket, which is reached through ReleaseSocket.
            /// </summary>
            public void RefSocket()
            {
                m_iSocketRefCount++;
            }

            public void DeRefSocket()
            {
                m_iSocketRefCount--;
            }
        }

        /// <summary>
        /// A case-insensitive list of the server names allowed to be primary. It has its own lock,
        /// so Count can be read without the server-list lock.
        /// </summary>
        private class PrimaryServers
        {
            private ArrayList m_alServerNames = new ArrayList();

            public PrimaryServers()
            {
            }

            public PrimaryServers( string szServerSpec )
            {
                LoadServerList( szServerSpec );
            }


            public int Count
            {
                get
                {
                    int iCount = 0;
                    lock( m_alServerNames.SyncRoot )
                    {
                        iCount = m_alServerNames.Count;
                    }

                    return iCount;
                }
            }

            public void AddServer( string szServer )
            {
                lock( m_alServerNames.SyncRoot )
                {
                    m_alServerNames.Add( szServer );
                }
            }

            /// <summary>
            /// Replaces the list from a comma-separated spec, trimming names and dropping empty
            /// ones; for example, "SRV1, ,SRV2" gives SRV1 and SRV2. A null spec throws.
            /// </summary>
            public void LoadServerList( string szServerSpec )
            {
                lock( m_alServerNames.SyncRoot )
                {
                    m_alServerNames.Clear();

                    char[] delim = {','};
                    String[] arrayServers = szServerSpec.Split(delim);

                    foreach( string sz in arrayServers )
                    {
                        string szCleanup = sz.Trim();
                        if( szCleanup.Length > 0 )
                        {
                            m_alServerNames.Add( szCleanup );
                        }
                    }
                }
            }

            /// <summary>
            /// Matches the name, ignoring case.
            /// </summary>
            public bool IsPrimaryServer( string friendlyName )
            {
                lock( m_alServerNames.SyncRoot )
                {
                    foreach( string primaryServer in m_alServerNames )
                    {
                        if( String.Compare( primaryServer, friendlyName, true ) == 0 )
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            public void Clear()
            {
                lock( m_alServerNames.SyncRoot )
                {
                    m_alServerNames.Clear();
                }
            }
        }
    }
}
