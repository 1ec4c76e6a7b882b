/*
 * Runs the helpers end to end. A 100 by 50 outline with its first side bulged is extruded 20 high,
 * measured, and inserted again as a copy moved up by 50. The same outline, with straight sides,
 * becomes a closed polyline whose hash is printed. A circle is inserted into the working
 * database's model space, then moved and erased.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Entity_Functions.Example
{
    /// <summary>
    /// Calls the helpers as a plug-in would, on the stand-in's working database.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Point2d[] outline = { new Point2d(0, 0), new Point2d(100, 0), new Point2d(100, 50), new Point2d(0, 50) };

            // The first side bulges outward into a half circle.
            var pointsAndBulges = outline.Select((p, i) => Tuple.Create(p, i == 0 ? 1.0 : 0)).ToList();
            // With a half circle of radius 50 below the first side, the solid should span x 0 to
            // 100, y -50 to 50 and z 0 to 20.
            Solid3d solid = Solid_Handler.CreateSolidFromPoints(20, pointsAndBulges);
            Console.WriteLine($"Solid measurement: {Entity_Handler.GetSolidMeasurement(solid)}");
            bool inserted = Solid_Handler.SolidInsert(solid, Matrix3d.Displacement(new Vector3d(0, 0, 50)));
            Console.WriteLine($"Moved copy inserted: {inserted}");

            var polyline = new Polyline { Closed = true };
            for (int i = 0; i < outline.Length; i++)
            {
                polyline.AddVertexAt(i, outline[i], 0, 0, 0);
            }
            Console.WriteLine($"Polyline hash: {Entity_Handler.GetPolylineHash(polyline)}");

            var circle = new Circle(new Point3d(0, 0, 0), new Vector3d(0, 0, 1), 10);
            Entity_Handler.Insert_Entities_In_Ms(new Entity[] { circle }, HostApplicationServices.WorkingDatabase);
            // The circle has an id only once it is inserted, so this call must come after the
            // insert.
            Entity_Handler.MoveEntity(new[] { circle.ObjectId }, new Vector3d(5, 5, 0));
            Console.WriteLine($"Circle centre after the move: ({circle.Center.X}, {circle.Center.Y}, {circle.Center.Z})");
            Entity_Handler.EraseEntity(new[] { circle.ObjectId });
            Console.WriteLine($"Circle erased: {circle.IsErased}");
        }
    }
}
