/*
 * Runs a Steamworks-backed networking core in which CoreBase creates, ticks and tears down
 * optional feature modules (matchmaking, transport, invites, rankings, achievements, cloud save)
 * chosen by flags in an init settings object. Core is the singleton that brings up the Steam API
 * and then hands those flags to the base. A caller gets the instance from GetInstance and calls
 * Init once with a Core.InitSettings. It then calls Update regularly so Steam callbacks run and
 * each live module is ticked, and finally calls Shutdown and NotifyOnDestroy. Each module lives in
 * one private field that is non-null only while that module is initialised, and the getters hand
 * those fields out directly.
 */
using System;
using UnityEngine;
using Steamworks;

namespace Rugs.XNet
{
	public abstract class CoreBase
	{
		/// <summary>
		/// Identifies modules for InitModule, ShutdownModule and log output; kAll fans out to every
		/// module, and kCore appears here only as a log tag used by Core.
		/// </summary>
		public enum eModule
		{
			kAll = 0,
			kCore,
			kConnect,

			kMatchmaking,
			kTransport,

			kSocial_Invite,
			kSocial_Ranking,
			kSocial_Achievements,
			kCloud_Save
		}

		/// <summary>
		/// Flags read by Init and Shutdown to choose which modules to create and later tear down;
		/// each defaults to false, so a fresh settings object starts no module.
		/// </summary>
		public abstract class InitSettingsBase
		{
            public bool moduleMatchmaking = false;
            public bool moduleTransport = false;
            public bool moduleSocialInvite = false;
            public bool moduleSocialRanking = false;
            public string[] hiscoreBoardNames = null;
            public bool moduleSocialAchievement = false;
            public bool moduleCloudSave = false;

            protected InitSettingsBase()
			{
			}
		}

		/// <summary>
		/// Feature flags a platform reports; both default to false, and Core.GetInstance sets both
		/// to true.
		/// </summary>
		public class Capabilities
		{
			public bool trophies	= false;
			public bool stats		= false;
		}

		/// <summary>
		/// CoreBase never assigns this, so a subclass must set it, as Core.GetInstance does, or
		/// GetCapabilities returns null.
		/// </summary>
		protected Capabilities	capabilities;
		/// <summary>
		/// Stored by Init and read by Shutdown to decide which modules to stop; it stays null until
		/// Init runs, which Shutdown reports as kNotInit.
		/// </summary>
		private InitSettingsBase settings					= null;
		/// <summary>
		/// This field and the module fields below it are null until InitModule creates and
		/// successfully inits the module, and they return to null through ShutdownModule or when
		/// that module's Init fails.
		/// </summary>
		private Matchmaking.Matchmaking matchmaking			= null;
		private Transport.TransportMan transport			= null;
		private Social.Invite		socialInvite			= null;
		private Social.Ranking		socialRanking			= null;
		private Social.Achievement	socialAchievement		= null;
		private Cloud.Save			cloudSave				= null;

        // ============================================================================================================
        // ============================================================================================================
        // Abstract interface
        public abstract Result.eReturnCode IsInitialised();
		/// <summary>
		/// Hooks for the host's enable and destroy events; Core registers a Steam warning hook on
		/// enable and shuts the Steam API down on destroy.
		/// </summary>
		public abstract Result.eReturnCode NotifyOnEnable();
		public abstract Result.eReturnCode NotifyOnDestroy();

        // ============================================================================================================
        // ============================================================================================================
        // Pubic interface
        protected CoreBase()
		{
		}

		public Capabilities GetCapabilities()
		{
			return( capabilities );
		}

		/// <summary>
		/// Casts the stored base settings with as, so this returns null before Init or when Init
		/// was given a settings type other than Core.InitSettings.
		/// </summary>
		public Core.InitSettings GetInitSettings()
		{
			return( settings as Core.InitSettings );
		}

