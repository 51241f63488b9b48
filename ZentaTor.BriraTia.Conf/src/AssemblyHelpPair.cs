/*
 * Plain data holder that pairs an assembly name with a help file and a fallback help file; each
 * field is read and written only through its matching property.
 */
namespace ZentaTor.BriraTia.Conf
{
    public class AssemblyHelpPair
    {
        public AssemblyHelpPair(string assemblyName, string helpFile)
        {
            _assemblyName = assemblyName;
            _helpFile = helpFile;
            _fallbackHelpFile = string.Empty;
        }

        /// <summary>
        /// Chains to the two-argument constructor, which sets the fallback to empty, and then
        /// overwrites it with the given value.
        /// </summary>
        public AssemblyHelpPair(string assemblyName, string helpFile, string fallbackHelpFile):this(assemblyName, helpFile)
        {
            _fallbackHelpFile = fallbackHelpFile;
        }

        /// <summary>
        /// Leaves all three fields null, while the other constructors make the fallback an empty
        /// string.
        /// </summary>
        public AssemblyHelpPair()
        {
        }

        private string _assemblyName;
        public string AssemblyName
        {
            get { return _assemblyName; }
            set { _assemblyName = value; }
        }
        private string _helpFile;
        public string HelpFile
        {
            get { return _helpFile; }
            set { _helpFile = value; }
        }
        private string _fallbackHelpFile;
        public string FallbackHelpFile
        {
            get { return _fallbackHelpFile; }
            set { _fallbackHelpFile = value; }
        }
    }
}
