/*
 * Turns the category enum of a .NET assembly into a resource-only DLL for the Windows event log,
 * working as a console tool. Main derives four file names from the assembly path and runs the
 * steps in order. _GenerateMcFile writes the message text file, _CompileMcFile runs mc.exe to
 * produce the .rc beside it, _CompileRcfile runs rc.exe to produce the .res, and _LinkResFile runs
 * link.exe to build the DLL. Each step reads the file the step before it wrote, so the order
 * matters, and the chain stops at the first step that returns false. The tools are found through
 * Visual Studio environment variables or under Program Files.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;


namespace ZentaTor.BriraTia.LogUtils
{
    /// <summary>
    /// The entry point of LogUtils.exe
    /// </summary>
    public class EntryPoint
    {
        /// <summary>
        /// Generates an mc file out of a supplied DLL/assembly with event log categories.
        /// The assembly should contain a type marked with EventLogCategoryAttribute. The following
        /// descibes what is checked:
        /// 1. the marked type should derive from "enum", i.e. "public enum AppEvents {...}"
        /// 2. the marked type should be "short" or "Int16"
        /// 3. On failure, no output MC file is created
        /// </summary>
        /// <param name="mc_file_name"></param>
        /// <param name="assembly"></param>
        /// <returns></returns>
        static bool _GenerateMcFile(string mc_file_name, Assembly assembly)
        {
            Console.Out.WriteLine("\nGenerating mc file: " + mc_file_name + "...");
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                Console.Out.WriteLine("\nNot all types could be resolved");
                // When some types fail to load, Types still holds the ones that loaded and null in
                // place of the others, which is why the loop skips null entries.
                types = e.Types;
            }
            foreach (Type type in types)
            {
                if (type == null)
                    continue;
                /**
                 * The EventLogCategoryAttribute serves as a code indicator
                 * of the enumeration which contains event log categories
                 */
                bool hasCategory = Attribute.IsDefined(type, typeof(EventLogCategoryAttribute));
                if (hasCategory)
                {
                    Console.Out.WriteLine("\nEventLogCategoryAttribute found. Extracting categories...\n");
                    /**
                     * Here we must check for a couple of conditions in the evaluated type
                     * 1. it must derive from enum, otherwise it is the wrong type
                     * 2. it must be short otherwise it is the wrong type
                     */
                    bool isEnum = type.IsSubclassOf(typeof(Enum));
                    // GetUnderlyingType is only valid for enums, so it is called only when isEnum
                    // holds; a byte or int based enum fails the check below just as a class does.
                    Type underlyingType = isEnum ? Enum.GetUnderlyingType(type) : null;
                    if (isEnum && underlyingType == typeof(short))
                    {
                        string[] names = Enum.GetNames(type);
                        // GetNames and GetValues return the members in the same order, so index i
                        // pairs each name with its value; the cast to short[] rests on the
                        // underlying type checked above.
                        short[] values = (short[])Enum.GetValues(type);

                        string mcBuilder = String.Empty;

                        for (int i = 0; i < values.Length; ++i)
                        {
                            // Underscores become spaces in the category text, so a member
                            // Network_Error = 3 yields the lines MessageId=0x3, Language=English,
                            // Network Error and a lone dot that ends the message.
                            string category = names[i].Replace('_', ' ');
                            Console.Out.WriteLine("Category " + names[i] + " extracted as \"" + category + "\"");

                            // Values are written in hex without leading zeros; a negative short
                            // prints in its 16-bit form, so -1 becomes 0xFFFF.
                            mcBuilder += "MessageId=0x" + values[i].ToString("X") + "\n"
                                + "Language=English\n" + category + "\n.\n";
                        }

                        // An earlier mc file is deleted first, and the new one is created from
                        // scratch.
                        if (File.Exists(mc_file_name))
                            File.Delete(mc_file_name);
                        FileStream fs = File.Create(mc_file_name);
                        // ASCII encoding turns any non-ASCII character of a member name into a
                        // question mark.
                        byte[] content = Encoding.ASCII.GetBytes(mcBuilder);
                        fs.Write(content, 0, content.Length);
                        fs.Flush();
                        fs.Close();

                        Console.Out.WriteLine("\nMessage file " + mc_file_name + " was sucessfully generated.");
                        // Only the first attributed type that passes the checks is used, and later
                        // ones are never read; the result is whether the file now exists.
                        return File.Exists(mc_file_name);
                    }
                    else
                    {
                        // A failing attributed type is reported, and the search goes on with the
                        // remaining types.
                        Console.Out.WriteLine("\nType " + type.Name + " is not valid.");
                        Console.Out.WriteLine("Reason: it is not an enum or it is not an Int16 enum.");
                        Console.Out.WriteLine("Looking for another EventLogCategoryAttribute occurence...");
                    }
                }
            }
            // Reached when no attributed type passed, including an assembly that has none; no mc
            // file is written then.
            Console.Out.WriteLine("\nNo valid types found in " + assembly.GetName().Name + "!\n");
            return false;
        }

        /// <summary>
        /// This function runs an external process compiling the supplied MC file.
        /// The MC tool is looked up via the VS90COMNTOOLS or VS80COMNTOOLS environment
        /// variable, or in the Windows SDK v6.0A folder under Program Files.
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "we don't need to dispose the Process or FileStream, that's because they use pipe -> memory -> temp file -> pipe mechanism to read subprocess output")]
        static bool _CompileMcFile(string mc_file_name)
        {
            Console.Out.WriteLine("\nPreparing to compile " + mc_file_name + "...");
            // The lookup order is VS90COMNTOOLS, then VS80COMNTOOLS, then the v6.0A SDK under
            // Program Files; ExpandEnvironmentVariables leaves an unset variable as its literal
            // text, so that candidate simply fails File.Exists.
            string mc_tool_full_name = Path.Combine(Environment.ExpandEnvironmentVariables("%VS90COMNTOOLS%"), @"Bin\mc.exe");
            if (!File.Exists(mc_tool_full_name))
                mc_tool_full_name = Path.Combine(Environment.ExpandEnvironmentVariables("%VS80COMNTOOLS%"), @"Bin\mc.exe");
            if (!File.Exists(mc_tool_full_name))
            {
                mc_tool_full_name = Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramFiles%"), @"Microsoft SDKs\Windows\v6.0A\Bin\mc.exe");
                if (!File.Exists(mc_tool_full_name))
                    mc_tool_full_name = mc_tool_full_name.Replace(" (x86)", "");
            }
            // mc_file_name comes from Path.GetFullPath in Main, so it normally has a directory;
            // GetDirectoryName returns null only for a root, and then the root itself is used.
            string dir = Path.GetDirectoryName(mc_file_name);
            if (String.IsNullOrEmpty(dir))
                dir = Path.GetPathRoot(mc_file_name);
            string args = "";
            // -r and -h send the generated .rc and .h into the mc file's own folder, so
            // App.dll.categories.mc in C:\bin yields C:\bin\App.dll.categories.rc, the name Main
            // passes to _CompileRcfile.
            if (!String.IsNullOrEmpty(dir))
                args = "-r \"" + dir + "\" -h \"" + dir + "\" ";
            args += "\"" + mc_file_name + "\"";

            Process p = new Process();
            ProcessStartInfo psi = new ProcessStartInfo(mc_tool_full_name, args);
            // Redirecting output requires UseShellExecute to be false; the tool's output is echoed
            // to the console once the tool exits.
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;
            p.StartInfo = psi;
            Console.Out.WriteLine("\nCommand line: " + psi.FileName + " " + psi.Arguments + "\n");
            p.Start();
            p.WaitForExit();
            Console.Out.WriteLine(p.StandardOutput.ReadToEnd());
            // Exit code 0 counts as success; any other code makes Main's chain stop here.
            return (p.ExitCode == 0);
        }

        /// <summary>
        /// This function runs an external process compiling the supplied RC file
        /// into a RES file. The RC tool is looked up via the VS90COMNTOOLS or
        /// VS80COMNTOOLS environment variable, or in the Windows SDK v6.0A folder
        /// under Program Files.
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "we don't need to dispose the Process or FileStream, that's because they use pipe -> memory -> temp file -> pipe mechanism to read subprocess output")]
        static bool _CompileRcfile(string rc_file_name)
        {
            Console.Out.WriteLine("\nCompiling " + rc_file_name + "...");
            // Same lookup order as for mc.exe, except that the SDK fallback takes Program Files
            // from GetFolderPath rather than from the environment variable.
            string rc_tool_full_name = Path.Combine(Environment.ExpandEnvironmentVariables("%VS90COMNTOOLS%"), @"Bin\rc.exe");
            if (!File.Exists(rc_tool_full_name))
                rc_tool_full_name = Path.Combine(Environment.ExpandEnvironmentVariables("%VS80COMNTOOLS%"), @"Bin\rc.exe");
            if (!File.Exists(rc_tool_full_name))
            {
                rc_tool_full_name = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Microsoft SDKs\Windows\v6.0A\Bin\rc.exe");
                if (!File.Exists(rc_tool_full_name))
                    rc_tool_full_name = rc_tool_full_name.Replace(" (x86)", "");
            }

            Process p = new Process();
            // rc.exe gets only the .rc path, so it writes the .res beside it with the same base
            // name, which is the res_file_name Main passes to _LinkResFile.
            ProcessStartInfo psi = new ProcessStartInfo(rc_tool_full_name, "\"" + rc_file_name + "\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            p.StartInfo = psi;
            Console.Out.WriteLine("\nCommand line: " + psi.FileName + " " + psi.Arguments + "\n");
            p.Start();
            p.WaitForExit();
            Console.Out.WriteLine(p.StandardOutput.ReadToEnd());
            return (p.ExitCode == 0);
        }

        /// <summary>
        /// This function runs an extraternal proces linking the supplied RES file
        /// into a resouce-only DLL file. Note there are certain tools on the system (link.exe)
        /// needed to run this process and appropriate variables need to be set up for the
        /// tool to run properly. The issue with VC 8.0 DLL mspdb80.dll has been circumvented
        /// by the quick-fix (copying mspdb80.dll from inside Common7/IDE/ to VC/bin/). 
        /// </summary>
        /// <param name="res_file_name"></param>
        /// <param name="dll_file_name"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification="we don't need to dispose the Process or FileStream, that's because they use pipe -> memory -> temp file -> pipe mechanism to read subprocess output")]
        static bool _LinkResFile(string res_file_name, string dll_file_name)
        {
            Console.Out.WriteLine("\nLinking " + res_file_name + " to a resource-only DLL " + dll_file_name + "...");
            // Here VS80COMNTOOLS is tried first; an unset variable stays as its literal text,
            // which the comparison detects before it falls back to VS90COMNTOOLS.
            string vs_dir = Environment.ExpandEnvironmentVariables("%VS80COMNTOOLS%");
            if (vs_dir == "%VS80COMNTOOLS%")
                vs_dir = Environment.ExpandEnvironmentVariables("%VS90COMNTOOLS%");
            // Two levels up from the common tools folder is the installation root, and Common7\IDE
            // and VC\bin are appended to it by plain string concatenation.
            string tool_dir = Path.Combine(vs_dir, @"..\..\");
            string ide_file = tool_dir + @"Common7\IDE\mspdb80.dll";
            string vc_file = tool_dir + @"VC\bin\mspdb80.dll";
            string linker = tool_dir + @"VC\bin\link.exe";

            /* the following is Quick Fix to overcome VS 8.0 not working link problem */
            bool vc_file_copied = false;
            // mspdb80.dll is copied next to link.exe only when it is missing there, and only that
            // copy is removed after linking, so a file that already existed is never deleted. If
            // the IDE copy does not exist, File.Copy throws and Main's catch reports it.
            if (!File.Exists(vc_file))
            {
                File.Copy(ide_file, vc_file);
                vc_file_copied = true;
            }

            Process p = new Process();
            ProcessStartInfo psi = new ProcessStartInfo(
                linker, "-dll -noentry -out:\"" + dll_file_name + "\" \"" + res_file_name + "\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            p.StartInfo = psi;
            Console.Out.WriteLine("\nCommand line: " + psi.FileName + " " + psi.Arguments + "\n");
            p.Start();
            p.WaitForExit();
            Console.Out.WriteLine(p.StandardOutput.ReadToEnd());
            if (vc_file_copied)
                File.Delete(vc_file);
            return (p.ExitCode == 0);
        }

        public static void Main(string[] args)
        {
            // Help is shown when there is no argument, or when the first argument is help or h in
            // any case, or ?; any other first argument is taken as the assembly path.
            if (args.Length == 0 || args[0].ToLower() == "help" || args[0] == "?" || args[0].ToLower() == "h")
            {
                ///////////////////////////////////////////////////////////////////
                /// Print the help info...
                ///////////////////////////////////////////////////////////////////
                Console.Out.WriteLine("\n"
                    + "**********************************************************" 
                    + "\n");
                Console.Out.WriteLine("LogUtils.exe generates a message file for an assembly");
                Console.Out.WriteLine("where a category enumeration is declared. See");
                Console.Out.WriteLine("EventLogCategoryAttribute class for more details.");
                Console.Out.WriteLine("LogUtils.exe will also try to generate a resource-only DLL");
                Console.Out.WriteLine("if VS is installed correctly. However, if LogUtils.exe is");
                Console.Out.WriteLine("unable to locate necessary files (rc.exe and link.exe) for");
                Console.Out.WriteLine("resource-only DLL generation, only mc file generation is");
                Console.Out.WriteLine("guaranteed." + "\n");
                Console.Out.WriteLine("Usage:" + "\n");
                Console.Out.WriteLine("LogUtils.exe [?,help,h] [assembly_name]" + "\n");
                Console.Out.WriteLine("\t?, help or h  - prints this help");
                Console.Out.WriteLine("\tassembly_name - the assmebly that contains a category");
                Console.Out.WriteLine("\t                enumeration" + "\n");
                Console.Out.WriteLine("For more information on message files see help on mc.exe.");
                Console.Out.WriteLine("The output file name will be assembly_name.categories.mc. For");
                Console.Out.WriteLine("example, if the assembly_name is MyAssm.dll, then the generated");
                Console.Out.WriteLine("file will be MyAssm.dll.categories.mc.");
                Console.Out.WriteLine("Once a message file has been generated, it must be compiled");
                Console.Out.WriteLine("with rc.exe tool using -r command line parameter. Please");
                Console.Out.WriteLine("note, that rc.exe and mc.exe are supplied with VS and could");
                Console.Out.WriteLine("usually be found at %VS90COMNTOOLS%Bin\\.");
                Console.Out.WriteLine("The RES file generated with rc.exe should then be linked to a");
                Console.Out.WriteLine("resource-only DLL. The latter can be achieved by executing");
                Console.Out.WriteLine("link.exe -dll -noentry -out:categories.dll \n" +
                    "assembly_name.categories.res.\n");
                Console.Out.WriteLine("Ideally, LogUtuls.exe will go through all steps described above");
                Console.Out.WriteLine("automatically. In case of failure, the detailed information will");
                Console.Out.WriteLine("be displayed.");
                Console.Out.WriteLine("\n"
                    + "**********************************************************"
                    + "\n");
            }
            else
            {
                // All four names append to the full assembly path, so C:\bin\App.dll gives
                // C:\bin\App.dll.categories.mc, .rc, .res and .dll.
                string assm_path = Path.GetFullPath(args[0]);
                string mc_file_name = assm_path + ".categories.mc";
                string rc_file_name = assm_path + ".categories.rc";
                string res_file_name = assm_path + ".categories.res";
                string dll_file_name = assm_path + ".categories.dll";
                try
                {
                    Assembly assembly;
                    try
                    {
                        // LoadFrom loads the assembly into this process so its types can be
                        // reflected; a missing file is reported here and rethrown to the outer
                        // catch, which prints the full exception.
                        assembly = Assembly.LoadFrom(assm_path);
                    }
                    catch (FileNotFoundException)
                    {
                        Console.Out.WriteLine("Could not locate " + assm_path);
                        throw;
                    }
                    //
                    // Generate mc file with the message strings
                    //
                    if (!_GenerateMcFile(mc_file_name, assembly))
                    {
                        Console.Out.WriteLine("Error:");
                        Console.Out.WriteLine("The assembly: " + assm_path + " does not");
                        Console.Out.WriteLine("contain valid enumerations. See EventLogCategoryAttribute");
                        Console.Out.WriteLine("more information.");
                    }
                    else
                    {
                        //
                        // compile the messages to a *.res file
                        //
                        if (_CompileMcFile(mc_file_name) &&
                            _CompileRcfile(rc_file_name) &&
                            _LinkResFile(res_file_name, dll_file_name))
                        {
                            // Reached only when mc.exe, rc.exe and link.exe all exited with 0,
                            // because the && chain skips the remaining steps once one returns
                            // false.
                            Console.Out.WriteLine("==========================================");
                            Console.Out.WriteLine("The resource-only DLL " + dll_file_name + " has been successfully generated.\n");
                            Console.Out.WriteLine("Link '" + res_file_name + "' into your assembly and run:\n" +
                                "   InstallUtil.exe /Resource=<my assembly> LogUtils.exe\n" +
                                "to install the Event Log Source.\n\n");
                            Console.Out.WriteLine("Alternately, run:\n" +
                                "   InstallUtil.exe /Resource=" + dll_file_name + " /Source=source_name LogUtils.exe\n" +
                                "to install the Event Log Source.");
                            Console.Out.WriteLine("==========================================");
                        }
                        else
                        {
                            // Printed when any tool step fails; the tool output echoed above shows
                            // which one.
                            Console.Out.WriteLine("One or more errors have occured during category");
                            Console.Out.WriteLine("resource-only DLL generation.");
                            Console.Out.WriteLine("Run LogUtils.exe for more information.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from loading, file access or starting a tool ends up here and
                    // is printed in full rather than ending the process with an unhandled
                    // exception.
                    Console.Out.WriteLine("Error:");
                    Console.Out.WriteLine(ex.ToString());
                    Console.Out.WriteLine("Run \"LogUtils.exe help\" for more information.");
                    return;
                }
            }
        }
    }
}
