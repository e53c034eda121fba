/*
 * Keeps a grid road as a dictionary of cells, keyed by their truncated integer coordinates, and
 * draws it into the MeshFilter's mesh as one quad per cell. Cells come in through Init,
 * Deserialize, ForceAddText or AutomaticBuild. During ReBuild, ReCalPointTypes turns each cell's
 * four orthogonal neighbours into a type, and that type picks a sprite and orientation from
 * Settings. Cells added while editing are tracked in UnconfirmedPoints until ConfirmChanges tags
 * navigation nodes for all cells or CancelChanges drops them again. Subclasses supply pricing,
 * tagging, crossing checks, flags and deletion through the abstract members.
 */
using Mimenia.SDK.Buildings;
using Mimenia.SDK.Fences;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Road
{
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    public abstract class RoadBase : MonoBehaviour
    {
        protected const string DeleteRoadTag = "delete_road";

        /// <summary>
        /// Created lazily by ReBuild, written into the MeshFilter's shared mesh, then reused and
        /// cleared on each rebuild.
        /// </summary>
        private Mesh _mesh;
        /// <summary>
        /// Neighbour lookups add exactly this step to a cell's coordinates, so they only find cells
        /// that sit on this grid.
        /// </summary>
        public float CellWidth;
        public float CellHeight;
        /// <summary>
        /// Fallback cells used when saved data has no entry for the key, and the source of the Type
        /// and NotDeleted overrides applied after loading.
        /// </summary>
        public RoadPoint[] InitPoints;

        [SerializeField]
        public RoadPointSettings[] Settings;
        public abstract IEnumerator Delete();
        public abstract void SetTags(RoadPoint roadPoint);
        protected abstract int GetPrice();
        protected abstract void CheckCross(RoadPoint roadPoint);
        protected abstract void RefreshFlags();
        protected abstract void EditModeOn();
        protected abstract void EditModeOff();

        /// <summary>
        /// Keyed by PointAddress, so two cells whose coordinates truncate to the same integers
        /// share one slot and the later one wins.
        /// </summary>
        public Dictionary<string, RoadPoint> Points = new Dictionary<string, RoadPoint>();
        [HideInInspector]
        public List<RoadPoint> UnconfirmedPoints = new List<RoadPoint>();

        public RoadPoint CurrentPoint { get; set; }
        /// <summary>
        /// True only while the road edit UI singleton exists and is active, so it follows the UI
        /// rather than any state kept here.
        /// </summary>
        public bool EditMode
        {
            get
            {
                return ((UIRoadEditInterface.Instance != null) && (UIRoadEditInterface.Instance.isActiveAndEnabled));
            }
        }
        public EntityRoadBuilder RoadBuilder { get; set; }


        /// <summary>
        /// Resets the road to the given cells and points each cell's Road back at this road; null
        /// or empty input leaves the road empty, and a repeated address keeps the last cell.
        /// </summary>
        public virtual void Init(IList<RoadPoint> pPoints)
        {
            Points.Clear();

            if (pPoints == null || pPoints.Count == 0)
            {
                return;
            }

            foreach (var point in pPoints)
            {
                point.Road = this;
                AddPoint(point);
            }
        }
        /// <summary>
        /// Builds cells straight from the vectors with no snapping to the grid, so the values are
        /// taken as local cell coordinates as they stand.
        /// </summary>
        public virtual void Init(Vector2[] pPoints)
        {
            Points.Clear();

            if (pPoints == null || pPoints.Length == 0)
            {
                return;
            }

            foreach (var point in pPoints)
            {
                var newPoint = new RoadPoint(point, this);
                AddPoint(newPoint);
            }
        }
        /// <summary>
        /// Adds the cell at the point's address, or replaces the one already there; null is
        /// ignored.
        /// </summary>
        public void AddPoint(RoadPoint pPoint)
        {
            if (pPoint == null)
            {
                return;
            }
            Points[PointAddress(pPoint.Point)] = pPoint;
        }
        protected void RemovePoint(RoadPoint pPoint)
        {
            if (pPoint == null)
            {
                return;
            }
            Points.Remove(PointAddress(pPoint.Point));
        }

        /// <summary>
        /// Collects the straight run of cells through the given one, stopping at junctions, for
        /// highlighting. A null or NotDeleted start gives an empty list. If the start has a left or
        /// right neighbour the run goes horizontally, otherwise vertically; each step goes on while
        /// the next cell exists, is not NotDeleted and has no neighbour across the run. Example
        /// with CellWidth 1: cells (0,0), (1,0), (2,0), (2,1) and start (0,0) give (0,0), (1,0),
        /// because (2,1) above (2,0) stops the walk.
        /// </summary>
        public List<RoadPoint> GetLine(RoadPoint roadPoint)
        {
            var result = new List<RoadPoint>();
            if (roadPoint == null || roadPoint.NotDeleted)
            {
                return result;
            }
            // The start cell is always first in the list, even when it is itself a junction.
            result.Add(roadPoint);
            RoadPoint newPoint;

            if (HavePoint(roadPoint.Point + Vector2.left * CellWidth) || HavePoint(roadPoint.Point + Vector2.right * CellWidth))
            {
                newPoint = new RoadPoint(roadPoint.Point + Vector2.left * CellWidth, this);
                // newPoint is freshly built here, so the NotDeleted flag is read from the stored
                // cell at its address.
                while (HavePoint(newPoint.Point) && !Points[PointAddress(newPoint.Point)].NotDeleted && !HavePoint(newPoint.Point + Vector2.up * CellHeight) && !HavePoint(newPoint.Point + Vector2.down * CellHeight))
                {
                    result.Add(newPoint);
                    newPoint = new RoadPoint(newPoint.Point + Vector2.left * CellWidth, this);
                }
                // Walks the other way from the start, so the list holds the start, then the left
                // run, then the right run, rather than grid order.
                newPoint = new RoadPoint(roadPoint.Point + Vector2.right * CellWidth, this);
                while (HavePoint(newPoint.Point) && !Points[PointAddress(newPoint.Point)].NotDeleted && !HavePoint(newPoint.Point + Vector2.up * CellHeight) && !HavePoint(newPoint.Point + Vector2.down * CellHeight))
                {
                    result.Add(newPoint);
                    newPoint = new RoadPoint(newPoint.Point + Vector2.right * CellWidth, this);
                }
            }
            else
            {
                newPoint = new RoadPoint(roadPoint.Point + Vector2.up * CellWidth, this);
                while (HavePoint(newPoint.Point) && !Points[PointAddress(newPoint.Point)].NotDeleted && !HavePoint(newPoint.Point + Vector2.right * CellHeight) && !HavePoint(newPoint.Point + Vector2.left * CellHeight))
                {
                    result.Add(newPoint);
                    newPoint = new RoadPoint(newPoint.Point + Vector2.up * CellHeight, this);
                }
                newPoint = new RoadPoint(roadPoint.Point + Vector2.down * CellHeight, this);
                while (HavePoint(newPoint.Point) && !Points[PointAddress(newPoint.Point)].NotDeleted && !HavePoint(newPoint.Point + Vector2.right * CellHeight) && !HavePoint(newPoint.Point + Vector2.left * CellHeight))
                {
                    result.Add(newPoint);
                    newPoint = new RoadPoint(newPoint.Point + Vector2.down * CellHeight, this);
                }
            }
            return result;
        }
        /// <summary>
        /// Picks the cell under the cursor as CurrentPoint, which becomes null when no cell is
        /// there, and highlights the run that GetLine finds from it.
        /// </summary>
        protected void SelectRoadPart()
        {
            RoadPoint result = null;
            var dPoint = GameCamera.instance.ScreenPointToNavCoord();
            result = GetRoadPoint(dPoint);
            CurrentPoint = result;

            if (result != null)
            {
                var res = GetLine(result).ToArray();

                if (res.Length > 0)
                {
                    RoadHighlight.instance.HighlightLine(res);
                }
            }
        }
        /// <summary>
        /// Sets the tag of every grid node the cell covers back to 0, which FindRoadInNodes and
        /// RoadPoint.IsAvailible read as untagged.
        /// </summary>
        protected virtual void DeleteTags(RoadPoint roadPoint)
        {
            var nodes = roadPoint.GetPointNodes();
            foreach (var node in nodes)
            {
                node.Tag = 0;
            }
        }
        /// <summary>
        /// Waits one frame, then takes the cells of the path from GetRoadForPoint that are not on
        /// the road yet. Each one is added, checked for crossings and recorded as unconfirmed; then
        /// the mesh is redrawn, the price text is updated and the flags are refreshed. Cells
        /// already present are skipped, so they never land in UnconfirmedPoints and CancelChanges
        /// never removes them.
        /// </summary>
        protected virtual IEnumerator AutomaticBuild(List<GraphNode> disabledNodes = null)
        {
            yield return null;
            List<RoadPoint> points = GetRoadForPoint();

            if (points != null)
            {
                foreach (var nPoint in points)
                {
                    if(!HavePoint(nPoint.Point))
                    {
                        AddPoint(nPoint);
                        CheckCross(nPoint);
                        UnconfirmedPoints.Add(nPoint);
                    }
                }
            }
            
            ReBuild();
            UIRoadEditInterface.Instance.UpdateText(GetPrice());
            RefreshFlags();
        }
        /// <summary>
        /// Casts each coordinate to int, which truncates toward zero: (2.6, -1.4) gives "2_-1", and
        /// so does (2.1, -1.9).
        /// </summary>
        protected string PointAddress(Vector2 pPoint)
        {
            return ((int)pPoint.x).ToString() + '_' + ((int)pPoint.y).ToString();
        }
        /// <summary>
        /// Shows a tile at the point at once, as a reveal lays the road wave by wave.
        /// </summary>
        public void ForceAddText(Vector2 pPoint)
        {
            AddPoint(new RoadPoint(pPoint, this));
            ReBuild();
        }
        /// <summary>
        /// Redraws the road with the tiles it holds; false when it holds none, which ends a reveal.
        /// </summary>
        public bool InitText()
        {
            ReBuild();
            return Points.Count > 0;
        }
        /// <summary>
        /// Exact key lookup, so the point must truncate to the same integers as a stored cell.
        /// </summary>
        public bool HavePoint(Vector2 pPoint)
        {
            return Points.ContainsKey(PointAddress(pPoint));
        }

        /// <summary>
        /// Snaps the world position to a cell, then scans every stored cell for that coordinate
        /// using Unity's Vector2 equality, which tolerates tiny float differences; returns null
        /// when none matches.
        /// </summary>
        protected RoadPoint GetRoadPoint(Vector3 worldPoint)
        {
            var mousePoint = new RoadPoint(worldPoint, this);
            foreach (var point in Points.Values)
            {
                if (point.Point == mousePoint.Point)
                {
                    return point;
                }
            }
            return null;
        }
        /// <summary>
        /// Encodes each cell's neighbours as a bit sum: +x adds 1, -x adds 2, -y adds 4 and +y adds
        /// 8. A cell with neighbours to its right and above gets 9; a lone cell gets None.
        /// CrossRailway cells are skipped, so their type survives every rebuild.
        /// </summary>
        protected virtual void ReCalPointTypes()
        {
            foreach (var point in Points.Values)
            {
                if(point.Type == RoadPointType.CrossRailway)
                {
                    continue;
                }
                point.Type = RoadPointType.None;
                if (HavePoint(point.Point + new Vector2(CellWidth, 0)))
                    point.Type += 1;
                if (HavePoint(point.Point + new Vector2(-CellWidth, 0)))
                    point.Type += 2;
                if (HavePoint(point.Point + new Vector2(0, -CellHeight)))
                    point.Type += 4;
                if (HavePoint(point.Point + new Vector2(0, CellHeight)))
                    point.Type += 8;
            }
        }

        /// <summary>
        /// Returns the first setting whose Type matches the cell and falls back to the first entry,
        /// so Settings must hold at least one element.
        /// </summary>
        private RoadPointSettings GetPointSetting(RoadPointSettings[] Settings, RoadPoint pPoint)
        {
            foreach (var Setting in Settings)
                if (Setting.Type == pPoint.Type)
                    return Setting;
            return Settings[0];
        }
        /// <summary>
        /// Bubble-sorts all cells by distance to the given one, nearest first; with n cells this
        /// takes about n² comparisons.
        /// </summary>
        protected virtual RoadPoint[] GetSortedByDistancePoints(RoadPoint currentPoint)
        {
            RoadPoint[] arr = new RoadPoint[Points.Count];
            Points.Values.CopyTo(arr, 0);

            for (int i = 0; i < arr.Length - 1; i++)
            {
                for (int j = 0; j < arr.Length - i - 1; j++)
                {
                    if (Vector2.Distance(arr[j].Point, currentPoint.Point) > Vector2.Distance(arr[j + 1].Point, currentPoint.Point))
                    {
                        var el = arr[j];
                        arr[j] = arr[j + 1];
                        arr[j + 1] = el;
                    }
                }
            }

            return arr;
        }
        /// <summary>
        /// True when any of the four orthogonal neighbours exists; diagonal cells do not count.
        /// </summary>
        public virtual bool HaveNeiberhoods(RoadPoint roadPoint)
        {
            if (HavePoint(roadPoint.Point + new Vector2(CellWidth, 0)) || HavePoint(roadPoint.Point + new Vector2(-CellWidth, 0)) || HavePoint(roadPoint.Point + new Vector2(0, -CellHeight)) || HavePoint(roadPoint.Point + new Vector2(0, CellHeight)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// For each tagged node, adds every cell whose nodes include it. A cell covering several
        /// tagged nodes appears once per node, and untagged nodes are ignored.
        /// </summary>
        public virtual List<RoadPoint> FindRoadInNodes(List<GraphNode> nodes)
        {
            List<RoadPoint> points = new List<RoadPoint>();
            var roadNodes = nodes;


            foreach (var node in roadNodes)
            {

                if (node.Tag != 0)
                {
                    foreach (var point in Points.Values)
                    {
                        if (point.GetPointNodes().Contains(node))
                        {
                            points.Add(point);
                        }
                    }
                }
            }

            return points;
        }
        /// <summary>
        /// Builds the cells to add for CurrentPoint. The road's cells are sorted by distance to it,
        /// the element First(null) returns from that array becomes RoadSearcher's start, and the
        /// searcher is asked for a path to CurrentPoint. The start cell is dropped from the result,
        /// and an empty result becomes just CurrentPoint, so a set CurrentPoint always yields at
        /// least one cell.
        /// </summary>
        protected List<RoadPoint> GetRoadForPoint()
        {
            List<RoadPoint> pointsline = new List<RoadPoint>();

            RoadPoint deletedPoint = null;
            if (CurrentPoint == null)
            {
                return pointsline;
            }
            var pointsDistance = GetSortedByDistancePoints(CurrentPoint);

            if (pointsDistance == null)
            {
                return pointsline;
            }

            deletedPoint = pointsDistance.First(null);
            var finder = new RoadSearcher(this, deletedPoint);
            pointsline = finder.FindPath(CurrentPoint);
            
            if(deletedPoint != null && pointsline.Contains(deletedPoint))
            {
                pointsline.Remove(deletedPoint);
            }

            if(pointsline != null && pointsline.Count == 0)
            {
                pointsline.Add(CurrentPoint);
            }

            return pointsline;
        }

        /// <summary>
        /// Removes every unconfirmed address from Points and forgets them; the mesh keeps showing
        /// those tiles until the next ReBuild.
        /// </summary>
        public virtual void CancelChanges()
        {
            RoadPoint[] arr = new RoadPoint[Points.Count];
            Points.Values.CopyTo(arr, 0);
            foreach (var point in UnconfirmedPoints)
            {
                Points.Remove(PointAddress(point.Point));
            }
            UnconfirmedPoints.Clear();
        }
        /// <summary>
        /// Applies SetTags to every cell, not only the unconfirmed ones, then clears the
        /// unconfirmed list and rebuilds the house fences.
        /// </summary>
        public virtual void ConfirmChanges(bool forced = false)
        {
            foreach (var point in Points.Values)
            {
                SetTags(point);
            }
            UnconfirmedPoints.Clear();
            HouseFenceBuilder.Instance.ReBuild();
        }

        /// <summary>
        /// Regenerates the whole mesh from Points. Each cell adds 4 vertices in the XZ plane at
        /// height 0, 6 triangle indices and 4 UVs, so 10 cells give 40 vertices and 60 indices.
        /// Passing settings replaces Settings for this rebuild and later ones; passing false skips
        /// recomputing neighbour types, so types set elsewhere are kept.
        /// </summary>
        public void ReBuild(bool _autoUpdateTypes = true, RoadPointSettings[] settings = null)
        {
            if(settings != null)
            {
                Settings = settings;
            }
            if (_mesh == null)
            {
                var meshFilter = GetComponent<MeshFilter>();
                meshFilter.sharedMesh = new Mesh();
                _mesh = meshFilter.sharedMesh;
            }
            _mesh.Clear();

            var length = Points.Count;

            if (_autoUpdateTypes)
            {
                ReCalPointTypes();
            }

            Vector3[] newVertices = new Vector3[length * 4];

            int[] newTriangles = new int[length * 6];
            Vector2[] newUVs = new Vector2[length * 4];

            int vertIndex = 0, uvIndex = 0, trienglesIndex = 0;

            foreach (var point in Points.Values)
            {
                // The setting chosen by the cell's type supplies the sprite and orientation, and
                // the cell's rect gives the quad corners. The two triangles below use corners
                // 2-1-0 and 0-3-2 of the BL, BR, TR, TL vertex order.
                var setting = GetPointSetting(Settings, point);
                var pointRect = point.GetPointRect();

                //2 Triangles
                newTriangles[trienglesIndex++] = vertIndex + 2;
                newTriangles[trienglesIndex++] = vertIndex + 1;
                newTriangles[trienglesIndex++] = vertIndex + 0;
                newTriangles[trienglesIndex++] = vertIndex + 0;
                newTriangles[trienglesIndex++] = vertIndex + 3;
                newTriangles[trienglesIndex++] = vertIndex + 2;

                //4 Vertices
                newVertices[vertIndex++] = new Vector3(pointRect.xMin, 0, pointRect.yMin);
                newVertices[vertIndex++] = new Vector3(pointRect.xMax, 0, pointRect.yMin);
                newVertices[vertIndex++] = new Vector3(pointRect.xMax, 0, pointRect.yMax);
                newVertices[vertIndex++] = new Vector3(pointRect.xMin, 0, pointRect.yMax);

                //4 UVs
                Rect uv = SpriteTools.UVs(setting.sprite, Vector2.one * 0.5f);
                // Corners are named after the sprite's UV rectangle and then permuted so the
                // sprite turns or mirrors on the quad.
                var BL = new Vector2(uv.xMin, uv.yMin);
                var BR = new Vector2(uv.xMax, uv.yMin);
                var TR = new Vector2(uv.xMax, uv.yMax);
                var TL = new Vector2(uv.xMin, uv.yMax);

                Vector2 temp;
                // Shifts each corner's UV one step around the quad; rotateLeft shifts the other
                // way, so setting both leaves the UVs as they were.
                if (setting.rotateRight)
                {
                    temp = BL;
                    BL = TL;
                    TL = TR;
                    TR = BR;
                    BR = temp;
                }

                if (setting.rotateLeft)
                {
                    temp = BL;
                    BL = BR;
                    BR = TR;
                    TR = TL;
                    TL = temp;
                }

                // Swaps left and right UVs. It runs after the rotations, so it mirrors the already
                // rotated image; flipY below swaps top and bottom the same way.
                if (setting.flipX)
                {
                    temp = TL;
                    TL = TR;
                    TR = temp;

                    temp = BL;
                    BL = BR;
                    BR = temp;
                }
                if (setting.flipY)
                {
                    temp = TL;
                    TL = BL;
                    BL = temp;

                    temp = TR;
                    TR = BR;
                    BR = temp;
                }

                newUVs[uvIndex++] = BL;
                newUVs[uvIndex++] = BR;
                newUVs[uvIndex++] = TR;
                newUVs[uvIndex++] = TL;
            }
            // Vertices are assigned before triangles because the mesh was just cleared, and
            // triangle indices must refer to vertices that already exist.
            _mesh.vertices = newVertices;
            _mesh.triangles = newTriangles;
            _mesh.uv = newUVs;
            _mesh.RecalculateNormals();
            _mesh.RecalculateBounds();
            _mesh.Optimize();
        }

        /// <summary>
        /// Writes each cell as [x, y, IsCross, NotDeleted] into a JSON array stored under the key;
        /// Type is not written.
        /// </summary>
        protected JsonObject Serialize(RoadPoint[] points, string key)
        {
            var jsonPoints = new JsonArray(points.Length);
            int i = 0;
            foreach (var point in points)
            {
                float[] array = new float[] { point.Point.x, point.Point.y }
                ;
                var jsonPoint = new JsonArray() {
                    array[0],
                    array[1],
                    point.IsCross,
                    point.NotDeleted
                };
                jsonPoints.Add(jsonPoint);
                i++;
            }
            JsonObject jsonObject = new JsonObject();
            jsonObject.Add(key, jsonPoints);
            return jsonObject;
        }
        /// <summary>
        /// Replaces Points with the cells saved under the key. Entries need at least x, y and
        /// IsCross; shorter ones are logged and skipped, and NotDeleted is read only when a fourth
        /// value is present. If the key is missing, the road falls back to InitPoints.
        /// </summary>
        protected virtual void Deserialize(JsonObject _data, string key)
        {
            Points.Clear();
            var jsonPoints = _data.Get<JsonArray>(key);
            if (jsonPoints != null)
            {

                foreach (JsonArray point in jsonPoints)
                {
                    if (point.Count < 3)
                    {
                        Debug.LogError("Error when deserializting the road. Point doesn't have 3 values: " + point);
                        continue;
                    }
                    float _x = point[0].Cast<float>(0f);
                    float _y = point[1].Cast<float>(0f);

                    var newPoint = new RoadPoint(new Vector2(_x, _y), this);
                    newPoint.IsCross = point[2].Cast<bool>(false);
                    if (point.Count > 3)
                    {
                        newPoint.NotDeleted = point[3].Cast<bool>(false);
                    }
                    AddPoint(newPoint);
                }
                // InitPoints then override Type and NotDeleted on saved cells at the same address.
                // That Type lasts through ReBuild only for CrossRailway cells, or when types are
                // not recalculated.
                foreach (var point in InitPoints)
                {
                    if (Points.ContainsKey(PointAddress(point.Point)))
                    {
                        Points[PointAddress(point.Point)].Type = point.Type;
                        Points[PointAddress(point.Point)].NotDeleted = point.NotDeleted;
                    }
                }

            }
            else
            {
                Init(InitPoints);
            }
        }
    }
}
