/*
 * Loads one assembly by name and creates an IPackageReaderFactory from its types by reflection.
 * The two static methods differ only in the assembly name they pass to the private constructor.
 * The constructor loads the assembly straight away, so a missing assembly fails when the object is
 * created, not later. GetPackageReaderFactory asks FindByInterface for a matching type and then
 * instantiates it.
 */
using System;
using System.Reflection;

namespace Jalmemex.AdvancedPackageManager.PackageManagement
{
    public class PackageManagementAssembly
    {
        private Assembly assembly;

        private PackageManagementAssembly(string assemblyName)
        {
            assembly = System.Reflection.Assembly.Load(assemblyName);
        }

        public static PackageManagementAssembly GetPackageManagementAssemblyDefault()
        {
            return new PackageManagementAssembly("Jalmemex.AdvancedPackageManager.PackageManagement");
        }

        public static PackageManagementAssembly GetPackageManagementAssemblyUnity()
        {
            return new PackageManagementAssembly("Jalmemex.AdvancedPackageManager.PackageManagement.Unity");
        }

        public IPackageReaderFactory GetPackageReaderFactory()
        {
            // CreateInstance calls the public parameterless constructor that FindByInterface
            // required, so each call returns a new factory instance.
            return (IPackageReaderFactory)Activator.CreateInstance(FindByInterface(typeof(IPackageReaderFactory)));
        }
        
        private Type FindByInterface(Type interfaceType)
        {
            // The first concrete type assignable to the interface with a public parameterless
            // constructor is returned, in the order GetTypes gives them.
            foreach (Type type in assembly.GetTypes())
            {
                if (interfaceType.IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    return type;
                }
            }
            // The search never returns null; if no type qualifies, this exception is what callers
            // of GetPackageReaderFactory see.
            throw new ArgumentException("Type with interface '" + interfaceType.FullName + "' not found");
        }
    }
}
