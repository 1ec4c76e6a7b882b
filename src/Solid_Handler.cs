/*
 * Builds Solid3d objects by extruding a region made from a closed outline: a bulged 2D vertex
 * list, a 3D point list, a circle or a closed polyline. Each builder turns its curve into regions
 * with Region.CreateFromCurves, extrudes the first region by the given height and returns a solid
 * that is in no database. SolidInsert places a solid in model space by appending a transformed
 * clone in its own transaction.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using static Autodesk.AutoCAD.DatabaseServices.SymbolUtilityServices;
using Autodesk.AutoCAD.Colors;

namespace Entity_Functions
{
    public class Solid_Handler
    {
        /// <summary>
        /// Returns null when there are fewer than three vertices or when building the outline,
        /// region or extrusion throws. The temporary polyline is disposed because it is never added
        /// to a database.
        /// </summary>
        public static Solid3d CreateSolidFromPoints(double height, List<Tuple<Point2d, double>> points_and_bulges)
        {
            if (points_and_bulges.Count < 3)
            {
                return null;
            }

            using Polyline pol = new Polyline();
            try
            {
                for (int i = 0; i < points_and_bulges.Count; i++)
                {
                    // Item1 is the vertex and Item2 its bulge; both widths are zero.
                    pol.AddVertexAt(i, points_and_bulges[i].Item1, points_and_bulges[i].Item2, 0, 0);
                }
                pol.Closed = true;
                DBObjectCollection dbObjectCollection = new DBObjectCollection();
                dbObjectCollection.Add(pol);
                using Region pRegion = Region.CreateFromCurves(dbObjectCollection)[0] as Region;
                Solid3d pSolid = new Solid3d();
                pSolid.Extrude(pRegion, height, 0);
                return pSolid;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Appends a copy of solid, moved by transMatrix, to model space and returns true, leaving
        /// the passed solid unchanged. On failure it returns false, but the finally clause still
        /// commits the transaction.
        /// </summary>
        public static bool SolidInsert(Solid3d solid, Matrix3d transMatrix)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using Transaction trans = db.TransactionManager.StartTransaction();

            try
            {
                BlockTable blocktb = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = trans.GetObject(blocktb[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                var newSolid = solid.Clone() as Solid3d;
                newSolid.TransformBy(transMatrix);
                btr.UpgradeOpen();
                btr.AppendEntity(newSolid);
                trans.AddNewlyCreatedDBObject(newSolid, true);
            }
            catch 
            {
                return false;
            }
            finally
            {
                trans.Commit();
            }
            return true;
        }
        /// <summary>
        /// Closes a 3D polyline through pts and extrudes the region it bounds. The points must lie
        /// in one plane for a region to form; otherwise the creation or the indexing fails and null
        /// returns.
        /// </summary>
        public static Solid3d CreateSolidFromPoints(double height, Point3d[] pts)
        {
            Point3dCollection pointCollection = new Point3dCollection();
            for (int i = 0; i < pts.Length; i++)
            {
                pointCollection.Add(pts[i]);
            }

            try
            {
                using Polyline3d pol = new Polyline3d(Poly3dType.SimplePoly, pointCollection, true);
                DBObjectCollection dbObjectCollection = new DBObjectCollection();
                dbObjectCollection.Add(pol);
                using Region pRegion = Region.CreateFromCurves(dbObjectCollection)[0] as Region;
                Solid3d pSolid = new Solid3d();
                pSolid.Extrude(pRegion, height, 0);
                return pSolid;
            }
            catch (System.Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Returns false for a null circle, when no region can be made, or when the extrusion
        /// throws.
        /// </summary>
        public static bool TryCreateCylinder(Circle c, double height, double taperAngle, out Solid3d solid)
        {
            solid = null;

            if (c == null) return false;

            //create a new region which account for the cylinder
            DBObjectCollection objCol = new DBObjectCollection();
            objCol.Add(c);
            DBObjectCollection shapeCol = Region.CreateFromCurves(objCol);

            if (shapeCol.Count == 0)
            {
                return false;
            }

            //create a solid out of it
            using Region region = (Region)shapeCol[0];
            solid = new Solid3d();
            solid.RecordHistory = true; //for future editing
            try
            {
                solid.Extrude(region, height, taperAngle);
            }
            catch
            {
                return false;
            }
            
            return true;
        }
        /// <summary>
        /// Only closed polylines are accepted. The polyline is exploded into its segments, the
        /// region is built from them, and the segments are disposed straight away because they
        /// never enter a database.
        /// </summary>
        public static bool TryCreateExtrude(Polyline pPoly, double height, double taperAngle, out Solid3d solid)
        {
            solid = null;

            if (pPoly == null) return false;

            if (!pPoly.Closed) return false;

            DBObjectCollection objCol = new DBObjectCollection();
            pPoly.Explode(objCol);

            //create a region base on the polyline
            DBObjectCollection shapeCol = Region.CreateFromCurves(objCol);
            foreach (DBObject segment in objCol) segment.Dispose();

            if (shapeCol.Count == 0)
            {
                return false; //failed to create a region
            }

            //create a solid out of it
            using Region region = (Region)shapeCol[0];
            solid = new Solid3d();
            solid.RecordHistory = true; //for future editing
            try
            {
                solid.Extrude(region, height, taperAngle);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
