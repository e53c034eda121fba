/*
 * Keeps a grid of path cells that sits beside the main road (TheRoad) on a pathfinding graph. A
 * map click either selects a run of path for deletion or, in edit mode, adds a cell. When a cell
 * is added, a Seeker routes from it to the nearest existing path cell or to a cell around a road
 * tile. Each waypoint of that route becomes a RoadPoint; in edit mode it stays unconfirmed, is
 * priced by GetPrice, and is then committed by ConfirmChanges (charged through
 * RoadBuilder.TakeMoney) or rolled back by CancelChanges. Graph node tag 3 marks path cells, and
 * confirmed cells are saved and loaded under the "pathPoints" key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Road;
using UnityEngine;
using Pathfinding;
using System.Linq;
using Mimenia.SDK.GUI;

namespace Mimenia.SDK.Road
{
    [ExecuteInEditMode]
    public class Path : RoadBase
    {
        /// <summary>
        /// Set in Awake, so the most recently awakened Path is the one other code reaches.
        /// </summary>
        public static Path Instance;
        /// <summary>
        /// Edit-mode handles: all are shown while editing and hidden afterwards, and RefreshFlags
        /// only moves the first, so at least one entry is needed.
        /// </summary>
        public RoadFlagBase[] Flags;
        /// <summary>
        /// Its first bubble is the clickable part; PreClick and MapClick both rely on bubbles[0].
        /// </summary>
        public BubbleGroup DeleteButton;

        /// <summary>
        /// Road tiles turned into crosses during the current edit. CancelChanges sets them back to
        /// non-cross, and ConfirmChanges clears the list once the change is paid for.
        /// </summary>
        private List<RoadPoint> RoadCrossPoints = new List<RoadPoint>();

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            // PreClick runs before MapClick, so a click that misses the delete bubble hides it
            // before any new selection is shown.
            GameCamera.instance.preClick += PreClick;
            GameCamera.OnClick += MapClick;
            // Serialize and Deserialize are registered under the same key that they pass to the
            // base serializer.
            PlayerData.SerializationSubscribe("pathPoints", Serialize, Deserialize);
        }

        private void OnDestroy()
        {
            GameCamera.OnClick -= MapClick;
            PlayerData.SerializationUnsubscribe("pathPoints");
        }

        protected override void ReCalPointTypes()
        {
            // Path cells are only retyped this way while a road exists; otherwise the base class
            // computation is used.
            if (TheRoad.Instance != null)
            {
                for (int i = 0; i < Points.Values.Count; i++)
                {
                    // The array is rebuilt from Points on every pass, so it reflects any cells
                    // that were deleted earlier in the loop.
                    var item = Points.Values.ToArray()[i];
                    // Type is built as a bit sum of occupied neighbours: +1 right, +2 left, +4 at
                    // y−CellHeight, +8 at y+CellHeight. For example, neighbours on the left and
                    // right give 1+2 = 3.
                    item.Type = RoadPointType.None;
                    if (HavePoint(item.Point + new Vector2(CellWidth, 0f)))
                        item.Type += 1;
                    if (HavePoint(item.Point + new Vector2(-CellWidth, 0)))
                        item.Type += 2;
                    if (HavePoint(item.Point + new Vector2(0, -CellHeight)))
                        item.Type += 4;
                    if (HavePoint(item.Point + new Vector2(0, CellHeight)))
                        item.Type += 8;
                    // A cross cell lies on a road tile's nodes. Its type is then taken from which
                    // edge of that road tile it touches.
                    if (item.IsCross)
                    {
                        foreach (var road in TheRoad.Instance.Points.Values)
                        {
                            if (road.NodesContainPoint(item))
                            {
                                // Only the cell's first graph node is compared against the road
                                // tile's node list.
                                var node = item.GetPointNodes().First(null);
                                int index = node.NodeIndex;
                                // Indexing up to nodes[8] assumes the road tile has at least nine
                                // nodes. The triples 0/1/2 and 6/7/8 are opposite edges on one
                                // axis, and 0/3/6 and 2/5/8 are opposite edges on the other.
                                List<GraphNode> nodes = road.GetPointNodes();
                                if (road.Type != RoadPointType.CrossLR)
                                {
                                    if (index == nodes[0].NodeIndex || index == nodes[1].NodeIndex || index == nodes[2].NodeIndex)
                                    {
                                        // The cell only becomes an end piece when no road
                                        // continues past that edge; otherwise the next edge is
                                        // tried.
                                        if (!TheRoad.Instance.HavePoint(road.Point + new Vector2(-TheRoad.Instance.CellWidth, 0)))
                                        {
                                            item.Type = RoadPointType.CrossRight;
                                            break;
                                        }
                                    }
                                }
                                if (road.Type != RoadPointType.CrossLR)
                                {
                                    if (index == nodes[6].NodeIndex || index == nodes[7].NodeIndex || index == nodes[8].NodeIndex)
                                    {
                                        if (!TheRoad.Instance.HavePoint(road.Point + new Vector2(TheRoad.Instance.CellWidth, 0)))
                                        {
                                            item.Type = RoadPointType.CrossLeft;
                                            break;
                                        }
                                    }
                                }
                                if (road.Type != RoadPointType.CrossTB)
                                {
                                    if (index == nodes[0].NodeIndex || index == nodes[3].NodeIndex || index == nodes[6].NodeIndex)
                                    {
                                        if (!TheRoad.Instance.HavePoint(road.Point + new Vector2(0, -TheRoad.Instance.CellHeight)))
                                        {
                                            item.Type = RoadPointType.CrossTop;
                                            break;
                                        }
                                    }
                                }
                                if (road.Type != RoadPointType.CrossTB)
                                {
                                    if (index == nodes[2].NodeIndex || index == nodes[5].NodeIndex || index == nodes[8].NodeIndex)
                                    {
                                        if (!TheRoad.Instance.HavePoint(road.Point + new Vector2(0, TheRoad.Instance.CellHeight)))
                                        {
                                            item.Type = RoadPointType.CrossBottom;
                                            break;
                                        }
                                    }
                                }
                                // No open edge was found, so the cell is handed to the road's
                                // PathInside. It is then removed from this path and its tag-3
                                // marking is cleared.
                                TheRoad.Instance.PathInside.Add(item);
                                Delete(new RoadPoint[] { item });
                                DeleteTags(item);
                                break;
                            }
                        }
                    }
                }
                return;
            }
            base.ReCalPointTypes();
        }

        public void MapClickEdit(Vector2 worldPoint)
        {
            // The click position goes through ScreenPointToNavCoord, so the cell snaps to the
            // navigation grid.
            var _point = new RoadPoint(GameCamera.instance.ScreenPointToNavCoord(worldPoint), this);
            if (_point.IsAvailible() && !HavePoint(_point.Point))
            {
                CurrentPoint = _point;
                StartCoroutine(AutomaticBuild());
            }
        }

        private void PreClick()
        {
            Ray ray = Extensions.MouseRay(GameCamera.instance.camera);
            RaycastHit hit;
            // The ray reaches 500 units on the clickable layers. Any click that misses, or hits
            // something other than the delete bubble, hides the button.
            if (!Physics.Raycast(ray, out hit, 500f, LayersManager.clickable) || hit.transform != DeleteButton.bubbles[0].transform)
                DeleteButton.gameObject.SetActive(false);
        }

        public override IEnumerator Delete()
        {
            yield return null;
            // GetLine gives the run of path that the selected CurrentPoint belongs to.
            foreach (RoadPoint p in GetLine(CurrentPoint))
            {
                RemovePoint(p);
                DeleteTags(p);
                // Clearing tag 3 could affect nodes shared with the road, so every road tile's
                // tags are written again after each removal.
                foreach (RoadPoint roadPoint in TheRoad.Instance.Points.Values)
                {
                    TheRoad.Instance.SetTags(roadPoint);
                }
            }
            if (TheRoad.Instance != null)
                TheRoad.Instance.RefreshCrosses();
            ReBuild(true);
        }

        protected override int GetPrice()
        {
            int count = 0;
            // A cell that falls inside any road tile's nodes is free. For example, 5 unconfirmed
            // cells with 2 on road nodes cost 3 × Pack.price.
            foreach (RoadPoint point in UnconfirmedPoints)
            {
                bool neiberhood = false;
                foreach (var road in TheRoad.Instance.Points.Values)
                {
                    if (road.NodesContainPoint(point))
                    {
                        neiberhood = true;
                        break;
                    }
                }
                if (!neiberhood)
                    count++;
            }
            return count * RoadBuilder.Pack.price;
        }

        protected override IEnumerator AutomaticBuild(List<GraphNode> disabledNodes = null)
        {
            yield return null;
            // The route target is the candidate nearest to CurrentPoint, either an existing path
            // cell or one of the cells around a road tile.
            var target = Extensions.First(GetSortedByDistancePoints(CurrentPoint), null);
            // Blocked nodes, such as a house footprint, are made unwalkable only for this search.
            // The callback makes them walkable again.
            if (disabledNodes != null)
                foreach (var node in disabledNodes)
                    node.Walkable = false;
            var seeker = gameObject.GetComponent<Seeker>();
            if (seeker == null) seeker = gameObject.AddComponent<Seeker>();
            // StartPath is asynchronous, so the new cells are added in OnAfterPathFind once the
            // callback fires.
            seeker.StartPath(CurrentPoint.PointToWorld3D, target.PointToWorld3D, p =>
                {
                    if (disabledNodes != null)
                        foreach (var node in disabledNodes)
                            node.Walkable = true;
                    StartCoroutine(OnAfterPathFind(p));
                }
                );
        }

        private IEnumerator OnAfterPathFind(Pathfinding.Path p)
        {
            yield return null;
            // The target can be the clicked cell itself, for instance when it sits next to a road,
            // which gives an empty route. In edit mode the clicked cell is still placed.
            if (p.vectorPath.Count == 0 && EditMode)
                p.vectorPath.Add(CurrentPoint.PointToWorld3D);
            foreach (var pos in p.vectorPath)
            {
                RoadPoint newPoint = new RoadPoint(pos, this);
                // Waypoints that are already path cells or not available are skipped, so a route
                // over existing path adds only the new cells.
                if (!HavePoint(newPoint.Point) && newPoint.IsAvailible())
                {
                    // A nonzero tag on the waypoint's node means it lies on tagged ground, so the
                    // new cell is marked as a cross.
                    var node = newPoint.GetPointNodes().First(null);
                    if (node.Tag != 0)
                        newPoint.IsCross = true;
                    // base.AddPoint is used because this class's AddPoint overload would start
                    // another automatic build.
                    base.AddPoint(newPoint);
                    if (EditMode)
                    {
                        CheckCross(newPoint);
                        UnconfirmedPoints.Add(newPoint);
                    }
                }
            }

            // Outside edit mode, as when building a path for a house, the new cells are confirmed
            // at once.
            if (!EditMode)
                ConfirmChanges();
            else
            {
                UIRoadEditInterface.Instance.UpdateText(GetPrice());
                RefreshFlags();
            }
            ReBuild(true);
        }

        private void MapClick(Transform obj)
        {
            if (!Player.Active.IsCurrent())
                return;

            // Clicks are ignored entirely while the camera restricts them.
            var restricted = (GameCamera.GetRestrictions() & GameCamera.Restrictions.Clicks) != 0;
            if (restricted)
                return;
            Ray ray = Extensions.MouseRay(GameCamera.instance.camera);
            RaycastHit hit;
            // Selection only happens when the click has no target object and the ray hits nothing
            // clickable, meaning bare ground.
            if (obj == null && !Physics.Raycast(ray, out hit, 500f, LayersManager.clickable))
            {
                SelectRoadPart();
                // Cells flagged NotDeleted can be selected but never get a delete button.
                if (CurrentPoint != null && !CurrentPoint.NotDeleted)
                {
                    // Only one delete button is visible at a time, so the road's own button is
                    // hidden first.
                    TheRoad.Instance.DeleteButton.gameObject.SetActive(false);
                    DeleteButton.gameObject.SetActive(true);
                    // PointToWorld is a 2D grid position: its x becomes world x, its y becomes
                    // world z, and the button floats at height 2.
                    DeleteButton.transform.position = new Vector3(CurrentPoint.PointToWorld.x, 2.0f, CurrentPoint.PointToWorld.y);
                    DeleteButton.bubbles[0].GetComponent<BubbleButton>().onClick +=
                        delegate
                        {
                            UIConfirmAction.Instance.Open();
                            // Confirming starts the Delete coroutine and hides the button,
                            // cancelling only hides it, and DeleteRoadTag is passed along to the
                            // dialog.
                            UIConfirmAction.Instance.Init(delegate
                                    {
                                        StartCoroutine(Delete());
                                        DeleteButton.gameObject.SetActive(false);
                                    }, delegate
                                    {
                                        DeleteButton.gameObject.SetActive(false);
                                    }, DeleteRoadTag);
                        };
                }
            }
        }

        public void AddPoint(Vector3 worldPoint)
        {
            AddPoint(new RoadPoint(worldPoint, this));
        }

        public void AddPoint(RoadPoint newPoint, bool _automaticBuild = true)
        {
            // Cells that are unavailable or already present are ignored, and CurrentPoint is left
            // as it was.
            if (newPoint.IsAvailible() && !HavePoint(newPoint.Point))
            {
                CurrentPoint = newPoint;
                if (_automaticBuild)
                    StartCoroutine(AutomaticBuild());
                else
                {
                    List<GraphNode> nodes = newPoint.GetPointNodes();
                    // A cell with no graph nodes is dropped, and edit mode is not switched on.
                    if (nodes.Count == 0)
                        return;
                    var node = nodes.First(null);
                    if (node.Tag != 0)
                        newPoint.IsCross = true;
                    base.AddPoint(newPoint);
                    if (EditMode)
                    {
                        CheckCross(newPoint);
                        UnconfirmedPoints.Add(newPoint);
                    }
                    ReBuild(true);
                    RefreshFlags();
                    UIRoadEditInterface.Instance.UpdateText(GetPrice());
                }
                // Adding the first cell outside edit mode opens the edit interface. EditModeOn
                // needs CurrentPoint, which was set just above.
                if (!EditMode)
                    EditModeOn();
            }
        }

        public void Delete(IEnumerable<RoadPoint> points)
        {
            foreach (RoadPoint item in points)
            {
                RemovePoint(item);
            }
            // Rebuilds once after all removals instead of once per cell.
            ReBuild(true);
        }

        public void DeleteAll()
        {
            CurrentPoint = null;
            foreach (var road in Points.Values)
            {
                // Tags are cleared before base.Init resets the cells to InitPoints, while the old
                // cells are still in Points.
                DeleteTags(road);
            }
            if (TheRoad.Instance != null)
                TheRoad.Instance.RefreshCrosses();
            base.Init(InitPoints);
            ReBuild(true);
        }

        protected override void EditModeOn()
        {
            // Without a selected cell nothing is opened or subscribed, and EditModeOff still
            // unsubscribes without harm.
            if (CurrentPoint != null)
            {
                // While editing, background clicks add cells through MapClickEdit. EditModeOff
                // removes this handler.
                WindowBackground.Instance.MapClick += MapClickEdit;
                UIRoadEditInterface.Instance.Open();
                UIRoadEditInterface.Instance.Init(delegate
                        {
                            ConfirmChanges();
                        }, CancelChanges);

                foreach (var flag in Flags)
                    flag.gameObject.SetActive(true);
            }
        }

        protected override void EditModeOff()
        {
            UIRoadEditInterface.Instance.Close(false);
            WindowBackground.Instance.MapClick -= MapClickEdit;

            foreach (var flag in Flags)
                flag.gameObject.SetActive(false);
        }

        protected override void CheckCross(RoadPoint targetPoint)
        {
            if (TheRoad.Instance != null)
            {
                foreach (var road in TheRoad.Instance.Points.Values)
                {
                    // Only road tiles whose nodes cover the new path cell are considered for
                    // becoming crosses.
                    if (road.NodesContainPoint(targetPoint))
                    {
                        bool neiberhood = false;
                        foreach (var _road in TheRoad.Instance.Points.Values)
                        {
                            if (road.NodesContainPoint(_road))
                            {
                                neiberhood = true;
                                break;
                            }
                        }
                        if (neiberhood)
                            if (!road.IsCross)
                            {
                                // Only straight road tiles are turned into crosses. Each one is
                                // recorded so that CancelChanges can revert it.
                                if (road.Type == RoadPointType.LineLR || road.Type == RoadPointType.LineUD)
                                {
                                    road.IsCross = true;
                                    RoadCrossPoints.Add(road);
                                    TheRoad.Instance.ReBuild(true);
                                }
                            }
                    }
                }
            }
        }

        protected override void RefreshFlags()
        {
            Flags[0].MoveToDefault();
        }

        public override void ConfirmChanges(bool forced = false)
        { 
            ReBuild(true);
            int price = 0;
            // The same count as GetPrice, but without the Pack.price multiplier. For example, 4
            // new cells with 1 on road nodes gives 3.
            foreach (RoadPoint newPoint in UnconfirmedPoints)
            {
                price++;
                foreach (var road in TheRoad.Instance.Points.Values)
                {
                    if (road.NodesContainPoint(newPoint))
                    {
                        price--;
                        break;
                    }
                }
            }
            // If TakeMoney returns false, nothing is committed here. The delegate it receives
            // comes back with forced = true, which skips the charge, and CancelChanges is its
            // rollback.
            if (forced || RoadBuilder.TakeMoney(price, delegate()
                {
                    ConfirmChanges(true);
                }, CancelChanges))
            {
                foreach (RoadPoint roadCross in RoadCrossPoints)
                {
                    roadCross.IsCross = true;
                }
                // Once the change is paid for, the crosses become permanent, so the list is
                // emptied and a later cancel cannot undo them.
                RoadCrossPoints.Clear();

                if (TheRoad.Instance != null)
                    TheRoad.Instance.RefreshCrosses();

                EditModeOff();

                base.ConfirmChanges();
            }
        }

        public override void CancelChanges()
        {
            // Undoes every cross made during this edit before the base class drops the unconfirmed
            // cells.
            foreach (RoadPoint roadCross in RoadCrossPoints)
            {
                roadCross.IsCross = false;
            }
            RoadCrossPoints.Clear();
            if (TheRoad.Instance != null)
                TheRoad.Instance.ReBuild(true);
            base.CancelChanges();

            EditModeOff();
            ReBuild(true);
        }

        /// <summary>
        /// Returns true if any of the four neighbouring path tiles lies outside every road tile's
        /// nodes. The check is repeated for every road tile, and false is returned when no road
        /// exists.
        /// </summary>
        public override bool HaveNeiberhoods(RoadPoint pathPoint)
        {
            if (TheRoad.Instance != null && TheRoad.Instance.Points != null)
            {
                foreach (var road in TheRoad.Instance.Points.Values)
                {
                    // Neighbours are looked up by their PointAddress key in Points. Road coverage
                    // is checked against all road tiles, not only the tile in the loop.
                    string addr = PointAddress(pathPoint.Point + new Vector2(CellWidth, 0));
                    if (Points.ContainsKey(addr) && !TheRoad.Instance.Points.Values.Any(r => r.NodesContainPoint(Points[addr])))
                        return true;

                    addr = PointAddress(pathPoint.Point + new Vector2(-CellWidth, 0));
                    if (Points.ContainsKey(addr) && !TheRoad.Instance.Points.Values.Any(r => r.NodesContainPoint(Points[addr])))
                        return true;

                    addr = PointAddress(pathPoint.Point + new Vector2(0, -CellHeight));
                    if (Points.ContainsKey(addr) && !TheRoad.Instance.Points.Values.Any(r => r.NodesContainPoint(Points[addr])))
                        return true;

                    addr = PointAddress(pathPoint.Point + new Vector2(0, CellHeight));
                    if (Points.ContainsKey(addr) && !TheRoad.Instance.Points.Values.Any(r => r.NodesContainPoint(Points[addr])))
                        return true;

                }
            }
            // Also reached when Points is null, or when every neighbouring cell is either missing
            // or covered by a road tile.
            return false;
        }

        protected override RoadPoint[] GetSortedByDistancePoints(RoadPoint currentPoint)
        {
            // Without a current point there is nothing to measure from, so no candidates are
            // returned.
            if (currentPoint == null)
                return new RoadPoint[0];
            List<RoadPoint> list = new List<RoadPoint>();
            list.AddRange(Points.Values);
            if (TheRoad.Instance != null && TheRoad.Instance.Points != null)
            {
                // Each road tile adds the nine cells of the 3×3 block centred on it as extra
                // targets, whether or not they hold path.
                foreach (var road in TheRoad.Instance.Points.Values)
                    for (float xOffset = -CellWidth; xOffset <= CellWidth; xOffset += CellWidth)
                        for (float yOffset = -CellHeight; yOffset <= CellHeight; yOffset += CellHeight)
                        {
                            Vector3 newPoint = new Vector3(road.PointToWorld.x + xOffset, 0, road.PointToWorld.y + yOffset);
                            list.Add(new RoadPoint(newPoint, this));
                        }
            }
            //swap algoritm
            for (int i = 0; i < list.Count - 1; i++)
            {
                // Bubble sort by distance to currentPoint, in ascending order. The strict > keeps
                // ties in insertion order, so existing path cells come before road cells at equal
                // distance. For example, distances 3, 1, 2 end up as 1, 2, 3.
                for (int j = 0; j < list.Count - i - 1; j++)
                    if (Vector2.Distance(list[j].Point, currentPoint.Point) > Vector2.Distance(list[j + 1].Point, currentPoint.Point))
                    {
                        RoadPoint temp = list[j];
                        list[j] = list[j + 1];
                        list[j + 1] = temp;
                    }
            }
            return list.ToArray();
        }

        public override void SetTags(RoadPoint pPoint)
        {
            List<GraphNode> nodes = pPoint.GetPointNodes();
            // Only a cell covering exactly one node is tagged. An OF_TIER1 tag is never
            // overwritten.
            if (nodes.Count == 1 && nodes[0].Tag != (uint) NodeTag.OF_TIER1)
                nodes[0].Tag = 3;
        }

        protected override void DeleteTags(RoadPoint roadPoint)
        {
            // Only tag value 3, the one SetTags writes, is reset to 0; road and other tags stay as
            // they are.
            List<GraphNode> nodes = roadPoint.GetPointNodes();
            foreach (var node in nodes)
            {
                if (node.Tag == 3)
                    node.Tag = 0;
            }
        }
       
        public IEnumerator BuildPathForHouse(List<GraphNode> disabledNodes, Vector3 entrace)
        {
            yield return null;
            // Path cells inside the house footprint are removed first so that the new route can
            // replace them.
            Delete(FindRoadInNodes(disabledNodes));
            RoadPoint newPoint = new RoadPoint(entrace, this);
            // If the entrance cell is unavailable, the route starts from the first walkable node
            // of the footprint instead.
            if (!newPoint.IsAvailible())
            {
                foreach (var node in disabledNodes)
                {
                    if (node.Walkable)
                    {
                        newPoint = new RoadPoint((Vector3)node.position, this);
                        break;
                    }
                }
            }
            if (!HavePoint(newPoint.Point))
            {
                CurrentPoint = newPoint;
                // The footprint nodes are blocked during the search, so the route cannot cross the
                // house.
                StartCoroutine(AutomaticBuild(disabledNodes));
            }
        }

        public  JsonObject Serialize(Player player)
        {
            // Unconfirmed cells are left out, so edits that are still pending are never saved.
            var list = Points.Values.ToList();
            foreach (var point in UnconfirmedPoints)
                list.Remove(point);
            return Serialize(list.ToArray(), "pathPoints");
        }

        public void Deserialize(Player player, JsonObject _data)
        {
            base.Deserialize(_data, "pathPoints");
            // Tags live on the graph nodes and are not saved, so they are written again for every
            // loaded cell.
            foreach (var point in Points.Values)
                SetTags(point);
            DeleteButton.gameObject.SetActive(false);
            ReBuild(true);
        }
    }
}
