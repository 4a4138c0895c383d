using System;
using System.IO;
using System.Reflection;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace DocsCloudSync.Tests
{
    static class BaseDirectory
    {
        /// <summary>
        /// The app appends file names to AppDomain.CurrentDomain.BaseDirectory, which ends with a
        /// separator on .NET Framework. Under Mono, xunit's AppDomain gets the test folder without
        /// one: add it before any of the app's classes reads it.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void EndWithSeparator()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            if (dir.EndsWith(Path.DirectorySeparatorChar.ToString())) return;
            PropertyInfo setup = typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance);
            ((AppDomainSetup)setup.GetValue(AppDomain.CurrentDomain)).ApplicationBase = dir + Path.DirectorySeparatorChar;
        }
    }
}
