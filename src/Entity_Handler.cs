/*
 * Static helpers that act on AutoCAD entities in the working database or in a given database. The
 * erase, highlight and unhighlight helpers share one pattern: one transaction, each non-null id
 * opened for write, non-entities skipped, per-id failures swallowed and a single commit at the
 * end. Both MoveEntity overloads build a displacement matrix and hand it to TransformEntity, which
 * either edits entities in place or appends transformed copies to model space. The last two
 * helpers derive text keys: a SHA-256 hex digest of a polyline's vertices and a size string for a
 * solid's bounding box.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using static Autodesk.AutoCAD.DatabaseServices.SymbolUtilityServices;
using Autodesk.AutoCAD.Colors;

namespace Entity_Functions
{
    public class Entity_Handler
    {
        /// <summary>
        /// Erases each entity in idList. An exception on one id is ignored so that the remaining
        /// ids are still erased before the commit.
        /// </summary>
        public static void EraseEntity(ObjectId[] idList) 
        {
            if (idList.Length == 0) return; 
            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction()) 
            { 
                foreach (ObjectId id in idList) 
                { 
                    if (id == ObjectId.Null) 
                    { 
                        continue; 
                    } 
                    try
                    {
                        if (!(trans.GetObject(id, OpenMode.ForWrite) is Entity entity)) 
                        { 
                            continue; 
                        } 
                        entity.Erase(); 
                    }
                    catch 
                    { 
                    } 
                } 
                trans.Commit(); 
            } 
        }
        /// <summary>
        /// Highlights only entities whose Visible flag is set; hidden ones are opened but left as
        /// they are.
        /// </summary>
        public static void HightlightEntity(ObjectId[] idList)
        {
            if (idList.Length == 0) return;
            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            { 
                foreach (ObjectId id in idList) 
                { 
                    if (id == ObjectId.Null) 
                    { 
                        continue; 
                    }
                    try
                    {
                        if (!(trans.GetObject(id, OpenMode.ForWrite) is Entity entity)) 
                        { 
                            continue; 
                        }
                        if (entity.Visible) 
                        { 
                            entity.Highlight(); 
                        }
                    }
                    catch 
                    { 
                    } 
                 } 
                trans.Commit(); 
            } 
        }
        /// <summary>
        /// Reverses HightlightEntity with the same filters, and also returns at once for a null
        /// array.
        /// </summary>
        public static void UnhighlightEntity(ObjectId[] idList)
        {
            if (idList == null || idList.Length == 0) return; 
            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction()) 
            { 
                foreach (ObjectId id in idList) 
                { 
                    if (id == ObjectId.Null) 
                    { 
                        continue; 
                    }
                    try
                    {
                        if (!(trans.GetObject(id, OpenMode.ForWrite) is Entity entity)) 
                        { 
                            continue; 
                        }
                        if (entity.Visible) 
                        { 
                            entity.Unhighlight(); 
                        }
                    }
                    catch 
                    { 
                    } 
                }
                trans.Commit(); 
            } 
        }
        /// <summary>
        /// With createNewCopy false the entities are edited in place and the input ids come back
        /// unchanged. With it true the originals stay put and the result holds the ids of new
        /// copies, all appended to model space whatever space the sources were in.
        /// </summary>
        public static ObjectId[] TransformEntity(ObjectId[] idsToTransform, Matrix3d transMat, bool createNewCopy = false)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            List<ObjectId> oids = new List<ObjectId>();
            // Disposed when the method ends; the finally clause commits it first, even when an
            // exception escapes, so any changes made before the failure are kept.
            using Transaction trans = db.TransactionManager.StartTransaction();

            try
            {
                if (createNewCopy)
                {
                    BlockTable blocktb = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btr = trans.GetObject(blocktb[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                   
                    // Block references, recognised by the INSERT DXF name, are deep-cloned rather
                    // than copied with GetTransformedCopy, so the objects they own, such as
                    // attribute references, are cloned with them. Their ids follow the plain
                    // copies in the result.
                    ObjectIdCollection inserts = new ObjectIdCollection();
                    foreach (ObjectId id in idsToTransform)
                    {
                        if (id.ObjectClass.DxfName == "INSERT")
                        {
                            inserts.Add(id);
                        }
                        else
                        {
                            Entity entity = trans.GetObject(id, OpenMode.ForRead) as Entity;
                            Entity newEntity = entity.GetTransformedCopy(transMat);
                            newEntity.SetDatabaseDefaults();
                            ObjectId newOid = btr.AppendEntity(newEntity);
                            trans.AddNewlyCreatedDBObject(newEntity, true);
                            oids.Add(newOid);
                        }
                    }

                    if (inserts.Count > 0)
                    {
                        IdMapping iMap = new IdMapping();
                        // Only primary pairs with a valid clone id are the requested references.
                        // Each clone is moved afterwards because the clone call takes no matrix.
                        db.DeepCloneObjects(inserts, btr.ObjectId, iMap, false);
                        foreach (IdPair idPair in iMap)
                        {
                            if (idPair.Value.IsValid && idPair.IsPrimary)
                            {
                                Entity newEnt = trans.GetObject(idPair.Value, OpenMode.ForWrite) as Entity;
                                if (newEnt != null)
                                {
                                    oids.Add(idPair.Value);
                                    newEnt.TransformBy(transMat);
                                }
                            }
                        }
                    }
                }
                else
                {
                    oids = new List<ObjectId>(idsToTransform);
                    // An id that does not open as an Entity leaves a null cast and TransformBy
                    // throws. The exception still propagates after the finally clause commits
                    // whatever was already moved.
                    idsToTransform.ToList().ForEach(x =>
                    {
                        Entity entity = trans.GetObject(x, OpenMode.ForWrite) as Entity;
                        entity.TransformBy(transMat);
                    });
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                trans.Commit();
            }

            return oids.ToArray();
        }
        public static void MoveEntity(ObjectId[] ids, Vector3d v)
        {
            Matrix3d transMat = Matrix3d.Displacement(v);
            TransformEntity(ids, transMat);
        }
        /// <summary>
        /// Moves or copies the entities by only the parts of ucsMoveVector that lie along the axes
        /// in ucsRestrictedVector. Each axis is normalised, the move vector is projected onto it,
        /// the projection is mapped by ucsMatrix, and the parts are summed. Example: a move of
        /// (3,4,5), the single axis (2,0,0) and an identity matrix give the normal (1,0,0), a dot
        /// product of 3 and a displacement of (3,0,0). An empty axis array gives a zero move, and
        /// listing one axis twice doubles its part.
        /// </summary>
        public static void MoveEntity(ObjectId[] ids, Vector3d ucsMoveVector, Vector3d[] ucsRestrictedVector, Matrix3d ucsMatrix, bool createNewCopy = false)
        {
            Vector3d v = new Vector3d(0, 0, 0);
            foreach (Vector3d ucsVec in ucsRestrictedVector) 
            {
                Vector3d normUcsVec = ucsVec.GetNormal();
                Vector3d normVec = normUcsVec * ucsMoveVector.DotProduct(normUcsVec);
                normVec = normVec.TransformBy(ucsMatrix);
                v = v + normVec;
            }

            Matrix3d transMat = Matrix3d.Displacement(v);
            TransformEntity(ids, transMat, createNewCopy);
        }
        /// <summary>
        /// Appends entities that are not yet in a database to the model space of db. A null array
        /// throws, while an empty array or a null database returns without doing anything.
        /// </summary>
        public static void Insert_Entities_In_Ms(Entity[] ents, Database db)
        {
            if (ents == null) 
                throw new ArgumentNullException("entity list is null");

            if (ents.Length == 0) return;

            if(db == null)  return;

            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTable blocktb = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = trans.GetObject(blocktb[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                foreach (Entity ent in ents)
                {
                    btr.AppendEntity(ent);
                    trans.AddNewlyCreatedDBObject(ent, true);
                }
                trans.Commit();
            }
        }
        /// <summary>
        /// Returns a 64-character lower-case hex SHA-256 digest of the vertex count, the length and
        /// each vertex's X, Y and bulge, all joined with no separators. Polylines that print the
        /// same values to six decimals get the same key; elevation, widths and layer play no part.
        /// </summary>
        public static string GetPolylineHash(Polyline polyline)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                // 包含所有关键属性
                StringBuilder hashSource = new StringBuilder();

                // 添加顶点数量
                hashSource.Append(polyline.NumberOfVertices);

                // 添加长度 (用于快速筛选)
                hashSource.Append(polyline.Length.ToString("F6"));

                // 添加所有顶点信息
                for (int i = 0; i < polyline.NumberOfVertices; i++)
                {
                    var point = polyline.GetPoint2dAt(i);
                    double bulge = polyline.GetBulgeAt(i);

                    // 标准化坐标和bulge值
                    hashSource.Append(Math.Round(point.X, 10).ToString("F6"));
                    hashSource.Append(Math.Round(point.Y, 10).ToString("F6"));
                    hashSource.Append(Math.Round(bulge, 10).ToString("F6"));
                }

                byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(hashSource.ToString()));

                // BitConverter writes byte pairs joined by dashes; removing the dashes and
                // lowering the case gives the compact form.
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
            }
        }
        /// <summary>
        /// Builds a key from the solid's bounding-box sizes and its centroid, or returns null when
        /// the solid reports no bounds.
        /// </summary>
        public static string GetSolidMeasurement(Solid3d solid)
        {
            Extents3d? boxMeasurement = solid.Bounds;
            if(boxMeasurement == null) return null;

            Point3d minPoint = boxMeasurement.Value.MinPoint;
            Point3d maxPoint = boxMeasurement.Value.MaxPoint;
            // Sizes are rounded to whole units with Math.Round's default banker's rounding, so 2.5
            // becomes 2 and 3.5 becomes 4.
            double length = Math.Round(maxPoint.X - minPoint.X);
            double width = Math.Round(maxPoint.Y - minPoint.Y);
            double height = Math.Round(maxPoint.Z - minPoint.Z);

            Point3d centroid = solid.MassProperties.Centroid;
            // Each offset is the centroid coordinate minus the rounded size on the same axis. With
            // centroid X of 50 and length 100 the field is X-0050.
            double xl = Math.Round(centroid.X - length);
            double yw = Math.Round(centroid.Y - width);
            double zh = Math.Round(centroid.Z - height);

            // Each number is zero-padded to at least four digits but never cut, so a length of 7
            // prints as L0007 and a length of 12345 as L12345.
            return $"L{length:0000}W{width:0000}H{height:0000}X{xl:0000}Y{yw:0000}Z{zh:0000}";
        }
    }
}