		/// <summary>
		/// Stores the settings, then initialises each enabled module in a fixed order (matchmaking,
		/// transport, invite, ranking, achievement, cloud save) and returns the first failing code
		/// at once. Modules started before that failure stay initialised and later flags are not
		/// examined. init must not be null, since its flags are read directly. A module that
		/// already exists gets kAlreadyInit from InitModule instead of being recreated.
		/// </summary>
		public virtual Result.eReturnCode Init(InitSettingsBase init)
		{
			settings = init;

			if( init.moduleMatchmaking )
			{
				Result.eReturnCode rc = InitModule( eModule.kMatchmaking );

				if( Result.IsFailure( rc ) )
				{
					return( rc );
				}
			}

			if( init.moduleTransport )
			{
                Result.eReturnCode rc = InitModule(eModule.kTransport);

				if( Result.IsFailure( rc ) )
				{
					return( rc );
				}

			}

			if( init.moduleSocialInvite )
			{
                Result.eReturnCode rc = InitModule(eModule.kSocial_Invite);

                if( Result.IsFailure( rc ) )
				{
					return( rc );
				}
			}
            if (init.moduleSocialRanking) {
                Result.eReturnCode rc = InitModule(eModule.kSocial_Ranking);

                if (Result.IsFailure(rc)) {
                    return (rc);
                }
            }

            if ( init.moduleSocialAchievement )
			{
                Result.eReturnCode rc = InitModule(eModule.kSocial_Achievements);

                if( Result.IsFailure( rc ) )
				{
					return( rc );
				}
			}

			if( init.moduleCloudSave )
			{
                Result.eReturnCode rc = InitModule(eModule.kCloud_Save);

                if (Result.IsFailure(rc))
				{
					return( rc );
				}
			}

			return( Result.eReturnCode.kOK );
		}

		/// <summary>
		/// Stops each module whose flag is set in the stored settings, in the same order Init
		/// started them. ShutdownModule results are ignored, so once Init has run this returns kOK
		/// even if a module failed to stop or was never created. settings is not cleared, so a
		/// second call also returns kOK while each ShutdownModule reports kNotInit.
		/// </summary>
		public virtual Result.eReturnCode Shutdown()
		{
			if( settings == null )
			{
				return( Result.eReturnCode.kNotInit );
			}

            if (settings.moduleMatchmaking)
            {
                ShutdownModule(eModule.kMatchmaking);
            }

            if (settings.moduleTransport)
            {
                ShutdownModule( eModule.kTransport );
            }

			if( settings.moduleSocialInvite )
			{
                ShutdownModule(eModule.kSocial_Invite);
            }

			if( settings.moduleSocialRanking )
			{
                ShutdownModule(eModule.kSocial_Ranking);
            }

			if( settings.moduleSocialAchievement )
			{
                ShutdownModule(eModule.kSocial_Achievements);
            }

			if(settings.moduleCloudSave)
			{
                ShutdownModule(eModule.kCloud_Save);
            }

			return( Result.eReturnCode.kOK );
		}

		/// <summary>
		/// Ticks every live module, skips null ones, and does not stop on failure. rcRet keeps the
		/// last failing code: if matchmaking and cloud save both fail, the cloud save code is
		/// returned. It stays kOK unless some module's code counts as a failure to
		/// Result.IsFailure.
		/// </summary>
		public virtual Result.eReturnCode Update()
		{
			Result.eReturnCode rc		= Result.eReturnCode.kOK;
			Result.eReturnCode rcRet	= Result.eReturnCode.kOK;


            if (matchmaking != null)
            {
                rc = matchmaking.Update();

                if (Result.IsFailure(rc))
                {
                    rcRet = rc;
                }
            }

            if (transport != null)
            {
                rc = transport.Update();

                if (Result.IsFailure(rc))
                {
                    rcRet = rc;
                }
            }

            if (socialInvite != null)
            {
                rc = socialInvite.Update();

                if (Result.IsFailure(rc))
                {
                    rcRet = rc;
                }
            }

            if (socialRanking != null)
            {
                rc = socialRanking.Update();

                if (Result.IsFailure(rc))
                {
                    rcRet = rc;
                }
            }

            if (socialAchievement != null)
            {
                rc = socialAchievement.Update();

                if (Result.IsFailure(rc))
                {
                    rcRet = rc;
                }
            }

            if( cloudSave != null )
			{
				rc = cloudSave.Update();

				if( Result.IsFailure( rc ) )
				{
					rcRet = rc;
				}
			}

			return( rcRet );
		}

		/// <summary>
		/// These getters return the live field, which is null when the module was not enabled,
		/// failed to init or has been shut down.
		/// </summary>
		public Matchmaking.Matchmaking GetMatchmaking()
		{
			return( matchmaking );
		}

