using Evmeto.RunbookStudio.Common.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Policy;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// Resolves type names to serializable type details, caching every result, including fallbacks,
    /// for the life of the process.
    /// </summary>
    public static class TypeInfoHelper
    {
        private static readonly ConcurrentDictionary<string, BasicTypeInfo> KnownTypes = new ConcurrentDictionary<string, BasicTypeInfo>();

        public static BasicTypeInfo GetTypeInformation(string typeName)
        {
            // Concurrent callers may both run the search for a new name; only one result is
            // stored.
            return KnownTypes.GetOrAdd(typeName, SafeTypeSearch);
        }

        private static AppDomain CreateChildDomain()
        {
            var current = AppDomain.CurrentDomain;
            
            var evidence = new Evidence(current.Evidence);
            var setup = current.SetupInformation;
            // A uniquely named child domain with the current evidence and setup, so assemblies
            // loaded there can be discarded by unloading it.
            return AppDomain.CreateDomain(Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture), evidence, setup);
        }

        /// <summary>
        /// Cheap in-process lookups run first; the child-domain search runs only when they find
        /// nothing.
        /// </summary>
        private static BasicTypeInfo SafeTypeSearch(string typeName)
        {
            //Don't explode if we can't type search for whatever reason.
            try
            {
                return SearchLoadedAssemblies(typeName) ?? SearchUnknownTypes(typeName);
            }
            catch (AppDomainUnloadedException)
            {
                // A domain unload during the search gives a name-only result instead of an
                // exception.
                return new BasicTypeInfo(typeName);
            }
        }

        private static BasicTypeInfo SearchLoadedAssemblies(string typeName)
        {
            //1. Look for whole assembly name in domain
            var type = Type.GetType(typeName, throwOnError: false);
            if (type != null)
                return new BasicTypeInfo(type);
            
            //2. Look for basic type (i.e. String):
            type = Type.GetType("System." + typeName, throwOnError: false);
            if (type != null)
                return new BasicTypeInfo(type);

            //3. See if it's one of my loaded types
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName, throwOnError: false);

                if (type != null)
                    return new BasicTypeInfo(type);
            }

            return null;
        }

        /// <summary>
        /// Assemblies loaded while searching stay in the child domain and leave with it in the
        /// finally block.
        /// </summary>
        private static BasicTypeInfo SearchUnknownTypes(string typeName)
        {
            #region Search assemblies not loaded in the current domain
            //Find the type using a re-motable MarshalByRefObject.
            //We'll create a new AppDomain, just in case there are assemblies with conflicting names.
            //AppDomains are unloaded after we are done with them.
            //Don't unload the current domain - that wouldn't be fun.

            //We do this last as it's the most expensive, since we can't cache the child domain (i.e. we have to re-create it 
            //whenever the client runbook is edited).

            var childDomain = CreateChildDomain();
            try
            {
                var type = typeof(TypeLocatorProxy);
                // The proxy is created inside the child domain and called through a remoting
                // proxy; only the serializable result crosses back.
                var locator = (TypeLocatorProxy)childDomain.CreateInstanceFromAndUnwrap(type.Assembly.CodeBase, 
                    type.FullName, 
                    false, 
                    BindingFlags.Default,
                    null, 
                    new object[] { typeName }, 
                    CultureInfo.InvariantCulture, 
                    Array.Empty<object>());

                return locator.GetTypeInformation();
            }
            finally
            {
                AppDomain.Unload(childDomain);
            }

            #endregion           
        }

        /// <summary>
        /// Runs inside the child domain; must stay MarshalByRefObject so calls cross the domain
        /// boundary instead of loading assemblies here.
        /// </summary>
        private sealed class TypeLocatorProxy : MarshalByRefObject
        {
            private readonly string _typeName;

            public TypeLocatorProxy(string typeName)
            {
                _typeName = typeName;
            }

            public BasicTypeInfo GetTypeInformation()
            {
                // Order: framework reference assemblies for System types, then an
                // assembly-qualified name, then a broad module scan; nothing found gives a
                // name-only result.
                var result = SearchReferenceAssemblies() ?? SearchUsingAssemblyQualifiedName() ?? SearchModules();

                if (result != null)
                    return new BasicTypeInfo(result);

                return new BasicTypeInfo(_typeName);
            }

            private static IEnumerable<string> ListPowerShellModulesPaths()
            {
                // PSModulePath is split on ';' with empty entries dropped and duplicates removed.
                var moduleDirs = Environment.GetEnvironmentVariable("PSModulePath")
                                            .Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                return moduleDirs.Distinct();
            }

            private static IEnumerable<string> ListSearchPatterns(string typeName)
            {
                //Try assemblies named after ever shorter namespace prefixes of the type name.
                //E.g. if we're searching for 'Microsoft.SqlServer.Management.Smo.Server':
                // Look for 'Microsoft.SqlServer.Management.Smo*.dll', then
                // 'Microsoft.SqlServer.Management*.dll', then
                // 'Microsoft.SqlServer*.dll' and finally
                // 'Microsoft*.dll'

                var items = typeName.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                                           .Select(x => x.Trim())
                                           .ToList();

                // Stops before zero, so the empty prefix is never tried; a name without dots
                // yields no patterns.
                for (int i = items.Count - 1; i != 0; i--)
                {
                    yield return string.Join(".", items.GetRange(0, i)) + "*.dll";
                }
            }

            private Type SearchModules()
            {
                var searchPatterns = ListSearchPatterns(_typeName).ToList();
                foreach (var searchPattern in searchPatterns)
                {
                    foreach (var moduleDir in ListPowerShellModulesPaths())
                    {
                        if (!Directory.Exists(moduleDir))
                            continue;

                        // Searches every module folder recursively for each pattern, so this can
                        // be slow on large module trees.
                        foreach (var assemblyPath in Directory.GetFiles(moduleDir, searchPattern, SearchOption.AllDirectories))
                        {
                            if (TryLoadAssembly(assemblyPath, out Assembly assembly))
                            {
                                var t = assembly.GetType(_typeName);

                                if (t != null)
                                    return t;
                            }
                        }
                    }
                }

                return null;
            }

            private Type SearchReferenceAssemblies()
            {
                //If we're looking for a System* type, check the reference assemblies for the type
                if (!_typeName.StartsWith("System.", StringComparison.OrdinalIgnoreCase))
                    return null;

                var programFilesDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                // Only the v4.6.2 reference assemblies folder is searched.
                var sdkDir = Path.Combine(programFilesDir, @"Reference Assemblies\Microsoft\Framework\.NETFramework\v4.6.2");
                if (!Directory.Exists(sdkDir))
                    return null;

                var searchPatterns = ListSearchPatterns(_typeName).ToList();
                foreach (var searchPattern in searchPatterns)
                {
                    foreach (var potentialMatch in Directory.GetFiles(sdkDir, searchPattern))
                    {
                        if (TryLoadAssembly(potentialMatch, out Assembly assembly))
                        {
                            var t = assembly.GetType(_typeName);

                            if (t != null)
                                return t;
                        }
                    }
                }

                return null;
            }

            private Type SearchUsingAssemblyQualifiedName()
            {
                // "Type, Assembly" is split into the type name and an assembly file name, e.g.
                // "Foo.Bar, Foo" looks for Foo.dll; a name with no comma is skipped.
                var items = _typeName.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (items.Length == 1) return null;

                var typeName = items[0].Trim();
                var assemblyFileName = items[1].Trim() + ".dll";

                //Search PowerShell module paths for an assembly file name that matches the expected file name.
                foreach (var moduleDir in ListPowerShellModulesPaths())
                {
                    if (!Directory.Exists(moduleDir))
                        continue;

                    // Only the first matching file in each module folder is tried.
                    var fileName = Directory.GetFiles(moduleDir, assemblyFileName, SearchOption.AllDirectories).FirstOrDefault();
                    
                    if (fileName != null && TryLoadAssembly(fileName, out Assembly assembly))
                    {
                        var t = assembly.GetType(typeName, throwOnError: false);
                        if (t != null) return t;
                    }
                }

                return null;

            }
            
            /// <summary>
            /// Only IO and bad image failures are turned into false; other load errors propagate to the caller.
            /// </summary>
            private static bool TryLoadAssembly(string filePath, out Assembly result)
            {
                result = null;

                if (string.IsNullOrEmpty(filePath))
                    return false;

                try
                {
                    result = Assembly.LoadFrom(filePath);
                    return true;
                }
                catch (IOException)
                {
                    //File is missing or invalid.
                    return false;
                }
                catch (BadImageFormatException)
                {
                    //File is not a loadable managed assembly.
                    return false;
                }

            }
        }
    }
}
