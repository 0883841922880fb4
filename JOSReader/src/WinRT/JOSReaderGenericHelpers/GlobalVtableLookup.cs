/*
 * Tells the C#/WinRT interop layer which COM interface vtables and WinRT runtime class names to
 * use when three managed types are passed to WinRT: ISewableSetting arrays, FileStream and
 * XmlElement. A module initializer registers two lookup functions with ComWrappersSupport. Both
 * functions identify a type by comparing type.ToString() against the same three names, so a type
 * added to one belongs in the other too.
 */
using ABI.System.Collections;
using ABI.System;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using WinRT;
using WinRT.Interop;

namespace WinRT.JOSReaderGenericHelpers
{
    using global::JOSReader;
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using global::System.Runtime.CompilerServices;
    using global::System.Runtime.InteropServices;
    using global::WinRT;

    internal static class GlobalVtableLookup
    {
        /// <summary>
        /// ModuleInitializer runs this once, before any other code in the module executes, so both
        /// lookups are registered before the first object is wrapped.
        /// </summary>
        [ModuleInitializer]
        internal static void InitializeGlobalVtableLookup()
        {
            // Register the LookupVtableEntries method which can be used instead of interface implementations to locate vtables for the ones we have already processed in this assembly.
            ComWrappersSupport.RegisterTypeComInterfaceEntriesLookup(LookupVtableEntries);
            ComWrappersSupport.RegisterTypeRuntimeClassNameLookup(LookupRuntimeClassName);
        }

        // This method would be used when the CCW for a managed object that implements the described interface is requested.
        private static global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] LookupVtableEntries(global::System.Type type)
        {
            // ToString gives the namespace-qualified name without the assembly; for example, an
            // ISewableSetting array yields "JOSReader.ISewableSetting[]". Matching is therefore an
            // exact, case-sensitive string comparison.
            var name = type.ToString();
            if (name == "JOSReader.ISewableSetting[]")
            {
                // The array is exposed through the non-generic IList and IEnumerable vtables, the
                // pair behind the bindable vector class name returned for the same type below.
                return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry
                    {
                        IID = global::ABI.System.Collections.IListMethods.IID,
                        Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr
                    },
                                    new ComWrappers.ComInterfaceEntry
                    {
                        IID = global::ABI.System.Collections.IEnumerableMethods.IID,
                        Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr
                    },
                };
            }
            else if (name == "System.IO.FileStream")
            {
                return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry
                    {
                        // A FileStream is offered only as IDisposable, which matches the IClosable
                        // name given for it below.
                        IID = global::ABI.System.IDisposableMethods.IID,
                        Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr
                    },
                };
            }
            else if (name == "System.Xml.XmlElement")
            {
                return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
                {
                    new ComWrappers.ComInterfaceEntry
                    {
                        // XmlElement enumerates its child nodes, so only the IEnumerable entry is
                        // listed for it.
                        IID = global::ABI.System.Collections.IEnumerableMethods.IID,
                        Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr
                    },
                };
            }
            // Null means this table has no entries for the type.
            return null;
        }
        
                // This method would be used when the CCW for a managed object that uses this interface is requested.
        private static string LookupRuntimeClassName(global::System.Type type)
        {
            // Uses the same string matching as LookupVtableEntries. Each name returned here
            // corresponds to the interface entries listed there for that type.
            var name = type.ToString();
            if (name == "JOSReader.ISewableSetting[]")
            {
                return "Microsoft.UI.Xaml.Interop.IBindableVector";
            }
            else if (name == "System.IO.FileStream")
            {
                return "Windows.Foundation.IClosable";
            }
            else if (name == "System.Xml.XmlElement")
            {
                return "Microsoft.UI.Xaml.Interop.IBindableIterable";
            }
            return null;
        }
    }
}
