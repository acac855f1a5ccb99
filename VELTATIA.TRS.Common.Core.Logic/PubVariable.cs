/*
 * Evaluates a publishing variable by reflection. A subclass marks its own evaluation methods with
 * PubVariableEvaluationMethod, and Eval invokes the first one whose parameter names and types all
 * match entries in a named-parameter table. Before choosing, Eval stores the values taken from the
 * regex match under "matchValues" when the definitions are a VariableDefinitionCollection, so
 * evaluation methods can declare a parameter of that name. Page-counter factories are injected by
 * Unity and resolved lazily, and every evaluation failure is logged and rethrown.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Common.Core.Interface;
using log4net;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using System.Security.Authentication;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using Unity;



namespace VELTATIA.TRS.Common.Core.Logic
{
    public abstract class PubVariable : IPubVariable
    {
        private IPageCounter _pageCounter;
        readonly ILog _pubVarLogger = LogManager.GetLogger(typeof(PubVariable));
        protected VariableDefinitionCollection _definitions = null;

        
        /// <summary>
        /// Unity property injection sets this factory; the property stays null if the container
        /// never resolves it.
        /// </summary>
        [Dependency]
        public Func<IPageCounter> GetPageCounter { get; set; }

        protected IPageCounter PageCounter
        {
            get
            {
                // Calls the factory once and caches its result; if the factory is unset or returns
                // null, the getter gives null and tries again on the next access.
                if (_pageCounter == null && GetPageCounter != null) _pageCounter = GetPageCounter();
                return _pageCounter;
            }
        }
        [Dependency]
        public Func<IPageCounterSingleton> GetPageCounterSingleton { get; set; }



        public abstract CollectionBase Definitions { get; }
        public abstract string Identifier { get; }
        public abstract string LongTitle { get; }
        public virtual bool IsExperimental => false;
        public virtual bool IsPageVariable => false;
        /// <summary>
        /// True only when Definitions is a VariableDefinitionCollection holding a NumberFormat
        /// definition; any other collection type gives false.
        /// </summary>
        public virtual bool IsNumberFormatVariable => (Definitions is VariableDefinitionCollection) && ((VariableDefinitionCollection)this.Definitions).Contains(VariableDefinitionType.NumberFormat);
        public virtual bool IsDocumentBookmarkVariable => true;
        public virtual bool IsVolumeNamingVariable => false;
        public virtual bool IsTabVariable => false;
        public virtual bool IsDmsVariable => true;
        public virtual bool IsCrossReferenceVariable => true;
        public virtual bool IsTableVariable => true;
        public virtual bool IsOutputPathVariable => false;
        public virtual bool IsAutoNumberingVariable => false;
        public virtual bool IsHybridVariable => true;
        public virtual string Eval(Match match, Hashtable namedParams)
        {
            PermissionSet reflectionSet = null;
            try
            {
               // Grants unrestricted reflection permission for the lookups and invocation below;
               // the finally block removes it from the set.
               reflectionSet = new PermissionSet(PermissionState.None);
               reflectionSet.AddPermission(new ReflectionPermission(PermissionState.Unrestricted));
                reflectionSet.Assert();

                VariableDefinitionCollection varDefs = Definitions as VariableDefinitionCollection;
                if (varDefs != null)
                {
                    // Hashtable.Add throws on a duplicate key, so an existing entry is overwritten
                    // instead. The caller's table is changed and keeps this entry after the call.
                    if (namedParams.ContainsKey("matchValues"))
                    {
                        namedParams["matchValues"] = varDefs.GetValuesFromMatch(match);
                    }
                    else
                        namedParams.Add("matchValues", varDefs.GetValuesFromMatch(match));
                }


                MethodInfo[] evalMethods = GetEvalMethods();
                MethodInfo evalMethod = GetMethodFromNamedParams(evalMethods, namedParams);

                // When no marked method fits the supplied parameters, the result is null rather
                // than an exception.
                if (evalMethod == null)
                    return null;
                else
                    return CallEvalMethodWithParameters(evalMethod, namedParams);


            }
            catch (InvalidOperationException opEx)
            {
                _pubVarLogger.Error("Variable evaluation has failed.  Make sure the user running this application has sufficient permissions to get assembly information", opEx);
                throw;
            }
            catch (ReflectionTypeLoadException rtlEx)
            {
                _pubVarLogger.Error("An exception occurred while loading the types of this module. Load Exception:", rtlEx);
                _pubVarLogger.Error("Loader Exception Info:");
                // Each loader exception stands for a type that failed to load; for
                // TypeLoadException the type name is logged as well.
                foreach (Exception loaderEx in rtlEx.LoaderExceptions)
                {
                    if (loaderEx is TypeLoadException)
                    {
                        _pubVarLogger.Error(string.Format("Loader Exception (Type Load Exception): Type {0}", ((TypeLoadException)loaderEx).TypeName), loaderEx);
                    }
                    else
                    {
                        _pubVarLogger.Error("Loader Exception:", loaderEx);
                    }
                }
                throw;
            }
            catch (Exception ex)
            {
                _pubVarLogger.Error("There was an error while evaluating the variables.", ex);
                throw;

            }
            finally
            {
                // Runs on success and on every rethrown failure.
                if (reflectionSet != null)
                    reflectionSet.RemovePermission(typeof(ReflectionPermission));
            }
        }

        /// <summary>
        /// Builds the arguments in declared parameter order by looking up each parameter name;
        /// selection guarantees every name is present. A null return value gives null, and anything
        /// else is converted with ToString.
        /// </summary>
        private string CallEvalMethodWithParameters(MethodInfo evalMethod, Hashtable namedParams)
        {
            ArrayList parameterValues = new ArrayList();

            foreach (ParameterInfo parameterInfo in evalMethod.GetParameters())
            {
                parameterValues.Add(namedParams[parameterInfo.Name]);
            }

            return evalMethod.Invoke(this, parameterValues.ToArray(typeof(Object)) as Object[])?.ToString();
        }

        /// <summary>
        /// The first fit wins, and extra table entries are ignored, so a method with no parameters
        /// always matches. For example, Eval(int count) with count = "3" is rejected because no
        /// conversion is done.
        /// </summary>
        private MethodInfo GetMethodFromNamedParams(MethodInfo[] evalMethods, Hashtable namedParams)
        {
            foreach (MethodInfo method in evalMethods)
            {
                bool matched = true;
                ParameterInfo[] parameters = method.GetParameters();

                foreach (ParameterInfo parameter in parameters)
                {
                    if (namedParams.ContainsKey(parameter.Name))
                    {
                        Object value = namedParams[parameter.Name];
                        // IsInstanceOfType is false for null, so a null entry rejects a method
                        // even for reference-type parameters.
                        if (!parameter.ParameterType.IsInstanceOfType(value))
                        {
                            matched = false;
                            break;
                        }
                    }
                    else
                    {
                        matched = false;
                        break;
                    }
                }

                if (matched)
                    return method;
            }

            return null;
        }
        private MethodInfo[] GetEvalMethods()
        {
            // DeclaredOnly limits the search to the runtime subclass itself; evaluation methods
            // declared on intermediate base classes are not found.
            Type classType = GetType();

            //Get all the methods in the class
            MethodInfo[] classMethods = classType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            ArrayList evalMethods = new ArrayList();

            foreach (MethodInfo methodInfo in classMethods)
            {
                // The inherit flag is false, so the attribute must sit on the method itself.
                object[] attributes = methodInfo.GetCustomAttributes(typeof(PubVariableEvaluationMethod), false);
                if (attributes.Length != 0)
                    evalMethods.Add(methodInfo);
            }

            return evalMethods.ToArray(typeof(MethodInfo)) as MethodInfo[];
        }

        /// <summary>
        /// String conversion of a variable yields its long title.
        /// </summary>
        public override string ToString()
        {
            return LongTitle;
        }

    }
}
