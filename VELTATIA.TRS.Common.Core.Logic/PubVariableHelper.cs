using log4net;
using System;
using System.Collections;
using System.Configuration;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Common.Core.Interface;
using Unity;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
	/// <summary>
	/// Provites helper methods for pub variable retrieval.
	/// </summary>
	public class PubVariableHelper : IPubVariableHelper
	{
		
		#region Private Variables

		private readonly ILog _pubVarLogger = LogManager.GetLogger(typeof(PubVariable));
		/// <summary>
		/// Names the assembly searched for variable types. It is read once per instance and can be
		/// replaced through SetPubVariablePatternConfig.
		/// </summary>
		private string PubVariablePattern = ConfigurationManager.AppSettings["PubVariablePattern"];

		#endregion

        #region Public Methods and Properties

        [Dependency]
	    public Func<Common.Configuration.Interface.IConfig> GetConfigService { get; set; }

		[Dependency]
        public Func<IPubVariableEvaluator> GetPubVariableEvaluator { get; set; }

        [Dependency]
		public Func<Type, Object> CreateInstance { get; set; }

		private CollectionBase _allVariables { get; set; }
		/// <summary>
		/// Built on first access and then kept. It always includes experimental variables, whatever
		/// AllowExperimentalVariables returns. A later change to the assembly name does not rebuild
		/// it.
		/// </summary>
		public CollectionBase AllVariables { get => _allVariables ?? (_allVariables = GetAllVariables(true)); }

		#endregion

		#region Public Methods and Properties

		public bool AllowExperimentalVariables()
        {
			var config = GetConfigService().GetConfig("Preferences", "Allow Experimental Variables");
			try
			{
				// An empty setting gives false. Text that is not a boolean makes Convert throw,
				// which the catch also turns into false.
				return !string.IsNullOrEmpty(config.StringValue) && Convert.ToBoolean(config.StringValue);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Gets all the variables contained within the specified formatString
		/// </summary>
		/// <param name="formatString">The string possibly containing variables</param>
		/// <returns>A collection of those variables</returns>
		public CollectionBase GetAllVarsFromFormatString(string formatString)
		{
			var variables = new PubVariableCollection();
			var regex = new Regex(GetPubVariableEvaluator().FormatStringRegex);
			MatchCollection matches = regex.Matches(formatString);
			
			foreach( Match m in matches )
			{
				string identifier = GetIdentifierFromMatch( m );
				IPubVariable variable = ((PubVariableCollection)AllVariables).GetWithIdentifier( identifier );
				if (!variables.Contains(variable))
					variables.Add(variable);
			}

			return variables;
		}

		/// <summary>
		/// Gets the identifier from a match.  For use by PubVariable derived classes.  Matches (within PubVariable) should be generated from FormatStringRegex
		/// </summary>
		/// <param name="match">Match to get the identifier from.  This needs to be generated from FormatStringRegex to avoid exceptions.</param>
		/// <returns>Identifier referenced in the match.</returns>
		public string GetIdentifierFromMatch( Match match )
		{
			// Drops the first character of the match, then keeps letters up to the first
			// non-letter: "#SUB12" gives "SUB". An empty match value makes Remove throw.
			string identifier = match.Value.Remove( 0, 1 );
			string tempId = string.Empty;
			foreach( char c in identifier )
			{
				if( char.IsLetter( c ) )
					tempId += c.ToString();
				else break;
			}
			return tempId;
		}

		/// <summary>
		/// Retrieves all variables into a PubVariableCollection by reflecting over the PubVariable derived classes.
		/// </summary>
		/// <returns>A collection of PubVariable objects</returns>
		public CollectionBase GetAllVariables(bool includeExperimental)
		{
            PermissionSet set = null;
            try
			{
                // Retrieving type information is a priviledged operation for security.
                // We need to demand an assertion to bypass the requirement to have full trust.
                set = new PermissionSet( PermissionState.None );
                set.AddPermission( new ReflectionPermission( PermissionState.Unrestricted ) );
                set.Assert();

                PubVariableCollection collection = new PubVariableCollection();

				ArrayList types = new ArrayList();

				Type pubVarType = typeof( PubVariable );

				foreach( Type varType in Assembly.Load(PubVariablePattern).GetTypes() )
				{
					// Only direct subclasses of PubVariable are collected; classes deriving from
					// those subclasses are skipped.
					if( varType.BaseType == pubVarType )
					{
						types.Add( varType );
					}
				}

				foreach( Type type in types )
				{
					IPubVariable pubVar = CreateInstance( type ) as IPubVariable;
					// A variable is kept when it is not experimental or when experimental ones are
					// requested.
					if (!pubVar.IsExperimental | includeExperimental) collection.Add(pubVar);
				}

				return collection;
			}
			catch (InvalidOperationException ioEx)
			{
				_pubVarLogger.Error( "Variable retrieval has failed.  Make sure the user running this application has sufficient permissions to get assembly information", ioEx );
				// Every failure is logged and then rethrown unchanged, so callers still see the
				// original exception.
				throw;
			}
			catch (ReflectionTypeLoadException typeEx)
			{
				_pubVarLogger.Error( "An exception occurred while loading the types of this module. Load Exception:", typeEx );
				_pubVarLogger.Error( "Loader Exception Info:" );
				// Each loader exception is logged separately, because these carry the per-type
				// causes of the load failure.
				foreach( Exception exception in typeEx.LoaderExceptions )
				{
					if( exception is TypeLoadException )
						_pubVarLogger.Error( string.Format( "Loader Exception (Type Load Exception): Type {0}", ( exception as TypeLoadException ).TypeName ), exception );
					else
						_pubVarLogger.Error( "Loader Exception:", exception );
				}
				throw;
			}
			catch (Exception ex)
			{
				_pubVarLogger.Error( "There was an error while retrieving the variables.", ex );
				throw;
			}
            finally
            {
                if( set != null ) set.RemovePermission( typeof( ReflectionPermission ) );
            }
		}

		#region HACK
		/// <summary>
		/// Sets the name of the assembly that is searched for pub variable types.
		/// </summary>
		/// <param name="configValue"></param>
		public void SetPubVariablePatternConfig(string configValue)
		{
			PubVariablePattern = configValue;
		}
		#endregion
		#endregion
	}
}
