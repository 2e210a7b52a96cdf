// Stand-in for the Excel application (see Application.cs): the interfaces of the macro project (in Excel's interop these
// come with the VBA extensibility library). The stand-in has no macro project: Workbook.VBProject refuses, so nothing
// implements them here.
using System.Collections;

namespace Microsoft.Vbe.Interop
{
    /// <summary>
    /// The macro project of a workbook
    /// </summary>
    public interface VBProject
    {
        /// <summary>
        /// The modules of the project
        /// </summary>
        VBComponents VBComponents { get; }
    }

    /// <summary>
    /// The modules of a macro project; enumerating gives <see cref="VBComponent"/>s
    /// </summary>
    public interface VBComponents : IEnumerable
    {
    }

    /// <summary>
    /// A module of a macro project
    /// </summary>
    public interface VBComponent
    {
        /// <summary>
        /// The name of the module
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The code of the module
        /// </summary>
        CodeModule CodeModule { get; }
    }

    /// <summary>
    /// The code of a module, in lines starting at 1
    /// </summary>
    public interface CodeModule
    {
        /// <summary>
        /// The number of lines
        /// </summary>
        int CountOfLines { get; }

        /// <summary>
        /// The number of lines of the declarations at the start of the module
        /// </summary>
        int CountOfDeclarationLines { get; }

        /// <summary>
        /// The name of the procedure a line belongs to
        /// </summary>
        string get_ProcOfLine(int Line, out vbext_ProcKind ProcKind);
    }

    /// <summary>
    /// Kinds of procedures
    /// </summary>
    public enum vbext_ProcKind
    {
    }
}