		public Transport.TransportMan GetTransport()
		{
			return( transport );
		}

		public Social.Invite GetSocialInvite()
		{
			return( socialInvite );
		}

		public Social.Ranking GetSocialRanking()
		{
			return( socialRanking );
		}

		public Social.Achievement GetSocialAchievements()
		{
			return( socialAchievement );
		}

		public Cloud.Save GetCloudSave()
		{
			return( cloudSave );
		}

		/// <summary>
		/// Creates and inits one module only if its field is null and returns that module's Init
		/// code. On failure the field is cleared again so a later call can retry. A module that
		/// already exists yields kAlreadyInit, and any other enum value yields kBadParam.
		/// </summary>
		protected Result.eReturnCode InitModule(eModule module)
		{
			switch( module )
			{
				// Brings up every module in the same order as Init and stops at the first failure,
				// leaving earlier ones running; the log text names kAll, the value of module here,
				// not the submodule that failed.
				case eModule.kAll:
				{
					if( Result.IsFailure( InitModule( eModule.kMatchmaking ) ) )
					{
						Result.LogOutput( Result.eLogType.kError, "Failed to init " + module.ToString() + " module", eModule.kAll );
						return( Result.eReturnCode.kFail );
					}
					if( Result.IsFailure( InitModule( eModule.kTransport ) ) )
					{
						Result.LogOutput( Result.eLogType.kError, "Failed to init " + module.ToString() + " module", eModule.kAll );
						return( Result.eReturnCode.kFail );
					}
					if( Result.IsFailure( InitModule( eModule.kSocial_Invite ) ) )
					{
						Result.LogOutput( Result.eLogType.kError, "Failed to init " + module.ToString() + " module", eModule.kAll );
						return( Result.eReturnCode.kFail );
					}
					if( Result.IsFailure( InitModule( eModule.kSocial_Ranking ) ) )
					{
						Result.LogOutput( Result.eLogType.kError, "Failed to init " + module.ToString() + " module", eModule.kAll );
						return( Result.eReturnCode.kFail );
					}
					if( Result.IsFailure( InitModule( eModule.kSocial_Achievements ) ) )
					{
						Result.LogOutput( Result.eLogType.kError, "Failed to init " + module.ToString() + " module", eModule.kAll );
						return( Result.eReturnCode.kFail );
					}
					if( Result.IsFailure( InitModule( eModule.kCloud_Save ) ) )
					{
						Result.LogOutput( Result.eLogType.kError, "Failed to init " + module.ToString() + " module", eModule.kAll );
						return( Result.eReturnCode.kFail );
					}
					return( Result.eReturnCode.kOK );
				}
				case eModule.kMatchmaking:
                    // The field is assigned before Init runs, so GetMatchmaking already returns
                    // the new object while its own Init is executing; the other module cases
                    // follow the same pattern.
                    if (matchmaking == null)
                    {
                        matchmaking = new Matchmaking.Matchmaking();
                        Result.eReturnCode rc = matchmaking.Init();

                        if (Result.IsFailure(rc))
                        {
                            matchmaking = null;
                        }
                        return rc;
                    }
					return( Result.eReturnCode.kAlreadyInit  );
				case eModule.kTransport:
                    if(transport == null )
                    {
                        transport = new Transport.TransportMan();
                        Result.eReturnCode rc = transport.Init();

                        if (Result.IsFailure(rc))
                        {
                            transport = null;
                        }
                        return rc;
                    }
					return( Result.eReturnCode.kAlreadyInit  );
				case eModule.kSocial_Invite:
                    if(socialInvite == null )
                    {
                        socialInvite = new Social.Invite();
                        Result.eReturnCode rc = socialInvite.Init();

                        if (Result.IsFailure(rc))
                        {
                            socialInvite = null;
                        }
                        return rc;
                    }
					return( Result.eReturnCode.kAlreadyInit  );
				case eModule.kSocial_Ranking:
                    if(socialRanking == null )
                    {
                        socialRanking = new Social.Ranking();
                        Result.eReturnCode rc = socialRanking.Init();

                        if (Result.IsFailure(rc))
                        {
                            socialRanking = null;
                        }
                        return rc;
                    }
                    return (Result.eReturnCode.kAlreadyInit);
				case eModule.kSocial_Achievements:
                    if(socialAchievement == null )
                    {
                        socialAchievement = new Social.Achievement();
                        Result.eReturnCode rc = socialAchievement.Init();

                        if (Result.IsFailure(rc))
                        {
                            socialAchievement = null;
                        }
                        return rc;
                    }
					return( Result.eReturnCode.kAlreadyInit  );
				case eModule.kCloud_Save:
                    if(cloudSave == null )
                    {
                        cloudSave = new Cloud.Save();
                        Result.eReturnCode rc = cloudSave.Init();
                        if (Result.IsFailure(rc))
                        {
                            cloudSave = null;
                        }
                        return rc;
                    }
					return( Result.eReturnCode.kAlreadyInit );
				default:
					return( Result.eReturnCode.kBadParam );
			}
		}

