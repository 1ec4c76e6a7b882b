/*
 * Checks the entity helpers on the fresh working database that DatabaseTest gives each test. A
 * test inserts unit circles, and at times a block reference, then calls one helper. It reads the
 * results from the instances or reopens copies through Open and ModelSpace. Null and non-entity
 * inputs are expected to be skipped by some helpers and to throw in others.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace Entity_Functions.Tests
{
    public class EntityHandlerTests : DatabaseTest
    {
        private static readonly Matrix3d Move123 = Matrix3d.Displacement(new Vector3d(1, 2, 3));

        private static Circle NewCircle(double x = 0) => new Circle(new Point3d(x, 0, 0), new Vector3d(0, 0, 1), 1);

        /// <summary>
        /// Ids are read after the insert, since an entity gets its id only when it is added to the
        /// database.
        /// </summary>
        private ObjectId[] Insert(params Entity[] entities)
        {
            Entity_Handler.Insert_Entities_In_Ms(entities, db);
            return entities.Select(e => e.ObjectId).ToArray();
        }

        [Fact]
        public void EraseEntity_ErasesEntitiesAndSkipsNullAndNonEntityIds()
        {
            Circle first = NewCircle(), second = NewCircle();
            ObjectId[] ids = Insert(first, second);

            // A Null id and the block table's id sit between the two circles. Both circles being
            // erased shows that each bad id is skipped without ending the loop.
            Entity_Handler.EraseEntity(new[] { ids[0], ObjectId.Null, db.BlockTableId, ids[1] });

            Assert.True(first.IsErased);
            Assert.True(second.IsErased);
            Assert.False(Open<BlockTable>(db.BlockTableId).IsErased);
        }

        [Fact]
        public void Highlighting_TouchesVisibleEntitiesOnly()
        {
            Circle shown = NewCircle(), hidden = NewCircle();
            hidden.Visible = false;
            ObjectId[] ids = Insert(shown, hidden);

            Entity_Handler.HightlightEntity(ids);
            Assert.True(shown.IsHighlighted);
            Assert.False(hidden.IsHighlighted);

            Entity_Handler.UnhighlightEntity(ids);
            Assert.False(shown.IsHighlighted);

            // The two helpers differ on null: highlighting is expected to throw, while
            // unhighlighting returns quietly.
            Assert.Throws<NullReferenceException>(() => Entity_Handler.HightlightEntity(null));
            Entity_Handler.UnhighlightEntity(null);
        }

        [Fact]
        public void TransformEntity_InPlace_MovesAndReturnsTheSameIds()
        {
            var circle = NewCircle();
            var block = new BlockReference(new Point3d(5, 0, 0), ObjectId.Null);
            ObjectId[] ids = Insert(circle, block);

            // Worked case: the circle at the origin and the reference at (5, 0, 0), moved by (1,
            // 2, 3), end at (1, 2, 3) and (6, 2, 3).
            Assert.Equal(ids, Entity_Handler.TransformEntity(ids, Move123));
            AssertNear(new Point3d(1, 2, 3), circle.Center);
            AssertNear(new Point3d(6, 2, 3), block.Position);

            // Unlike EraseEntity, a non-entity id here is expected to throw rather than be
            // skipped.
            Assert.Throws<NullReferenceException>(() => Entity_Handler.TransformEntity(new[] { db.BlockTableId }, Move123));
        }

        [Fact]
        public void TransformEntity_AsCopies_LeavesOriginalsAndClonesBlockReferences()
        {
            var circle = NewCircle();
            var block = new BlockReference(new Point3d(5, 0, 0), ObjectId.Null);
            ObjectId[] ids = Insert(circle, block);

            ObjectId[] copies = Entity_Handler.TransformEntity(ids, Move123, true);

            AssertNear(new Point3d(0, 0, 0), circle.Center);
            AssertNear(new Point3d(5, 0, 0), block.Position);
            Assert.Equal(2, copies.Length);
            Assert.Empty(copies.Intersect(ids));
            // Two originals plus two copies; the copies come back in the order of the ids given.
            Assert.Equal(4, ModelSpace(db).Length);
            AssertNear(new Point3d(1, 2, 3), Open<Circle>(copies[0]).Center);
            AssertNear(new Point3d(6, 2, 3), Open<BlockReference>(copies[1]).Position);
        }

        [Fact]
        public void MoveEntity_MovesByTheVector()
        {
            var circle = NewCircle();
            Entity_Handler.MoveEntity(Insert(circle), new Vector3d(1, 2, 3));
            AssertNear(new Point3d(1, 2, 3), circle.Center);
        }

        [Fact]
        public void MoveEntity_InUcsDirections_MovesTheProjectedPartMappedToWorld()
        {
            var circle = NewCircle();
            ObjectId[] ids = Insert(circle);
            // The rows (0, -1, 0), (1, 0, 0) and (0, 0, 1) make a quarter turn about Z, taking UCS
            // x to world y and UCS y to world -x.
            var rotatedAboutZ = new Matrix3d(new double[] { 0, -1, 0, 0, 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });
            var move = new Vector3d(3, 4, 0);

            // Only the part of (3, 4, 0) along UCS x counts, which is 3 and not 6, so the
            // direction's length of 2 plays no part; in world terms that is (0, 3, 0).
            Entity_Handler.MoveEntity(ids, move, new[] { new Vector3d(2, 0, 0) }, rotatedAboutZ);
            AssertNear(new Point3d(0, 3, 0), circle.Center);

            Entity_Handler.MoveEntity(ids, move, new Vector3d[0], rotatedAboutZ);
            AssertNear(new Point3d(0, 3, 0), circle.Center);

            // Along UCS y the part is (0, 4, 0), which maps to (-4, 0, 0). As a copy, it leaves
            // the original in place and adds a circle at (-4, 3, 0), second in model space.
            Entity_Handler.MoveEntity(ids, move, new[] { new Vector3d(0, 1, 0) }, rotatedAboutZ, true);
            AssertNear(new Point3d(0, 3, 0), circle.Center);
            AssertNear(new Point3d(-4, 3, 0), Open<Circle>(ModelSpace(db)[1]).Center);
        }

        [Fact]
        public void Insert_Entities_In_Ms_AddsToTheGivenDatabaseOnly()
        {
            var other = new Database();
            var circle = NewCircle();

            // A null database is expected to insert nothing, leaving the circle outside any
            // database.
            Entity_Handler.Insert_Entities_In_Ms(new Entity[] { circle }, null);
            Assert.Null(circle.Database);

            Entity_Handler.Insert_Entities_In_Ms(new Entity[] { circle }, other);
            Assert.Equal(new[] { circle.ObjectId }, ModelSpace(other));
            Assert.Empty(ModelSpace(db));

            Assert.Throws<ArgumentNullException>(() => Entity_Handler.Insert_Entities_In_Ms(null, other));
        }
    }
}
