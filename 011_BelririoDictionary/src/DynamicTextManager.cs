/*
 * Looks up localized text by alias, first in a "DynamicTexts" resource set that sits beside a
 * caller's namespace and assembly, then in this library's own set. The static GetLCString methods
 * forward to one shared instance. The instance overloads that take a type, an object or nothing
 * all reduce to the assembly-and-namespace overload. A null result means no source had the alias.
 * The shared ResourceManager is built once and reused, while a caller's resources get a new
 * ResourceManager on each lookup.
 */
#region Using directives

using System;
using System.Reflection;
using System.Resources;

using Microsoft.Win32;
#endregion

namespace Belririo.Dictionary {
    public class DynamicTextManager {
        private static    DynamicTextManager
            m_oInstance;
        private ResourceManager
            m_oDynamicTexts =   null;

        /// <summary>
        /// Runs once before the first static call, so every GetLCString call uses the same instance
        /// and its ResourceManager.
        /// </summary>
        static DynamicTextManager() {
            m_oInstance =   null;

            if ( m_oInstance == null ) {
                m_oInstance =   new DynamicTextManager();
            }
        }

        private DynamicTextManager() {
            // The base name comes from this class's own namespace, giving
            // "Belririo.Dictionary.DynamicTexts" in this class's assembly.
            m_oDynamicTexts =   new ResourceManager(
                                this.GetType().Namespace + ".DynamicTexts",
                                this.GetType().Assembly);
        }

        public static string GetLCString(Type oType, string sAlias) {
            return( m_oInstance.GetString(oType, sAlias) );
        }

        public static string GetLCString(object oThis, string sAlias) {
            return( m_oInstance.GetString(oThis, sAlias) );
        }

        public static string GetLCString(
            Assembly    oAssembly,
            string      strDictionaryNamespace,
            string      sAlias) {
            return( m_oInstance.GetString(oAssembly, strDictionaryNamespace, sAlias) );
        }

        public static string GetLCString(string sAlias) {
            return( m_oInstance.GetString(sAlias) );
        }

        public string GetString(string sAlias) {
            return( GetString((Assembly) null, null, sAlias) );
        }

        public string GetString(Type oType, string sAlias) {
            // A null type leaves nothing to locate caller resources from, so only the shared texts
            // are searched.
            if ( oType == null ) {
                return( GetString((Assembly) null, null, sAlias) );
            }
            else {
                return( GetString(oType.Assembly, oType.Namespace, sAlias) );
            }
        }

        public string GetString(object oThis, string sAlias) {
            if ( oThis == null ) {
                return( GetString((Assembly) null, null, sAlias) );
            }
            else {
                return( GetString(oThis.GetType().Assembly,
                                  oThis.GetType().Namespace,
                                  sAlias) );
            }
        }

        /// <summary>
        /// Example: for a type in namespace N.X, the alias is first looked up in N.X.DynamicTexts
        /// of that type's assembly. If that gives null, it is looked up in
        /// Belririo.Dictionary.DynamicTexts. The first step runs only when both the assembly and
        /// the namespace are non-null.
        /// </summary>
        public string GetString(
            Assembly    oAssembly,
            string      strDictionaryNamespace,
            string      sAlias) {
            string
                sReturn;

            // A null or empty alias returns null before any resource is touched.
            if ( ( sAlias == null ) ||
                 ( sAlias.Length == 0 ) ) {
                return(null);
            }

            if ( ( oAssembly             != null ) &&
                 ( strDictionaryNamespace != null ) ) {
                if ( ( sReturn = FindStringInAssembly(oAssembly,
                                                      strDictionaryNamespace,
                                                      sAlias) ) != null ) {
                    return(sReturn);
                }
            }

            if ( ( sReturn = FindStringInAssembly(null,
                                                  null,
                                                  sAlias) ) != null ) {
                return(sReturn);
            }

            return(null);
        }

        protected string FindStringInAssembly(Assembly oAssembly,
                                              string   strDictionaryNamespace,
                                              string   sAlias) {
            // If either argument is null, this reads the shared set. Otherwise it reads the set
            // named after the given namespace in the given assembly.
            if ( ( oAssembly == null ) ||
                 ( strDictionaryNamespace == null ) ) {
                return( m_oDynamicTexts.GetString(sAlias) );
            }
            else {
                try {
                    return( new ResourceManager(
                                                strDictionaryNamespace +
                                                ".DynamicTexts",
                                                oAssembly).GetString(
                                                sAlias) );
                }
                catch ( Exception ) {
                    // Any exception here, such as the assembly having no such resource set, counts
                    // as not found, so GetString falls back to the shared texts.
                    return(null);
                }
            }
        }
    }
}
