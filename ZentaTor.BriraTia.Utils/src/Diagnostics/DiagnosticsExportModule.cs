/*
 * Builds a plain-text diagnostics report and writes it to a file or stream. The report covers
 * machine and user details, the chosen assembly and its direct references, optional caller text,
 * the modules loaded in this process and every running process. Each section is built by its own
 * method as a string ending in three blank lines. Write emits the sections in a fixed order and
 * then closes the writer. The assembly whose references are listed is fixed at construction from a
 * type, a file path or the executing assembly.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.IO;

namespace ZentaTor.BriraTia.Utils.Diagnostics
{
    public class DiagnosticsExportModule
    {
        private Assembly _traverseAssembly;

        public string CustomData
        {
            get { return _customData; }
            set { _customData = value; }
        }
        private string _customData = "";

        /// <summary>
        /// Each module takes three rows: name, file version and debug flag; base and entry
        /// addresses in hex with product name and version; then the full path. Padding widths line
        /// the rows up under the frame lines.
        /// </summary>
        private string _getLoadedModules()
        {
            StringBuilder s = new StringBuilder();
            Process current = Process.GetCurrentProcess();
            s.Append("Loaded Modules\r\n===============\r\n");
            s.Append("+----------------------------------------------------------------------------------------------------------------------------------+\r\n");
            s.AppendFormat("| {0,-77} {1,-43} {2,-6} |\r\n", "Module Name", "Version", "DEBUG");
            s.AppendFormat("|   {0,-12} {1,-13} {2,-48} {3,-50} |\r\n", "BaseAddress", "EntryPoint",
                "Product Name", "Product Version");
            s.AppendFormat("|   {0,-126} |\r\n", "Path");
            s.Append("+==================================================================================================================================+\r\n");
            string version;
            string name;
            string prod_version;
            foreach (ProcessModule module in current.Modules)
            {
                version = "";
                name = "";
                prod_version = "";
                if (module.FileVersionInfo.FileVersion != null)
                    version = module.FileVersionInfo.FileVersion.Trim();
                if (module.FileVersionInfo.ProductName != null)
                {
                    name = module.FileVersionInfo.ProductName.Trim();
                    // Only the product name is cut to its 48-character column. For example, a
                    // 60-character name keeps its first 48 characters.
                    if (name.Length > 48)
                        name = name.Substring(0, 48);
                }
                if (module.FileVersionInfo.ProductVersion != null)
                    prod_version = module.FileVersionInfo.ProductVersion.Trim();

                s.AppendFormat("| {0,-77} {1,-43} {2,-6} |\r\n", module.ModuleName.Trim(), version,
                    (module.FileVersionInfo.IsDebug ? " DEBUG" : ""));
                s.AppendFormat("|   0x{0,-10} 0x{1,-11} {2,-48:S} {3,-50} |\r\n", module.BaseAddress.ToString("X"), module.EntryPointAddress.ToString("X"),
                    name, prod_version);
                s.AppendFormat("|   {0,-126} |\r\n", module.FileName.Trim());

                
                s.Append("+----------------------------------------------------------------------------------------------------------------------------------+\r\n");
            }
            s.Append("\r\n\r\n\r\n");
            return (s.ToString());
        }
        /// <summary>
        /// Prints one row per process with PID, name, main-module product version and product name.
        /// The process name is read before MainModule, so a failure there can still leave a row
        /// with a name but blank version fields.
        /// </summary>
        private string _getRunningProcesses()
        {
            StringBuilder s = new StringBuilder();
            Process[] processes = Process.GetProcesses();
            s.Append("Running Processes\r\n=================\r\n");
            s.AppendFormat("{0,-5} {1,-20} {2,-28} {3}\r\n", "PID", "Process Name", "Version", "Name");
            s.AppendFormat("{0,-5} {1,-20} {2,-28} {3}\r\n", "---", "------------", "-------", "----");
            string version;
            string name;
            string process_name;
            foreach (Process p in processes)
            {
                version = "";
                name = "";
                process_name = "";
                // MainModule can throw for processes this one may not inspect, and (under Mono) the
                // name for one that has exited since the listing; those rows get blank fields.
                try
                {
                    process_name = p.ProcessName;
                    ProcessModule m = p.MainModule;
                    string moduleName = m.ModuleName;
                    version = m.FileVersionInfo.ProductVersion;
                    name = m.FileVersionInfo.ProductName;
                }
                catch
                {
                }
                s.AppendFormat("{0,-5} {1,-20} {2,-28} {3}\r\n", p.Id, process_name, version, name);
            }
            s.Append("\r\n\r\n\r\n");
            return (s.ToString());
        }
        /// <summary>
        /// The timestamp uses local time in the current culture's default format. The user line
        /// shows the current Windows identity.
        /// </summary>
        private string _getGeneralInfo()
        {
            StringBuilder s = new StringBuilder();
            s.Append("General\r\n=======\r\n");
            s.AppendFormat("Generated: {0}\r\n", DateTime.Now.ToString());
            s.AppendFormat("User: {0}\r\n", WindowsIdentity.GetCurrent().Name);
            s.AppendFormat("Machine: {0}\r\n", Environment.MachineName);
            s.AppendFormat("OS: {0} \r\n", Environment.OSVersion.ToString());
            s.AppendFormat("CLR Version: {0}\r\n", Environment.Version.ToString());
            s.AppendFormat("Culture: {0}\r\n", CultureInfo.CurrentCulture.EnglishName);
            s.AppendFormat("Location: {0}\r\n", RegionInfo.CurrentRegion.Name);
            s.Append("\r\n\r\n\r\n");
            return s.ToString();
        }
        /// <summary>
        /// Lists the target assembly first, then each assembly it references directly, without
        /// following their own references. Each reference is loaded reflection-only to read its
        /// code base.
        /// </summary>
        private string _getLoadedAssemblies()
        {
            StringBuilder s = new StringBuilder();
            s.Append("Loaded Assemblies\r\n=================\r\n");
            s.Append("Name                      Version      CodeBase\r\n");
            s.Append("----                      -------      --------\r\n");

            string name = _traverseAssembly.GetName(true).CodeBase;
            AssemblyName an = _traverseAssembly.GetName();
            AssemblyName[] ans = _traverseAssembly.GetReferencedAssemblies();

            s.AppendFormat("{0,-26}{1,-13}{2}\r\n", an.Name, an.Version.ToString(), an.CodeBase);
            Assembly ass;
            foreach (AssemblyName ass_name in ans)
            {
                // ReflectionOnlyLoad throws if a referenced assembly cannot be found; such a
                // reference is listed without a code base.
                try
                {
                    ass = Assembly.ReflectionOnlyLoad(ass_name.FullName);
                }
                catch (FileNotFoundException)
                {
                    s.AppendFormat("{0,-26}{1,-13}{2}\r\n", ass_name.Name, ass_name.Version, "");
                    continue;
                }
                name = ass.GetName(true).CodeBase;
                an = ass.GetName();
                s.AppendFormat("{0,-26}{1,-13}{2}\r\n", an.Name, an.Version.ToString(), an.CodeBase);
            }

            s.Append("\r\n\r\n\r\n");

            return (s.ToString());

        }
        /// <summary>
        /// Sections are written in this fixed order: header, general, assemblies, custom text,
        /// modules, processes. Closing the StreamWriter also closes the underlying stream, so a
        /// stream passed to Export cannot be used afterwards.
        /// </summary>
        private void Write(StreamWriter stream)
        {
            // Pads non-empty custom text so it is set apart from the module section. The padding
            // is stored back into _customData, so every later export adds more.
            if (!string.IsNullOrEmpty(_customData))
                _customData += "\r\n\r\n\r\n";

            //output the data
            stream.Write("ZentaTor Diagnostics v1.0\r\n");
            stream.Write("========================\r\n\r\n\r\n");
            stream.Write(_getGeneralInfo());
            stream.Write(_getLoadedAssemblies());
            stream.Write(_customData);
            stream.Write(_getLoadedModules());
            stream.Write(_getRunningProcesses());

            //close the stream
            stream.Close();
        }
        /// <summary>
        /// Overwrites any existing file, because append is false.
        /// </summary>
        public void Export(string fileName)
        {
          StreamWriter s = new StreamWriter(fileName, false, Encoding.Default);
          Write(s);
        }
        public void Export(Stream fileStream)
        {
          StreamWriter s = new StreamWriter(fileStream, Encoding.Default);
          Write(s);
        }

        public DiagnosticsExportModule(Type traverse)
        {
            _traverseAssembly = Assembly.GetAssembly(traverse);

        }
        /// <summary>
        /// Loads the file into the reflection-only context, where its types can be inspected but
        /// not run. Only the assembly section depends on which assembly is chosen.
        /// </summary>
        public DiagnosticsExportModule(string traversePath)
        {
            _traverseAssembly = Assembly.ReflectionOnlyLoadFrom(traversePath);
        }
        /// <summary>
        /// Uses the assembly containing this class, which is this utility library rather than the
        /// caller.
        /// </summary>
        public DiagnosticsExportModule()
        {
            _traverseAssembly = Assembly.GetExecutingAssembly();
        }
    }
}
