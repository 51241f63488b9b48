using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;

namespace ZentaTor.BriraTia.LogUtils
{
    /// <summary>
    /// Class responsible for registering log source with ZentaTor.UCPhone log. It can
    /// also register categories for the log source provided a resource (Win32 DLL, EXE)
    /// is specified (can be resolved - full pathes accepted). 
    /// </summary>
    [RunInstaller(true)]
    public class ApplicationLogInstaller : EventLogInstaller
    {
        /// <summary>
        /// Provides the names of the "tokens" needed for /resource and /source parameters
        /// </summary>
        const string resource_param = "Resource";
        const string source_param = "Source";


        /// <summary>
        /// A constructor. Not much to say about it.
        /// </summary>
        public ApplicationLogInstaller()
        {
        }

        /// <summary>
        /// Obtains the parameters and verifies them. Also if requireSource is false
        /// source parameter will be assigned the file name of the resource.
        /// </summary>
        /// <param name="requireResource">requires the /resource parameter if true;
        /// requires Source parameter if resource is not specified or empty and  
        /// requireSource == true</param>
        /// <param name="requireSource">see above</param>
        /// <param name="resource">the extracted resource string</param>
        /// <param name="source">the extracted source string</param>
        void ObtainAndVerifyParams(bool requireResource, bool requireSource,
            out string resource, out string source)
        {
            // Both outputs start empty rather than null, so callers can test them with
            // string.IsNullOrEmpty and never see an unassigned value.
            resource = "";
            source = "";
            if (this.Context.Parameters.ContainsKey(resource_param))
            {
                resource = this.Context.Parameters[resource_param];
                if (requireResource)
                    if (string.IsNullOrEmpty(resource))
                        throw new 
                            ZentaTorLogInstallerException(
                            resource_param + " parameter must be assigned!");
                // An empty resource value is accepted when it is not required; only a non-empty
                // value has to name an existing file.
                if (!string.IsNullOrEmpty(resource))
                    if (!File.Exists(resource))
                        throw new
                            ZentaTorLogInstallerException("Resource file '" + resource +
                            "' could not be found!");
            }
            else if (requireResource)
                throw new ZentaTorLogInstallerException("Could not find " +
                    resource_param + " parameter!");

            if (this.Context.Parameters.ContainsKey(source_param))
                source = this.Context.Parameters[source_param];
            // When no source is given, the lowercased file name of the resource stands in, e.g.
            // "C:\Bin\MyApp.exe.categories.dll" gives "myapp.exe.categories.dll".
            if (string.IsNullOrEmpty(source))
            {
                if (!string.IsNullOrEmpty(resource))
                    source = Path.GetFileName(resource).ToLower();
                else if (requireSource)
                    throw new ZentaTorLogInstallerException("Could not find source parameter!");
            }
        }

        /// <summary>
        /// Overriding EventLogInstaller.Install()
        /// </summary>
        /// <param name="stateSaver"></param>
        public override void Install(IDictionary stateSaver)
        {
            string resource, source;
            // Install needs a resource for the categories, but the source may fall back to the
            // resource file name.
            ObtainAndVerifyParams(true, false, out resource, out source);
            // check the category count of the specified resource...
            int category_count;
            try
            {
                Win32Resources.Win32Resource
                    w32Res = new Win32Resources.Win32Resource(resource);
                // Counts the message table entries for language 1033 only; a resource built for
                // another language gives a count of -1 and fails the check below.
                category_count = w32Res.MessageTableCount((ushort)1033);
            }
            catch (Exception)
            {
                // If the resource cannot be opened or read, 99 categories are registered instead
                // of stopping the install.
                category_count = 99; // it may be invalid resource or something different
            }
            // A count of zero or less means no usable message table was found for that language.
            if (category_count <= 0)
                throw new 
                    ZentaTorLogInstallerException("Resource does not contain a message table " +
                    "for the Event Log (or language number is different)");
            // The same log name that ApplicationLog uses when writing.
            this.Log = LogConstants.ApplicationLogName;
            this.Source = source;
            this.CategoryCount = category_count;
            // The full path is stored so the category file still resolves when the event viewer
            // runs from another directory; the file is not copied.
            this.CategoryResourceFile = Path.GetFullPath(resource);
            base.Install(stateSaver);
        }

        /// <summary>
        /// Uninstalling the log source. Overrrides EventLogInstaller.Uninstall()
        /// </summary>
        /// <param name="savedState"></param>
        public override void Uninstall(IDictionary savedState)
        {
            string resource, source;
            // Uninstall needs only the source; the resource is optional here.
            ObtainAndVerifyParams(false, true, out resource, out source);
            this.Log = LogConstants.ApplicationLogName;
            this.Source = source;
            if (!string.IsNullOrEmpty(resource))
                this.CategoryResourceFile = Path.GetFullPath(resource);
            base.Uninstall(savedState);
        }

        public override string HelpText
        {
            get
            {
                const string help_msg = 
"*******************LogUtils.exe*******************" +
"\n\nDescription: the assembly contains the ZentaTor log\ninstaller. The installer registers a specified log" +
"\nsource with the category strings in the sepcified DLL\nor EXE. Note it does NOT take a copy of the DLL/EXE.\n" +
"\nUsage:\n\n InstallUtil.exe [? help]" +
"\n      [/Source=MyApp.exe /Resource=MyApp.exe.categories.dll LogUtils.exe]\n" +
"\n\t/? or /help - display this help" +
"\n\t/Source - log source name (e.g. application name)" +
"\n\t/Resource - a DLL or EXE that contains categories." +
"\n\t            Run LogUtils.exe for more information on" +
"\n\t            resource category DLLs/EXEs." +
"\n\n*******************LogUtils.exe*******************\n\n";

                return help_msg;
            }
        }
    }

    public class ZentaTorLogInstallerException : Exception
    {
        public ZentaTorLogInstallerException(string message)
            : base(message)
        {
        }
    }
}
