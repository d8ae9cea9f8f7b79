// Stand-in for the Alvotor.Utilities library: reads the entry assembly's title, product, version, copyright and description.
using System.Reflection;

namespace Alvotor.Utilities
{
    public class AssemblyTool
    {
        public Assembly Asm { get; }

        public AssemblyTool()
        {
            Asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        }

        public string Title
        {
            get { return Asm.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? ""; }
        }

        public string Product
        {
            get { return Asm.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? ""; }
        }

        /// <summary>
        /// The informational version (without a "+source revision" suffix), otherwise the assembly version.
        /// </summary>
        public string Version
        {
            get { return (Asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? Asm.GetName().Version?.ToString() ?? "").Split('+')[0]; }
        }

        public string Copyright
        {
            get { return Asm.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? ""; }
        }

        public string Description
        {
            get { return Asm.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description ?? ""; }
        }
    }
}
