/*
 * Declares an empty public command class whose one method, cmd_test, takes no arguments and does
 * nothing.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using static Autodesk.AutoCAD.DatabaseServices.SymbolUtilityServices;
using Entity_Functions;

namespace Entity_Functions
{
    public class Commands
    {
        public void cmd_test()
        {
            
        }
    }
}
