/*
 * Keeps a per-cell index of static map objects over the A* grid graph so that screen picks can
 * find the object under a world point. Start sizes the grid from the graph and derives the
 * camera-tilt factors; until then every cell lookup returns null and adds are dropped. ObjectAdd
 * records an object in its footprint cells and, for tall objects, in extra diagonally shifted
 * cells at higher priority. These extra cells cover the area the object visually overlaps under
 * the tilted camera. nodeLinks remembers every cell an object was put in, so ObjectPut and
 * ObjectRemove can undo the adds. Each Node keeps its entries sorted by descending priority, and
 * GetObject returns the first clickable entry whose checker accepts the point.
 */
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class MapSimple : MonoBehaviour
{
    private int mapWidth;
    private int mapHeight;
    private Node[,] mapGrid;
    private float heightPerCell;
    private float cameraXKoef;
    /// <summary>
    /// Unit ground direction toward -x/-z along which a tall object's image is swept on the ground;
    /// see the collision checker in ObjectAdd.
    /// </summary>
    private static readonly Vector3 AwayVector;
    private Vector3 HalfGrid = new Vector3(0.5f, 0f, 0.5f);
    private Bounds sceneBounds = new Bounds(new Vector3(0.5f, 0f, 0.5f), Vector3.one * 100f);
    /// <summary>
    /// Every node an object was added to, once per add, so the same number of Node.Remove calls
    /// undoes it.
    /// </summary>
    private Dictionary<IMapObject, List<Node>> nodeLinks = new Dictionary<IMapObject, List<Node>>();

    static MapSimple()
    {
        AwayVector = new Vector3(-1f, 0f, -1f).normalized;
        // Both handlers forward to whichever instance last ran Awake.
        Map.OnApplyNavArea += _o => Instance.ObjectPut(_o, 0);
        MapObject.OnRemove += _o => Instance.ObjectRemove(_o);
    }

    public static MapSimple Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Returns null for any coordinate outside the grid, including every coordinate before Start
    /// has sized it (width and height are 0). With _createOnNull it fills an empty cell on first
    /// access.
    /// </summary>
    private Node this[int _x, int _y, bool _createOnNull = false]
    {
        get
        {
            if (_x < 0 || _y < 0 || _x >= mapWidth || _y >= mapHeight)
                return null;

            Node _node = mapGrid[_x, _y];
            if (_node == null && _createOnNull)
            {
                _node = new Node();
                mapGrid[_x, _y] = _node;
            }
            return _node;
        }
    }

    private Node this[Point _point, bool _createOnNull = false]
    {
        get { return this[_point.X, _point.Y, _createOnNull]; }
    }

    private void Start()
    {
        if (AstarPath.active == null || AstarPath.active.astarData == null || AstarPath.active.astarData.gridGraph == null)
            return;

        GridGraph _graph = AstarPath.active.astarData.gridGraph;
        // The bounds are shifted by half a cell so that World2Map's rounding lands world points on
        // graph cell indices.
        sceneBounds = new Bounds
        {
            extents = new Vector3(_graph.Width * 0.5f, 1f, _graph.Depth * 0.5f),
            center = _graph.center - HalfGrid
        };
        mapWidth = _graph.Width;
        mapHeight = _graph.Depth;
        mapGrid = new Node[mapWidth, mapHeight];

        // cameraXKoef is the tangent of the camera pitch. At 45° it is 1, and heightPerCell is
        // then about 1.414.
        float _angle = GameCamera.instance.transform.rotation.eulerAngles.x * Mathf.PI / 180f;
        cameraXKoef = Mathf.Sin(_angle) / Mathf.Cos(_angle);
        heightPerCell = Mathf.Sqrt(2f) * cameraXKoef;
    }

    public IMapObject GetObject(Vector3 _position, int _depth = 0)
    {
        Point _point = World2Map(_position);
        Node _node = this[_point.X, _point.Y];
        return _node != null ? _node.GetObject(_position, _depth) : null;
    }

    public List<IMapObject> GetObjects(Vector3 _position, int _depth = 0)
    {
        Point _point = World2Map(_position);
        Node _node = this[_point.X, _point.Y];
        return _node != null ? _node.GetObjects(_position, _depth) : new List<IMapObject>(0);
    }

    private float Sqr(float _value)
    {
        return _value * _value;
    }

    public void ObjectAdd(IMapObject _object, int _baseDepth = 0)
    {
        if (_object == null || _object.IsDynamic)
            return;

        List<Node> _nodes = nodeLinks.GetOrNew(_object);
        Vector3 _pos = _object.transform.position;
        // Slightly under half the size, so an object of exact integer size, e.g. 2, spans 1.98 and
        // does not round into a neighbouring cell.
        Vector3 _halfSize = (_object.Size * 0.495f).SetY(0f);
        // Ground length of the object's image under the camera. Height 2 at 45° gives 2.
        float _heightTrans = _object.Size.y / cameraXKoef;

        // A point hits if it lies within the footprint slid along AwayVector by 0 to _heightTrans,
        // i.e. inside the swept image of the object.
        Func<Vector3, bool> _collisionChecker = _vector3 =>
        {
            float _offset = Mathf.Clamp(Vector3.Dot(_vector3 - _pos, AwayVector), 0f, _heightTrans);
            Vector3 _target = _pos + AwayVector * _offset;

            if (Mathf.Abs(_target.x - _vector3.x) > _halfSize.x)
                return false;

            if (Mathf.Abs(_target.z - _vector3.z) > _halfSize.z)
                return false;

            return true;
        };

        // Footprint cells get _baseDepth and no checker, so any point in them hits.
        Point _min = World2Map(_pos - _halfSize);
        Point _max = World2Map(_pos + _halfSize);

        for (int x = _max.X; x >= _min.X; x--)
        {
            for (int y = _max.Y; y >= _min.Y; y--)
                SetNode(x, y, _object, _nodes, _baseDepth);
        }

        // Shortens the height by the gap between a non-integer footprint and its cell edge. For
        // size x and z of 1 both terms are 0, so a 1x1x2 object at 45° gets ceil(2/1.414) = 2
        // layers.
        float _cornerHeight = 0.5f * Mathf.Sqrt(Sqr((1f - _object.Size.x) % 1f) + Sqr((1f - _object.Size.z) % 1f)) * cameraXKoef;
        int _layers = Mathf.CeilToInt((_object.Size.y - _cornerHeight) / heightPerCell);

        if (_layers <= 0)
            return;

        // Layer i shifts the footprint's -y row and -x column by i cells diagonally. For a 1x1
        // object at (5,5), layer 1 adds (5,4), (4,5) and the corner (4,4). The higher depth ranks
        // these entries ahead of lower ones in each node.
        for (int i = 1; i <= _layers; i++)
        {
            int _depth = _baseDepth + i;
            // The corner cell is fully covered on inner layers. Only the last layer tests the
            // point against the swept shape.
            Func<Vector3, bool> _cornerChecker = _layers - i == 0 ? _collisionChecker : null;

            for (int x = _max.X; x > _min.X; x--)
                SetNode(x - i, _min.Y - i, _object, _nodes, _depth, _collisionChecker);

            for (int y = _max.Y; y > _min.Y; y--)
                SetNode(_min.X - i, y - i, _object, _nodes, _depth, _collisionChecker);

            SetNode(_max.X + 1 - i, _min.Y - i, _object, _nodes, _depth, _collisionChecker);
            SetNode(_min.X - i, _max.Y + 1 - i, _object, _nodes, _depth, _collisionChecker);
            SetNode(_min.X - i, _min.Y - i, _object, _nodes, _depth, _cornerChecker);
        }
    }

    /// <summary>
    /// Places the object in the single cell under _position. This adds to any earlier entries
    /// rather than replacing them.
    /// </summary>
    public void ObjectAdd(IMapObject _object, Vector3 _position, int _depth = 0)
    {
        if (_object == null)
            return;

        Point _point = World2Map(_position);
        SetNode(_point.X, _point.Y, _object, nodeLinks.GetOrNew(_object), _depth);
    }

    /// <summary>
    /// Undoes every earlier add of the object, keeping its nodeLinks entry, and then adds it again
    /// from its current transform.
    /// </summary>
    public void ObjectPut(IMapObject _object, int _baseDepth = 0)
    {
        if (_object == null)
            return;

        List<Node> _nodes = nodeLinks.GetOrNew(_object);
        foreach (Node _node in _nodes)
            _node.Remove(_object);
        _nodes.Clear();

        ObjectAdd(_object, _baseDepth);
    }

    public void ObjectPut(IMapObject _object, Vector3 _position, int _depth = 0)
    {
        if (_object == null)
            return;

        List<Node> _nodes = nodeLinks.GetOrNew(_object);
        foreach (Node _node in _nodes)
            _node.Remove(_object);
        _nodes.Clear();

        ObjectAdd(_object, _position, _depth);
    }

    /// <summary>
    /// Out-of-grid cells are skipped and not recorded, so nodeLinks lists only real nodes.
    /// </summary>
    private void SetNode(int _x, int _y, IMapObject _object, List<Node> _nodeList, int _priority = 0, Func<Vector3, bool> _collistionCheck = null)
    {
        Node _node = this[_x, _y, true];
        if (_node == null)
            return;

        _node.Add(_object, _priority, _collistionCheck);
        _nodeList.Add(_node);
    }

    public void ObjectRemove(IMapObject _object)
    {
        if (_object == null)
            return;

        // Also drops the object's nodeLinks entry, unlike ObjectPut.
        List<Node> _nodes = nodeLinks.GetOrDefault(_object, null);
        if (_nodes == null)
            return;

        foreach (Node _node in _nodes)
            _node.Remove(_object);

        nodeLinks.Remove(_object);
    }

    /// <summary>
    /// Creates nodes as needed, so area indices exist even in cells with no objects.
    /// </summary>
    public void AreaSet(Bounds _bounds, int _index)
    {
        Point _min = World2Map(_bounds.min);
        Point _max = World2Map(_bounds.max);

        for (int x = _max.X; x >= _min.X; x--)
        {
            for (int y = _max.Y; y >= _min.Y; y--)
                SetArea(x, y, _index);
        }
    }

    public int AreaGet(Vector3 _position)
    {
        Node _node = this[World2Map(_position)];
        // Returns -1 both outside the grid and for cells never given an area.
        return _node != null ? _node.AreaIndex : -1;
    }

    private void SetArea(int _x, int _y, int _index)
    {
        Node _node = this[_x, _y, true];
        if (_node != null)
            _node.AreaIndex = _index;
    }

    /// <summary>
    /// Rounds the offset from the bounds' minimum corner; world x -3.2 with min.x -5.5 gives 2.3,
    /// column 2.
    /// </summary>
    private Point World2Map(Vector3 _point)
    {
        return new Point(Mathf.RoundToInt(_point.x - sceneBounds.min.x), Mathf.RoundToInt(_point.z - sceneBounds.min.z));
    }

    private Vector3 Map2World(Point _point)
    {
        return new Vector3(sceneBounds.min.x + _point.X, 0f, sceneBounds.min.z + _point.Y);
    }

    private void OnDrawGizmos()
    {
        // Gizmo lines are lifted toward the camera and shifted half a cell so they line up with
        // the cell borders on screen.
        Vector3 _offset = -Camera.main.transform.forward + HalfGrid;
        Gizmos.color = new Color(1f, 1f, 1f, 0.3f);

        for (float x = sceneBounds.min.x; x <= sceneBounds.max.x; x++)
            Gizmos.DrawLine(new Vector3(x, 0f, sceneBounds.min.z) + _offset, new Vector3(x, 0f, sceneBounds.max.z) + _offset);

        for (float z = sceneBounds.min.z; z <= sceneBounds.max.z; z++)
            Gizmos.DrawLine(new Vector3(sceneBounds.min.x, 0f, z) + _offset, new Vector3(sceneBounds.max.x, 0f, z) + _offset);
    }

    private class NodeElement
    {
        public IMapObject Object;
        public int Priority;
        public Func<Vector3, bool> CollisionChecker;

        public NodeElement(IMapObject _o, int _priority, Func<Vector3, bool> _collisionChecker = null)
        {
            Object = _o;
            Priority = _priority;
            CollisionChecker = _collisionChecker;
        }
    }

    private class Node
    {
        /// <summary>
        /// Sorted by descending Priority; entries of equal priority keep insertion order.
        /// </summary>
        private readonly List<NodeElement> Objects = new List<NodeElement>();
        public int AreaIndex = -1;

        public void Add(IMapObject _object, int _priority = 0, Func<Vector3, bool> _collisionChecker = null)
        {
            for (int i = 0; i < Objects.Count; i++)
            {
                NodeElement _o = Objects[i];

                // Inserts before the first entry of strictly lower priority, so a new entry goes
                // after existing entries of the same priority.
                if (_priority <= _o.Priority)
                    continue;

                Objects.Insert(i, new NodeElement(_object, _priority, _collisionChecker));
                return;
            }

            Objects.Add(new NodeElement(_object, _priority, _collisionChecker));
        }

        /// <summary>
        /// Removes only the last matching entry, one per recorded add.
        /// </summary>
        public void Remove(IMapObject _object)
        {
            for (int i = Objects.Count - 1; i >= 0; i--)
            {
                if (Objects[i].Object != _object)
                    continue;

                Objects.RemoveAt(i);
                return;
            }
        }

        public int Count => Objects.Count;

        /// <summary>
        /// _depth counts list positions to skip, not priority values. 0 starts at the
        /// highest-priority entry.
        /// </summary>
        public IMapObject GetObject(Vector3 _point, int _depth = 0)
        {
            for (int i = _depth; i < Objects.Count; i++)
            {
                NodeElement _element = Objects[i];

                if (_element == null || _element.Object == null)
                {
                    // Dropped entries are removed in place, and i-- makes the loop revisit the
                    // same index.
                    Objects.RemoveAt(i--);
                    continue;
                }

                if (!_element.Object.IsClickable)
                    continue;

                if (_element.CollisionChecker == null || _element.CollisionChecker.Invoke(_point))
                    return _element.Object;
            }
            return null;
        }

        /// <summary>
        /// Same filtering as GetObject but collects every match in priority order; returns an empty
        /// list when none match.
        /// </summary>
        public List<IMapObject> GetObjects(Vector3 _point, int _depth = 0)
        {
            List<IMapObject> _result = new List<IMapObject>(Objects.Count);

            for (int i = _depth; i < Objects.Count; i++)
            {
                NodeElement _element = Objects[i];

                if (_element == null || _element.Object == null)
                {
                    Objects.RemoveAt(i--);
                    continue;
                }

                if (!_element.Object.IsClickable)
                    continue;

                if (_element.CollisionChecker == null || _element.CollisionChecker.Invoke(_point))
                    _result.Add(_element.Object);
            }

            return _result;
        }
    }

    /// <summary>
    /// X is the grid column along world x and Y the row along world z.
    /// </summary>
    public struct Point
    {
        public int X, Y;

        public Point(int _x, int _y)
        {
            X = _x;
            Y = _y;
        }
    }
}