		/// <summary>
		/// Stops one module and clears its field afterwards even when that module's Shutdown fails,
		/// so the returned code is the only record of the failure; a module that is not running
		/// yields kNotInit.
		/// </summary>
		protected Result.eReturnCode ShutdownModule(eModule module)
		{
			switch( module )
			{
				// Tries every module even after one fails, so a bad shutdown doesn't leave later
				// modules alive, and returns kFail if any step failed. Modules that were never
				// created return kNotInit, which makes this branch report kFail if
				// Result.IsFailure counts kNotInit as a failure.
				case eModule.kAll:
				{
					bool bError = false;

					if( Result.IsFailure( ShutdownModule( eModule.kMatchmaking ) ) )
					{
						Result.LogOutput( Result.eLogType.kError, "Failed to shutdown " + module.ToString() + " module", eModule.kAll );
						bError = true;
					}
					if( Result.IsFailure( ShutdownModule( eModule.kTransport ) ) )
					{
						Result.LogOutput( Result.eLogType.kError, "Failed to shutdown " + module.ToString() + " module", eModule.kAll );
						bError = true;
					}
					if( Result.IsFailure( ShutdownModule( eModule.kSocial_Invite ) ) )
					{
						Result.LogOutput( Result.eLogType.kError, "Failed to shutdown " + module.ToString() + " module", eModule.kAll );
						bError = true;
					}
					if( Result.IsFailure( ShutdownModule( eModule.kSocial_Ranking ) ) )
					{
						Result.LogOutput( Result.eLogType.kError, "Failed to shutdown " + module.ToString() + " module", eModule.kAll );
						bError = true;
					}
					if( Result.IsFailure( ShutdownModule( eModule.kSocial_Achievements ) ) )
					{
						Result.LogOutput( Result.eLogType.kError, "Failed to shutdown " + module.ToString() + " module", eModule.kAll );
						bError = true;
					}
					if( Result.IsFailure( ShutdownModule( eModule.kCloud_Save ) ) )
					{
						Result.LogOutput( Result.eLogType.kError, "Failed to shutdown " + module.ToString() + " module", eModule.kAll );
						bError = true;
					}

					if( bError )
					{
						return( Result.eReturnCode.kFail );
					}

					return( Result.eReturnCode.kOK );
				}
				case eModule.kMatchmaking:
                    if(matchmaking != null )
                    {
                        Result.eReturnCode rc = matchmaking.Shutdown();
                        matchmaking = null;
                        return rc;
                    }
                    return(Result.eReturnCode.kNotInit);
				case eModule.kTransport:
                    if(transport != null )
                    {
                        Result.eReturnCode rc = transport.Shutdown();
                        transport = null;
                        return rc;
                    }
					return( Result.eReturnCode.kNotInit  );
				case eModule.kSocial_Invite:
                    if(socialInvite != null )
                    {
                        Result.eReturnCode rc = socialInvite.Shutdown();
                        socialInvite = null;
                        return rc;
                    }
					return( Result.eReturnCode.kNotInit  );
				case eModule.kSocial_Ranking:
                    if(socialRanking != null )
                    {
                        Result.eReturnCode rc = socialRanking.Shutdown();
                        socialRanking = null;
                        return rc;
                    }
                    return (Result.eReturnCode.kNotInit);
				case eModule.kSocial_Achievements:
                    if(socialAchievement != null )
                    {
                        Result.eReturnCode rc = socialAchievement.Shutdown();
                        socialAchievement = null;
                        return rc;
                    }
                    return (Result.eReturnCode.kNotInit);
                case eModule.kCloud_Save:
                    if(cloudSave != null )
                    {
                        Result.eReturnCode rc = cloudSave.Shutdown();
                        cloudSave = null;
                        return rc;
                    }
                    return (Result.eReturnCode.kNotInit);
				default:
					return( Result.eReturnCode.kBadParam );
			}
		}
	}

