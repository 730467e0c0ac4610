using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Xml;

using Lanralin;

using Solvelin.Ace.Util;

namespace Solvelin.Ace
{
	/// <summary>
	/// Creates registered objects from their full type names through a cache of parameterless
	/// constructors, filled from every Ace assembly loaded in the domain.
	/// </summary>
	public static class AceObjectsCreator
	{
		private static Dictionary<String, ConstructorInfo> m_ConstructorMap;
		private static readonly object m_SyncObj = new object();

		/// <summary>
		/// Creates an instance of a specified typename
		/// </summary>
		/// <param name="fullTypeName">Full typename</param>
		/// <returns>The new object, or null if the typename is not registered</returns>
		public static IMziObject Create( string fullTypeName )
		{
			ConstructorInfo info = GetConstructorInfo( fullTypeName );
			if( info == null )
			{
				return null;
			}

			// create a new instance of this ace object
			return info.Invoke( Type.EmptyTypes ) as IMziObject;
		}

		public static MziDialog CreateDialog( string fullTypeName )
		{
			ConstructorInfo info = GetConstructorInfo( fullTypeName );
			if( info == null )
			{
				return null;
			}

			// create a new instance of this ace object
			return info.Invoke( Type.EmptyTypes ) as MziDialog;
		}

		/// <summary>
		/// Gets the runtime type of a specified typename
		/// </summary>
		/// <param name="fullTypeName">Full typename</param>
		/// <returns></returns>
		public static Type GetType( string fullTypeName )
		{
			ConstructorInfo info = GetConstructorInfo( fullTypeName );
			if( info != null )
			{
				return info.ReflectedType;
			}
			else
			{
				return null;
			}
		}


		/// <summary>
		/// Retrieves a value <see cref="ConstructorInfo"/> from the internal constructor cache 
		/// </summary>
		/// <param name="fullName"></param>
		/// <returns></returns>
		private static ConstructorInfo GetConstructorInfo( String fullName )
		{
			// Names may come XML-encoded, e.g. a character not valid in an XML name written as
			// "_xHHHH_", and are decoded before the lookup.
			string fullTypeName = XmlConvert.DecodeName( fullName );

			if( m_ConstructorMap == null )
			{
				BuildCache( false );
			}

			// do we have the value ?
			bool found = false;
			ConstructorInfo info = null;
			try
			{
				Monitor.Enter( m_SyncObj );
				found = m_ConstructorMap.TryGetValue( fullTypeName, out info );
			}
			finally
			{
				Monitor.Exit( m_SyncObj );
			}

			if( !found )
			{
				return null;
			}

			return info;
		}

		/// <summary>
		/// Extract objects constructors from an Assembly
		/// </summary>
		/// <param name="asm">Assembly to extract from</param>
		private static void ExtractAceObjects( Assembly asm )
		{
			// only check registered Mzi assemblies
			if( !Ace.AceAssembly.IsAceAssembly( asm ) )
			{
				return;
			}

			Logger.WriteVerbose( "Load types for assembly: {0}", asm.FullName );

			Type[] allTypes = null;
			try
			{
				allTypes = asm.GetTypes();
			}
			catch( ReflectionTypeLoadException ex )
			{
				// the types that did load are still registered
				allTypes = Array.FindAll( ex.Types, t => t != null );
			}
			catch( Exception ex )
			{
				Logger.WriteError( "Failed to load types from {0}. {1}", asm.FullName, ex.Message );
				return;
			}

			foreach( Type t in allTypes )
			{
				if( !t.IsClass )
				{
					continue;
				}
				if( t.IsAbstract )
				{
					continue;
				}

				// find all class with implemented IMziObject or inherited from MziDialog
				if( typeof( IMziObject ).IsAssignableFrom( t ) || typeof( MziDialog ).IsAssignableFrom( t ) )
				{
					// create new entry
					if( !m_ConstructorMap.ContainsKey( t.FullName ) )
					{
						// get constructorInfo
						ConstructorInfo constructorInfo = t.GetConstructor( BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
														null,
														Type.EmptyTypes,
														null );
						if( constructorInfo != null )
						{
							m_ConstructorMap.Add( t.FullName, constructorInfo );
						}
					}
				}
			}
		}

		/// <summary>
		/// builds the global constructor cache, once however many threads ask first
		/// Do not lock outside this function
		/// </summary>
		private static void BuildCache( bool force )
		{
			try
			{
				Monitor.Enter( m_SyncObj );
				if( m_ConstructorMap != null && !force )
				{
					return;
				}

				// Removed before adding so repeated builds never attach the handler twice.
				AppDomain.CurrentDomain.AssemblyLoad -= new AssemblyLoadEventHandler( OnAssemblyLoad );
				AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler( OnAssemblyLoad );

				m_ConstructorMap = new Dictionary<string, ConstructorInfo>();
				foreach( Assembly assy in AppDomain.CurrentDomain.GetAssemblies() )
				{
					ExtractAceObjects( assy );
				}
			}
			finally
			{
				Monitor.Exit( m_SyncObj );
			}
		}

		/// <summary>
		/// New assemblies are scanned under the lock that BuildCache and the lookups hold.
		/// </summary>
		static void OnAssemblyLoad( object sender, AssemblyLoadEventArgs args )
		{
			try
			{
				Monitor.Enter( m_SyncObj );
				ExtractAceObjects( args.LoadedAssembly );
			}
			finally
			{
				Monitor.Exit( m_SyncObj );
			}
		}
	}
}
