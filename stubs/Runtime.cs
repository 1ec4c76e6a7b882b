// Stand-in for the AutoCAD .NET API, to build and run the library here.
namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>
    /// Thrown where the stand-in refuses its input.
    /// </summary>
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public class RXClass
    {
        public RXClass(string dxfName)
        {
            DxfName = dxfName;
        }

        public string DxfName { get; }
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public class Color
    {
    }
}
