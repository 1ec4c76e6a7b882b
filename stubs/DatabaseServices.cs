// Stand-in for the AutoCAD .NET API, to build and run the library here.
// Objects live in memory: transactions hand them out and have nothing to commit or undo.
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public static class SymbolUtilityServices
    {
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; } = new Database();
    }

    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    public class Database
    {
        public Database()
        {
            var blockTable = new BlockTable();
            blockTable.Records[BlockTableRecord.ModelSpace] = Add(new BlockTableRecord());
            BlockTableId = Add(blockTable);
        }

        public ObjectId BlockTableId { get; }

        public TransactionManager TransactionManager { get; } = new TransactionManager();

        internal ObjectId Add(DBObject obj)
        {
            obj.Database = this;
            obj.ObjectId = new ObjectId(obj);
            return obj.ObjectId;
        }

        /// <summary>
        /// Clones each object into the owner record and records a primary pair for it.
        /// </summary>
        public void DeepCloneObjects(ObjectIdCollection ids, ObjectId ownerId, IdMapping mapping, bool deferTranslation)
        {
            var owner = (BlockTableRecord)ownerId.Object;
            foreach (ObjectId id in ids)
            {
                mapping.Add(new IdPair(id, owner.AppendEntity((Entity)id.Object.Clone()), true));
            }
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();
    }

    public class Transaction : System.IDisposable
    {
        internal Transaction()
        {
        }

        /// <summary>
        /// The mode is ignored in this stub, so an object opened for read can still be changed;
        /// AutoCAD refuses changes to an object not opened for write.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode) => id.Object ?? throw new Exception("eNullObjectId");

        /// <summary>
        /// Does nothing in this stub; in AutoCAD it makes the transaction own the new object, so
        /// commit or abort handles it.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
        }

        public void Commit()
        {
        }

        public void Dispose()
        {
        }
    }

    public readonly record struct ObjectId
    {
        internal ObjectId(DBObject obj)
        {
            Object = obj;
        }

        internal DBObject Object { get; }

        public static ObjectId Null => default;

        public bool IsValid => Object != null;

        public RXClass ObjectClass => new RXClass(Object.DxfName);
    }

    public readonly record struct IdPair(ObjectId Key, ObjectId Value, bool IsPrimary);

    public class IdMapping : List<IdPair>
    {
    }

    public class ObjectIdCollection : List<ObjectId>
    {
    }

    public class DBObjectCollection : List<DBObject>
    {
    }

    public abstract class DBObject : System.IDisposable
    {
        public ObjectId ObjectId { get; internal set; }

        public Database Database { get; internal set; }

        public bool IsErased { get; private set; }

        internal virtual string DxfName => GetType().Name.ToUpperInvariant();

        public void Erase() => IsErased = true;

        /// <summary>
        /// Empty here, where AutoCAD upgrades an object opened for read to open for write.
        /// </summary>
        public void UpgradeOpen()
        {
        }

        // Nothing native stands behind an object here, so there is nothing to release.
        public void Dispose()
        {
        }

        /// <summary>
        /// A copy outside any database. Subclasses replace their arrays rather than change them,
        /// so the copy changes independently.
        /// </summary>
        public object Clone()
        {
            var copy = (DBObject)MemberwiseClone();
            copy.ObjectId = ObjectId.Null;
            copy.Database = null;
            return copy;
        }
    }

    public abstract class Entity : DBObject
    {
        public bool Visible { get; set; } = true;

        public bool IsHighlighted { get; private set; }

        public void Highlight() => IsHighlighted = true;

        public void Unhighlight() => IsHighlighted = false;

        public void SetDatabaseDefaults()
        {
        }

        /// <summary>
        /// AutoCAD transforms any entity, but this stub throws for each type that does not override
        /// the method.
        /// </summary>
        public virtual void TransformBy(Matrix3d transform) => throw new Exception("the stand-in does not transform a " + GetType().Name);

        public Entity GetTransformedCopy(Matrix3d transform)
        {
            var copy = (Entity)Clone();
            copy.TransformBy(transform);
            return copy;
        }
    }

    public class BlockTable : DBObject
    {
        internal Dictionary<string, ObjectId> Records { get; } = new Dictionary<string, ObjectId>();

        public ObjectId this[string name] => Records[name];
    }

    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";

        private readonly List<ObjectId> ids = new List<ObjectId>();

        public ObjectId AppendEntity(Entity entity)
        {
            ids.Add(Database.Add(entity));
            return entity.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator() => ids.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockReference : Entity
    {
        /// <summary>
        /// The block record id is ignored in this stub, while AutoCAD's reference keeps it as its
        /// block definition.
        /// </summary>
        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
        }

        public Point3d Position { get; set; }

        internal override string DxfName => "INSERT";

        public override void TransformBy(Matrix3d transform) => Position = Position.TransformBy(transform);
    }
}