    /// <summary>
    /// Steam-backed singleton core that verifies the Steamworks binaries, starts the Steam API,
    /// lets CoreBase bring up modules, and then checks the command line for a lobby to join.
    /// </summary>
    public sealed class Core : CoreBase
    {
        public class InitSettings : InitSettingsBase
        {
            /// <summary>
            /// Passed to RestartAppIfNecessary only when it differs from defaultAppId; a value
            /// equal to the default sends AppId_t.Invalid instead.
            /// </summary>
            public uint appId = 480;
            /// <summary>
            /// When true, Init skips the RestartAppIfNecessary step and goes straight to
            /// SteamAPI.Init.
            /// </summary>
            public bool bypassSteamCheck = false;
            public bool resetTrophiesAndStats = false;

            public InitSettings()
            {
            }
        }

        /// <summary>
        /// Hides CoreBase's private settings field: Core.Init fills this one with the cast
        /// settings, and base.Init separately stores the same object in CoreBase's copy.
        /// </summary>
        private InitSettings settings = null;
        private const uint defaultAppId = 480;
        /// <summary>
        /// Set only by Init, from SteamAPI.Init's result, and reported by IsInitialised; nothing
        /// here resets it.
        /// </summary>
        private bool initialized = false;
        private static Core instance = null;

        /// <summary>
        /// Holds the delegate handed to Steam's native warning hook so it stays referenced while
        /// Core lives; NotifyOnEnable also uses it as a once-only flag.
        /// </summary>
        private SteamAPIWarningMessageHook_t m_SteamAPIWarningMsgHook;

        // ============================================================================================================
        // ============================================================================================================
        // Public interface
        public Core()
        {
        }

        /// <summary>
        /// Creates the Core on the first call, with trophies and stats both on in its capabilities;
        /// later calls return that same object.
        /// </summary>
        public static Core GetInstance()
        {
            if (instance == null)
            {
                instance = new Core();
                instance.capabilities = new CoreBase.Capabilities()
                {
                    trophies = true,
                    stats = true
                };
            }

            return( instance );
        }

