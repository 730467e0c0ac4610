using System;
using System.Threading;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Reflection;

using Microsoft.Win32;

using Lanralin;
using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	[AceObjectImage( "Solvelin.Ace.UI.Resources.aceenvironment.png;Mzi" )]
	public class AceEnvironment
	{
		private AceEnvironment()
		{
			ExeAssemblyKind = AssemblyUsageKind.Ace;

			// The entry assembly is null when hosted from unmanaged code, leaving the application
			// name null.
			Assembly assembly = Assembly.GetEntryAssembly();

			if( assembly != null )
			{
				m_ApplicationName = assembly.GetName().Name;
			}
		}

		private string m_ApplicationName;	// executable name

		private Dictionary<String, Assembly> m_LoadedAssemblies;

		/// <summary>
		/// The load handler is attached before the scan so no assembly can load between them
		/// unseen; the scan holds the dictionary's lock, which the handler waits for, and runs
		/// once however many threads ask first. Keys are lowercase so lookups ignore case.
		/// </summary>
		private void InitAssemblyList()
		{
			using( TimedLock.Lock( this ) )
			{
				if( m_LoadedAssemblies != null )
				{
					return;
				}

				m_LoadedAssemblies = new Dictionary<String, Assembly>();
				AppDomain dom = AppDomain.CurrentDomain;

				using( TimedLock.Lock( m_LoadedAssemblies ) )
				{
					dom.AssemblyLoad += new AssemblyLoadEventHandler( HandleAssemblyLoaded );

					Assembly[] assemblies = dom.GetAssemblies();

					foreach( Assembly assembly in assemblies )
					{
						string assemblyName = assembly.GetName().Name.ToLower();

						if( !m_LoadedAssemblies.ContainsKey( assemblyName ) )
						{
							m_LoadedAssemblies.Add( assemblyName, assembly );
						}
					}
				}
			}
		}

		/// <summary>
		/// The lock is taken on the dictionary, the same object LoadedAssemblies locks on, so
		/// copies never see a half-done add.
		/// </summary>
		private void HandleAssemblyLoaded( object sender, AssemblyLoadEventArgs args )
		{
			// no need for using
			Monitor.Enter( m_LoadedAssemblies );

			string assemblyName = args.LoadedAssembly.GetName().Name.ToLower();

			if( !m_LoadedAssemblies.ContainsKey( assemblyName ) )
			{
				m_LoadedAssemblies.Add( assemblyName, args.LoadedAssembly );
			}

			Monitor.Exit( m_LoadedAssemblies );
		}

		/// <summary>
		/// Lookup ignores case; the name must not be null.
		/// </summary>
		public Assembly GetLoadedAssemblyByName( string name )
		{
			if( m_LoadedAssemblies == null )
			{
				InitAssemblyList();
			}

			string key = name.ToLower();

			using( TimedLock.Lock( m_LoadedAssemblies ) )
			{
				if( m_LoadedAssemblies.ContainsKey( key ) )
				{
					return m_LoadedAssemblies[key];
				}
			}

			return null;
		}

		/// <summary>
		/// is xp or higher
		/// </summary>
		public bool XpOrHigher
		{
			get
			{
				// xp is 5.1; and wind2003 is 5.2
				Version osVersion = Environment.OSVersion.Version;

				// vista etc is later than 5
				if( osVersion.Major > 5 )
				{
					return true;
				}
					// counting 95,98, nt40 etc as lower 
				else if( osVersion.Major < 5 )
				{
					return false;
				}

				// xp 5.1 >= 5.1
				return osVersion.Minor >= 1;
			}
		}

		/// <summary>
		/// read from the current user registry
		/// </summary>
		/// <param name="productName">the companyProduct they can share</param>
		/// <param name="regKey">ace app name</param>
		/// <returns></returns>
		public string GetFromRegistry( string productName, string regKey )
		{
			// every company has its reg key, and every reg key can own not only one product

			string appKey = RegistryAppKey;
			if( !String.IsNullOrEmpty( productName ) )
			{
				appKey = appKey + "\\" + productName;
			}

			string value = null;

			using( RegistryKey key = Registry.CurrentUser.OpenSubKey( appKey ) )
			{
				if( key == null )
				{
					// not retrieve
					return null;
				}

				// key can be null
				object regVal = key.GetValue( regKey );

				if( regVal != null )
				{
					value = regVal.ToString();
				}
			}
			return value;
		}

		/// <summary>
		/// save to registry
		/// </summary>
		/// <param name="productName">company product</param>
		/// <param name="regKey">app name</param>
		/// <param name="regVal">xmy data</param>
		public void SaveToRegistry( string productName, string regKey, object regVal )
		{
			// every company has its reg key, and every reg key can own not only one product

			string appKey = RegistryAppKey;

			if( !String.IsNullOrEmpty( productName ) )
			{
				appKey = appKey + "\\" + productName;
			}

			// The key is opened writable; when missing it is created along with any missing parent
			// keys.
			RegistryKey key = Registry.CurrentUser.OpenSubKey( appKey, true );

			if( key == null )
			{
				// try to create subKey
				key = Registry.CurrentUser.CreateSubKey( appKey );

				if( key == null )
				{
					Logger.WriteError( "Cannot write to registry {0}", appKey );
					return;
				}
			}

			// Values with an unsupported type make SetValue throw; the key is closed either way.
			try
			{
				key.SetValue( regKey, regVal );
			}
			finally
			{
				key.Close();
			}
		}

		private const string RegistryAppKey = @"SOFTWARE\Solvelin";

		public AssemblyUsageKind ExeAssemblyKind
		{
			get;
			set;
		}

		[GlobalizedDisplayName("LoadedAssemblies")]
		[GlobalizedCategory("Properties")]
		public ReadOnlyCollection<Assembly> LoadedAssemblies
		{
			get
			{
				if( m_LoadedAssemblies == null )
				{
					InitAssemblyList();
				}

				Monitor.Enter( m_LoadedAssemblies );

				Assembly[] assemblys = new Assembly[m_LoadedAssemblies.Count];
				m_LoadedAssemblies.Values.CopyTo( assemblys, 0 );

				var ret = new ReadOnlyCollection<Assembly>( assemblys );
				Monitor.Exit( m_LoadedAssemblies );

				return ret;
			}
		}

		/// <summary>
		/// Gets the AceEnvironment Object
		/// </summary>
		static public AceEnvironment Instance
		{
			get
			{
				if( m_AceEnvironment == null )
				{
					m_AceEnvironment = new AceEnvironment();
				}
				return m_AceEnvironment;
			}
		}

		// self instance
		protected static AceEnvironment m_AceEnvironment = null;
	}
}
