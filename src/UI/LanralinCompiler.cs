/*
 * Compiles C# source at run time through CodeDom into in-memory assemblies and caches each one
 * under a key built from the reference list and the source text. CompileAssembly checks the cache,
 * then calls DoCompile, then stores the new assembly. A failed compile returns null and leaves a
 * report in LastError with the time, the source and the error text. The cache is a static
 * dictionary shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;

using Lanralin;

namespace Solvelin.Ace.UI
{
	public class CompileErrorException : Exception
	{
		/// <summary>
		/// The message is the text CompilerError.ToString gives for the one error passed in.
		/// </summary>
		public CompileErrorException( CompilerError error )
			: base( error.ToString() )
		{
		}
	}

	/// <summary>
	/// Provides convenient methods to dynamically compile code at runtime and
	/// load the resulting assembly automatically
	/// </summary>
	public class LanralinCompiler
	{
		/// <summary>
		/// Set only on failure paths, so after a successful compile it still holds the report of
		/// the last failed one.
		/// </summary>
		public static string LastError
		{
			get;
			private set;
		}

		private static void UpdateLastError( string error, string fullSource )
		{
			StringBuilder sb = new StringBuilder();

			sb.Append( "Compile Time: " + DateTime.Now.ToLongTimeString() + "\r\n" );
			sb.Append( fullSource );
			sb.Append( "\r\n\r\n---------------------------------\r\n\r\n" );
			sb.Append( error );

			LastError = sb.ToString();
		}

		private LanralinCompiler()
		{
		}

		/// <summary>
		/// compile source to a compiler result
		/// </summary>
		/// <param name="result">result</param>
		/// <param name="fullSource">source</param>
		/// <param name="referencedAssemblies">reference assemblies</param>
		/// <returns>false when compiler fails</returns>
		private static bool DoCompile( out CompilerResults result
				, string fullSource
				, params string[] referencedAssemblies
				)
		{
			// Path.GetExtension gives ".cs", so the provider is whichever language is registered
			// for C# files.
			string language = CodeDomProvider.GetLanguageFromExtension( Path.GetExtension( "a.cs" ) );
			CodeDomProvider provider = CodeDomProvider.CreateProvider( language );

			CompilerParameters cp = new CompilerParameters();
			// The result is read back through CompiledAssembly rather than from a chosen output
			// path.
			cp.GenerateInMemory = true;

			foreach( string refedAsm in referencedAssemblies )
			{
				cp.ReferencedAssemblies.Add( refedAsm );
			}

			try
			{
				// compile it
				result = provider.CompileAssemblyFromSource( cp, fullSource );
				// Errors are read first: CompiledAssembly of a failed compile has nothing to load.
				if( result != null && result.Errors.HasErrors )
				{
					// have errors
					StringBuilder sb = new StringBuilder();

					// Two errors give "error [0]" and "error [1]" headers, each followed by its
					// text and a blank line.
					for( int i = 0; i < result.Errors.Count; i++ )
					{
						sb.Append( "error [" + i.ToString() + "]\r\n" + result.Errors[i].ToString() );
						sb.Append( "\r\n\r\n" );
					}
					UpdateLastError( sb.ToString(), fullSource );
					return false;
				}

				// Reached when no errors were reported but there is still no assembly to return.
				if( result == null || result.CompiledAssembly == null )
				{
					UpdateLastError( "Compile error. No error info", fullSource );
					return false;
				}
			}
			catch( Exception e )
			{
				Logger.WriteException( e );
				// The out parameter must be assigned on every path, so a thrown compile leaves it
				// null.
				result = null;
				UpdateLastError( e.ToString(), fullSource );
				return false;
			}

			return true;
		}

		/// <summary>
		/// Joins with ";" between entries only: {"a.dll", "b.dll"} gives "a.dll;b.dll" and an empty
		/// array gives "".
		/// </summary>
		public static string MergeToOneString( string[] array )
		{
			string merge = "";
			for( int i = 0; i < array.Length; ++i )
			{
				if( i != 0 )
				{
					merge += ";";
				}
				merge += array[i];
			}
			return merge;
		}

		/// <summary>
		/// compile source to assembly and cache it
		/// </summary>
		/// <param name="fullSource">source</param>
		/// <param name="referencedAssemblies">reference assemblies</param>
		/// <returns>null when compiler fails</returns>
		public static Assembly CompileAssembly( string fullSource
										, params string[] referencedAssemblies
										)
		{
			Assembly assembly;

			// from cache
			if( GetFromCache( out assembly, fullSource, referencedAssemblies ) )
			{
				return assembly;
			}

			// call compiler
			CompilerResults result;
			bool compiled = DoCompile( out result, fullSource, referencedAssemblies );

			if( !compiled )
			{
				return null;
			}

			// DoCompile returns true only after checking that result and its CompiledAssembly are
			// non-null.
			assembly = result.CompiledAssembly;

			// cache it
			AddToCache( fullSource, assembly, referencedAssemblies );

			return assembly;
		}

		// assembly cache, fullsource as key
		private static Dictionary<String, Assembly> m_AssemplyCache = new Dictionary<string, Assembly>();

		private static void AddToCache( string fullSource, Assembly assembly, params string[] referencedAssemblies )
		{
			if( assembly == null || String.IsNullOrEmpty( fullSource ) )
				return;

			string key = GetSourceKey( fullSource, referencedAssemblies );

			// The first assembly stored under a key is kept; a later one for the same key is
			// dropped.
			if( !m_AssemplyCache.ContainsKey( key ) )
			{
				m_AssemplyCache.Add( key, assembly );
			}
		}

		private static string GetSourceKey( string fullSource, params string[] referencedAssemblies )
		{
			// The key is the joined reference list, a line break, then the source, so the same
			// references in a different order give a different key and a fresh compile.
			string keyString = MergeToOneString( referencedAssemblies );
			keyString = keyString + "\r\n" + fullSource;
			return keyString;
		}

		private static bool GetFromCache( out Assembly assembly, string fullSource, params string[] referencedAssemblies )
		{
			if( String.IsNullOrEmpty( fullSource ) )
			{
				assembly = null;
				return false;
			}

			string key = GetSourceKey( fullSource, referencedAssemblies );

			return m_AssemplyCache.TryGetValue( key, out assembly );
		}

		/// <summary>
		/// Only empties the dictionary, so the next request for any source compiles it again.
		/// </summary>
		public static void ClearCompilerCache()
		{
			if( m_AssemplyCache != null )
			{
				m_AssemplyCache.Clear();
			}
		}
	}
}