        /// <summary>
        /// Runs its steps in a fixed order and returns at the first one that fails: settings type,
        /// Steamworks struct packing, binary check, optional relaunch through Steam, SteamAPI.Init,
        /// then CoreBase module setup. Modules are therefore created only after the Steam API is
        /// up. After all steps succeed, the command line is scanned for a +connect_lobby value,
        /// which is forwarded as an invite when the invite module is running.
        /// </summary>
        public override Result.eReturnCode Init(InitSettingsBase init)
        {
            // as yields null for both a null argument and a settings object of another type, so
            // both cases are rejected with kBadParam.
            settings = init as InitSettings;

            if (settings == null)
            {
                Result.LogOutput(Result.eLogType.kError, "Initialise settings are null!", eModule.kCore);
                return (Result.eReturnCode.kBadParam);
            }

            // Check that the output structs have the expected binary layout for this platform
            if (!Packsize.Test())
            {
                Result.LogOutput(Result.eLogType.kError, "[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", eModule.kCore);
                return (Result.eReturnCode.kFail);
            }

            // Check that the DLL is the expected size, and both the .dll and .txt have the expected checksum (anti-cheat)
            if (!DllCheck.Test())
            {
                Result.LogOutput(Result.eLogType.kError, "[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", eModule.kCore);
                return (Result.eReturnCode.kFail);
            }

            if (!settings.bypassSteamCheck)
            {
                // If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the
                // Steam client and also launches this game again if the User owns it. This can act as an extra DRM layer in
                // addition to the Steam Stub.
                try
                {
                    // Example: appId 480 equals defaultAppId, so AppId_t.Invalid is passed, while
                    // appId 1234 is wrapped in an AppId_t. When the call returns true the
                    // application is asked to quit and Init reports kFail.
                    if (SteamAPI.RestartAppIfNecessary(settings.appId != defaultAppId ? new AppId_t(settings.appId) : AppId_t.Invalid))
                    {
                        Application.Quit();
                        return (Result.eReturnCode.kFail);
                    }
                }
                catch (System.DllNotFoundException e)
                {
                    // We catch this exception here, as it will be the first occurence of it.
                    Result.LogOutput(Result.eLogType.kError, "[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, eModule.kCore);
                    // The missing native library shows up here first, so the application quits
                    // instead of going on to SteamAPI.Init.
                    Application.Quit();
                    return (Result.eReturnCode.kFail);
                }
            }

            // Initializes the Steamworks API.
            // If this returns false then this indicates one of the following conditions:
            // [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
            // [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
            // [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
            // [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
            // [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
            // Valve's documentation for this is located here:
            // https://partner.steamgames.com/documentation/getting_started#appid
            initialized = SteamAPI.Init();
            if (!initialized)
            {
                Result.LogOutput(Result.eLogType.kError, "[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", eModule.kCore);
                Result.LogOutput(Result.eLogType.kError, "[Steamworks.NET] This error probably occurred because the Steam client is not running!", eModule.kCore);

                // Returns before base.Init, so no module is created; initialized stays false and
                // IsInitialised reports kFail.
                return (Result.eReturnCode.kFail);
            }

            // Hands the same settings object to CoreBase, which starts the flagged modules and
            // keeps the object for Shutdown.
            Result.eReturnCode rc = base.Init(init);

            if ( Result.IsFailure(rc) )
            {
                return (rc);
            }

            // Splits the process arguments using a space separator so the parsed commands can be
            // queried below.
            Utility.CmdLineParse.ParseCommandLine(System.Environment.GetCommandLineArgs(), ' ');

            if (Utility.CmdLineParse.GetNumCommands() > 1)
            {
                string	cmdValueStr = string.Empty;

                // The lobby value is used only when the invite module exists; it is parsed as a
                // 64-bit lobby ID and passed on as though an invite had been received.
                if (Utility.CmdLineParse.TryFindCmdValue("+connect_lobby", out cmdValueStr) && GetSocialInvite() != null)
                {
                    CSteamID roomID = new CSteamID(ulong.Parse(cmdValueStr));

                    GetSocialInvite().NotifyInviteReceived(new Social.InviteData()
                    {
                        steamLobbyID = roomID
                    });
                }
            }

            return (Result.eReturnCode.kOK);
        }

        /// <summary>
        /// Only stops modules; the Steam API itself is shut down separately in NotifyOnDestroy.
        /// </summary>
        public override Result.eReturnCode Shutdown()
        {
            return( base.Shutdown() );
        }

        /// <summary>
        /// Dispatches pending Steam callbacks first, then ticks the modules; the returned code
        /// comes from the modules alone.
        /// </summary>
        public override Result.eReturnCode Update()
        {
            SteamAPI.RunCallbacks();
            
            return( base.Update() );
        }

        public override Result.eReturnCode IsInitialised()
        {
            return ((initialized) ? Result.eReturnCode.kOK : Result.eReturnCode.kFail);
        }

        /// <summary>
        /// Registers the warning hook only once, because later calls find the field already set; it
        /// always returns kOK.
        /// </summary>
        public override Result.eReturnCode NotifyOnEnable()
        {
            if (m_SteamAPIWarningMsgHook == null)
            {
                m_SteamAPIWarningMsgHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
                SteamClient.SetWarningMessageHook(m_SteamAPIWarningMsgHook);
            }

            return( Result.eReturnCode.kOK );
        }

        /// <summary>
        /// Shuts down the Steam API without touching any module; module teardown happens only
        /// through Shutdown.
        /// </summary>
        public override Result.eReturnCode NotifyOnDestroy()
        {
            SteamAPI.Shutdown();
            
            return( Result.eReturnCode.kOK );
        }

        // ============================================================================================================
        // ============================================================================================================
        // Private interface

        void OnApplicationQuit()
        {
        }

        /// <summary>
        /// Forwards the Steam warning text to the log as a warning tagged kAll.
        /// </summary>
        private void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText)
        {
            Result.LogOutput( Result.eLogType.kWarning, pchDebugText.ToString(), eModule.kAll );
        }
    }
}
