/*
 * Describes one road cell and how a tile is drawn for a given cell type. RoadPoint keeps a
 * position relative to its road, snaps world positions onto the road grid, and asks the
 * pathfinding grid graph for the nodes under the cell. It caches those nodes for the availability
 * and overlap checks.
 */
using Mimenia.SDK.Buildings;
using Pathfinding;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Road
{
    [Serializable]
    public class RoadPointSettings
    {
        [SerializeField]
        string Name;
        /// <summary>
        /// Matched against a cell's Type by RoadBase to pick this sprite and orientation.
        /// </summary>
        public RoadPointType Type;
        public Sprite sprite;
        public bool rotateRight;
        public bool rotateLeft;
        public bool flipX;
        public bool flipY;
    }

    [Serializable]
    public class RoadPoint
    {
        public Vector2 Point;
        public bool IsCross;
        public bool NotDeleted;
        public RoadPointType Type;
        private List<GraphNode> nodes;

        /// <summary>
        /// Snaps the world XZ position to the nearest cell centre of the road's grid and stores it
        /// relative to the road. Example: road at x 10, CellWidth 2, world x 13.3; n goes 0, 1, 2
        /// until 10+2n is within 1 of 13.3, giving 14, which is stored as 4. Rounding to one
        /// decimal trims float noise.
        /// </summary>
        public RoadPoint(Vector3 worldPoint, RoadBase road)
        {
            Road = road;
            Vector2 offset = Road.transform.localPosition.xz();

            float cell = Road.CellWidth;
            Vector2 converted = worldPoint.xz();

            if ((converted.x - offset.x) % cell != 0)
            {
                int n = 0;
                while (Math.Abs(converted.x - (offset.x + n * cell)) > Road.CellWidth / 2)
                {
                    if (offset.x < converted.x)
                        n++;
                    else
                        n--;
                }
                converted.x = offset.x + n * cell;
            }

            cell = Road.CellHeight;
            if ((converted.y - offset.y) % cell != 0)
            {
                int n = 0;
                while (Math.Abs(converted.y - (offset.y + n * cell)) > Road.CellHeight / 2)
                {
                    if (offset.y < converted.y)
                        n++;
                    else
                        n--;
                }
                converted.y = offset.y + n * cell;
            }

            Point = new Vector2((float)Math.Round(converted.x - offset.x, 1), (float)Math.Round(converted.y - offset.y, 1));
        }
        /// <summary>
        /// Takes the point as a road-relative coordinate without snapping.
        /// </summary>
        public RoadPoint(Vector2 point, RoadBase road)
        {
            Road = road;
            Point = point;
        }
        public RoadBase Road { get; set; }
        public Vector2 PointToWorld { get { return new Vector2(Road.transform.localPosition.x + Point.x, Road.transform.localPosition.z + Point.y); } }
        public Vector3 PointToWorld3D { get { return new Vector3(Road.transform.localPosition.x + Point.x, 0, Road.transform.localPosition.z + Point.y); } }

        /// <summary>
        /// False if any covered node is untagged and holds an object or lies in area -1, is
        /// unwalkable, lies in area -1 while the cell has no neighbours, or sits in an area that
        /// AreaManager reports as locked. A cell with no nodes counts as available.
        /// </summary>
        public bool IsAvailible()
        {
            var nodes = GetPointNodes();
            bool available = true;
            foreach (var node in nodes)
            {
                if ((node.Tag == 0 && (node.mapObject != null || node.area == -1))
                    || !node.Walkable || (!Road.HaveNeiberhoods(this) && node.area == -1)
                    || !AreaManager.GetUnlocked(node.area))
                {
                    available = false;
                }
            }
            return available;
        }
        public Rect GetPointRect()
        {
            return new Rect(Point.x-Road.CellWidth/2, Point.y- Road.CellHeight / 2, Road.CellWidth, Road.CellHeight);
        }
        public Rect GetPointWorldRect()
        {
            return new Rect(PointToWorld.x - Road.CellWidth / 2, PointToWorld.y - Road.CellHeight / 2, Road.CellWidth, Road.CellHeight);
        }
        /// <summary>
        /// Queries the grid graph once for nodes inside a one-cell box around the centre and caches
        /// the list. If the graph is not reachable, the NullReferenceException yields an empty list
        /// that is not cached, so later calls try again.
        /// </summary>
        public List<GraphNode> GetPointNodes()
        {
            if (nodes != null)
            {
                return nodes;
            }
            try
            {
                nodes = AstarPath.active.astarData.gridGraph.GetNodesInArea(new Bounds(new Vector3(PointToWorld.x, 0, PointToWorld.y), new Vector3(Road.CellWidth, 1, Road.CellHeight)));
                return nodes;
            }
            catch(NullReferenceException e)
            {
                return new List<GraphNode>();
            }
            
        }
        /// <summary>
        /// True when the two cells share at least one graph node; false if either cell has none.
        /// </summary>
        public bool NodesContainPoint(RoadPoint roadPoint)
        {
            var otherNodes = roadPoint.GetPointNodes();
            var ownNodes = GetPointNodes();
            
            if(otherNodes.Count == 0 || ownNodes.Count == 0)
            {
                return false;
            }

            foreach (var node in otherNodes)
            {
                if(ownNodes.Contains(node))
                {
                    return true;
                }
            }

            return false;
        }
        public bool NodesContainPoint(Vector2 point, RoadBase road)
        {
            return NodesContainPoint(new RoadPoint(point, road));
        }
    }
}
