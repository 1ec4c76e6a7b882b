using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

// The working database is static, so test classes must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Entity_Functions.Tests
{
    /// <summary>
    /// Gives each test a new working database and reads back what it holds.
    /// </summary>
    public abstract class DatabaseTest
    {
        protected readonly Database db = HostApplicationServices.WorkingDatabase = new Database();

        protected static T Open<T>(ObjectId id) where T : DBObject =>
            (T)HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction().GetObject(id, OpenMode.ForRead);

        protected static ObjectId[] ModelSpace(Database database) =>
            Open<BlockTableRecord>(Open<BlockTable>(database.BlockTableId)[BlockTableRecord.ModelSpace]).ToArray();

        protected static void AssertNear(Point3d expected, Point3d actual, int precision = 9)
        {
            Assert.Equal(expected.X, actual.X, precision);
            Assert.Equal(expected.Y, actual.Y, precision);
            Assert.Equal(expected.Z, actual.Z, precision);
        }
    }
}
