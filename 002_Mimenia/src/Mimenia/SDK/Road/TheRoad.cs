/*
 * Keeps the player's road as a grid of RoadPoint tiles, adds and removes tiles from map clicks,
 * and writes tags onto the pathfinding nodes under each tile. Outside edit mode, a GameCamera
 * click on open ground selects a road part and may show a delete bubble. AddPoint switches edit
 * mode on, and from then on WindowBackground map clicks feed MapClickEdit. New tiles wait in
 * UnconfirmedPoints until ConfirmChanges takes payment or CancelChanges restores the road, and
 * path tiles cut by new road wait in PathInside so a cancel can return them. Road and Path tiles
 * share graph nodes, so deleting, cancelling and loading also update Path.Instance's crossing
 * flags, tags and build.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Road
{
  [ExecuteInEditMode]
  public class TheRoad : RoadBase
  {
    /// <summary>
    /// Set in Awake; the static GetNearestRoad reads its Points, so calling it while this is still
    /// null throws a NullReferenceException.
    /// </summary>
    public static TheRoad Instance;
    /// <summary>
    /// RefreshFlags indexes entries 0 and 1, so at least two flags are needed.
    /// </summary>
    public RoadFlag[] Flags;
    public BubbleGroup DeleteButton;
    [HideInInspector]
    public List<RoadPoint> PathInside = new List<RoadPoint>();
    /// <summary>
    /// Nodes that AddToSidewalk has tagged; DeleteTags takes them out again.
    /// </summary>
    private List<GraphNode> _sidewalkNodes;

    /// <summary>
    /// Tiles with exactly one orthogonal road neighbour, recomputed on every get: in a straight row
    /// of three tiles only the two outer ones count, since the middle has two neighbours and a lone
    /// tile has none.
    /// </summary>
    public List<RoadPoint> EndPoints
    {
      get
      {
        List<RoadPoint> roadPointList = new List<RoadPoint>();
        foreach (RoadPoint roadPoint in this.Points.Values)
        {
          int num = 0;
          if (this.HavePoint(roadPoint.Point + new Vector2(this.CellWidth, 0.0f)))
            ++num;
          if (this.HavePoint(roadPoint.Point + new Vector2(-this.CellWidth, 0.0f)))
            ++num;
          if (this.HavePoint(roadPoint.Point + new Vector2(0.0f, -this.CellHeight)))
            ++num;
          if (this.HavePoint(roadPoint.Point + new Vector2(0.0f, this.CellHeight)))
            ++num;
          if (num == 1)
            roadPointList.Add(roadPoint);
        }
        return roadPointList;
      }
    }

    /// <summary>
    /// The getter never returns null: a missing list, including one set to null, is replaced by an
    /// empty one on the next read.
    /// </summary>
    public List<GraphNode> SidewalkNodes
    {
      get
      {
        if (this._sidewalkNodes == null)
          this._sidewalkNodes = new List<GraphNode>();
        return this._sidewalkNodes;
      }
      set
      {
        this._sidewalkNodes = value;
      }
    }

    private void Awake()
    {
      TheRoad.Instance = this;
    }

    private void Start()
    {
      GameCamera.instance.preClick += new GameCamera.EventHandler(this.PreClick);
      GameCamera.OnClick += new Action<Transform>(this.MapClick);
      // Saving and loading go through Serialize and Deserialize under the "roadPoints" key.
      PlayerData.SerializationSubscribe<JsonObject>("roadPoints", new PlayerData.SerializatorDelegate<JsonObject>(this.Serialize), new PlayerData.DeserializatorDelegate<JsonObject>(this.Deserialize));
    }

    private void OnDestroy()
    {
      GameCamera.OnClick -= new Action<Transform>(this.MapClick);
      PlayerData.SerializationUnsubscribe("roadPoints");
    }

    /// <summary>
    /// GameCamera.preClick handler: it hides the delete bubble unless the mouse ray hits the
    /// bubble's first button, so a click anywhere else dismisses the bubble.
    /// </summary>
    private void PreClick()
    {
      Ray ray = GameCamera.instance.camera.MouseRay();
      RaycastHit hitInfo;
      if (Physics.Raycast(ray, out hitInfo, 500f, (int) LayersManager.clickable) && hitInfo.transform == this.DeleteButton.bubbles[0].transform)
        return;
      this.DeleteButton.gameObject.SetActive(false);
    }

    private void MapClick(Transform obj)
    {
      // Only clicks on open ground go on: the click is dropped if the active player is not
      // current, if click restrictions are set, if an object was clicked, or if the mouse ray hits
      // anything on the clickable layer within 500 units.
      if (!Player.Active.IsCurrent() || (GameCamera.GetRestrictions() & GameCamera.Restrictions.Clicks) != GameCamera.Restrictions.None || (obj != null || Physics.Raycast(GameCamera.instance.camera.MouseRay(), out RaycastHit _, 500f, (int) LayersManager.clickable)))
        return;
      this.SelectRoadPart();
      // The bubble appears only when a part is selected and its NotDeleted flag is false.
      if (this.CurrentPoint == null || this.CurrentPoint.NotDeleted)
        return;
      this.DeleteButton.gameObject.SetActive(true);
      this.DeleteButton.transform.position = new Vector3(this.CurrentPoint.PointToWorld.x, 2f, this.CurrentPoint.PointToWorld.y);
      // Pressing the bubble opens the confirm dialog; confirming starts the Delete coroutine, and
      // cancelling hides the bubble.
      this.DeleteButton.bubbles[0].GetComponent<BubbleButton>().onClick += (Action) (() =>
      {
        UIConfirmAction.Instance.Init((UnityEngine.Events.UnityAction) (() => this.StartCoroutine(this.Delete())), (UnityEngine.Events.UnityAction) (() => this.DeleteButton.gameObject.SetActive(false)), RoadBase.DeleteRoadTag);
        UIConfirmAction.Instance.Open();
      });
    }

    /// <summary>
    /// In edit mode each map click adds one tile if it is on the map, available and not already on the road.
    /// </summary>
    public void MapClickEdit(Vector2 worldPoint)
    {
      // Uses the default _automaticBuild = true, so after the checks the tile is handled by the
      // AutomaticBuild coroutine.
      this.AddPoint(new RoadPoint(GameCamera.instance.ScreenPointToNavCoord(worldPoint), this));
    }

    protected override int GetPrice()
    {
      // For example, 5 unconfirmed tiles at a pack price of 20 cost 100.
      return this.UnconfirmedPoints.Count * RoadBuilder.Pack.price;
    }

    public static Vector3 GetNearestRoadPoint(GraphNode _node)
    {
      return TheRoad.GetNearestRoadPoint((Vector3) _node.position);
    }

    public static Vector3 GetNearestRoadPoint(Vector3 _point)
    {
      RoadPoint nearestRoad = TheRoad.GetNearestRoad(_point);
      // With no road tiles the input point comes back unchanged.
      return nearestRoad == null ? _point : nearestRoad.PointToWorld3D;
    }

    public static RoadPoint GetNearestRoad(GraphNode _node)
    {
      return TheRoad.GetNearestRoad((Vector3) _node.position);
    }

    /// <summary>
    /// A linear scan over the XZ plane that compares squared distances, which keeps the order
    /// without a square root. The strict &lt; keeps the first tile found on a tie, and null is
    /// returned when there are no tiles. For example, a query at (3,0,4) and a tile at (0,0) give
    /// 25.
    /// </summary>
    public static RoadPoint GetNearestRoad(Vector3 _point)
    {
      Vector2 v = _point.xz();
      RoadPoint roadPoint1 = (RoadPoint) null;
      float num1 = float.MaxValue;
      foreach (RoadPoint roadPoint2 in TheRoad.Instance.Points.Values)
      {
        float num2 = (roadPoint2.PointToWorld - v).sqrMagnitude;
        if ((double) num2 < (double) num1)
        {
          roadPoint1 = roadPoint2;
          num1 = num2;
        }
      }
      return roadPoint1;
    }

    public void AddPoint(Vector3 worldPoint)
    {
      this.AddPoint(new RoadPoint(worldPoint, (RoadBase) this), true);
    }

    public void AddPoint(RoadPoint roadPoint, bool _automaticBuild = true)
    {
      // A tile with no graph nodes (off the map) is dropped, as the path drops it.
      if (roadPoint.GetPointNodes().Count == 0 || !roadPoint.IsAvailible() || this.HavePoint(roadPoint.Point))
        return;
      // CurrentPoint is set first because RefreshFlags and EditModeOn read it; EditModeOn does
      // nothing while it is null.
      this.CurrentPoint = roadPoint;
      if (_automaticBuild)
      {
        this.StartCoroutine(this.AutomaticBuild(null));
      }
      else
      {
        // The tile must be in the grid before CheckCross, which tests neighbours, and before
        // ReBuild, RefreshFlags and the price update.
        base.AddPoint(roadPoint);
        this.CheckCross(roadPoint);
        this.UnconfirmedPoints.Add(roadPoint);
        this.ReBuild(true, null);
        this.RefreshFlags();
        UIRoadEditInterface.Instance.UpdateText(this.GetPrice());
      }
      // Only the first added tile opens the edit interface; later adds find EditMode already on.
      if (this.EditMode)
        return;
      this.EditModeOn();
    }

    public override IEnumerator Delete()
    {
      // Waits one frame, then removes the whole line that GetLine returns for the selected tile,
      // not just that one tile.
      yield return (object) null;
      this.Delete((IEnumerable<RoadPoint>) this.GetLine(this.CurrentPoint));
    }

    /// <summary>
    /// Each tile is removed and its node tags cleared. Path is rebuilt as well because DeleteTags
    /// re-tags the path nodes that lay under the removed tiles.
    /// </summary>
    public void Delete(IEnumerable<RoadPoint> roadPoints)
    {
      foreach (RoadPoint roadPoint in roadPoints)
      {
        this.RemovePoint(roadPoint);
        this.DeleteTags(roadPoint);
      }
      this.ReBuild(true, null);
      if (Path.Instance == null)
        return;
      Path.Instance.ReBuild(true, null);
    }

    /// <summary>
    /// Clears tags only on tiles whose grid position is not among InitPoints, then Init resets the
    /// road to InitPoints, so the initial tiles keep their tags.
    /// </summary>
    public void DeleteAll()
    {
      this.CurrentPoint = (RoadPoint) null;
      foreach (RoadPoint roadPoint in this.Points.Values)
      {
        RoadPoint p = roadPoint;
        bool isInit = false;
        foreach (RoadPoint initPoint in this.InitPoints)
        {
          if (initPoint.Point == p.Point)
            isInit = true;
        }
        if (!isInit)
          this.DeleteTags(p);
      }
      this.Init(this.InitPoints);
      this.ReBuild(true, null);
    }

    protected override void EditModeOn()
    {
      if (this.CurrentPoint == null)
        return;
      WindowBackground.Instance.MapClick += new WindowBackground.MapClickHandler(this.MapClickEdit);
      UIRoadEditInterface.Instance.Open();
      // Confirm goes through ConfirmChanges(false), so payment is requested before the edit is
      // kept.
      UIRoadEditInterface.Instance.Init((UnityEngine.Events.UnityAction) (() => this.ConfirmChanges(false)), new UnityEngine.Events.UnityAction(((RoadBase) this).CancelChanges));
    }

    /// <summary>
    /// Clearing PathInside here means that after a confirm, the path tiles cut by the road stay
    /// deleted.
    /// </summary>
    protected override void EditModeOff()
    {
      UIRoadEditInterface.Instance.Close(false);
      WindowBackground.Instance.MapClick -= new WindowBackground.MapClickHandler(this.MapClickEdit);
      foreach (Component flag in this.Flags)
        flag.gameObject.SetActive(false);
      this.PathInside.Clear();
    }

    /// <summary>
    /// With HaveNeiberhoods(CurrentPoint) true, one flag is centred and the second hidden;
    /// otherwise every flag is shown at its default spot.
    /// </summary>
    protected override void RefreshFlags()
    {
      if (this.HaveNeiberhoods(this.CurrentPoint))
      {
        this.Flags[0].MoveToCenter();
        this.Flags[0].gameObject.SetActive(true);
        this.Flags[1].gameObject.SetActive(false);
      }
      else
      {
        foreach (RoadFlag flag in this.Flags)
        {
          flag.gameObject.SetActive(true);
          flag.MoveToDefault();
        }
      }
    }

    /// <summary>
    /// A path tile whose node lies inside the new tile marks both tiles as crossing. The path tile
    /// is also removed from Path when its first node is the centre node 4, or the edge node facing
    /// an existing road neighbour: 1 for left, 7 for right, 3 for -y, 5 for +y. For example, with
    /// road to the left, a path tile on node 1 is removed, while one on node 3 with no road below
    /// stays but is marked as crossing.
    /// </summary>
    protected override void CheckCross(RoadPoint roadPoint)
    {
      if (Path.Instance == null)
        return;
      foreach (RoadPoint roadPoint1 in Path.Instance.Points.Values)
      {
        if (roadPoint.NodesContainPoint(roadPoint1))
        {
          int nodeIndex = roadPoint1.GetPointNodes().First<GraphNode>((GraphNode) null).NodeIndex;
          if (nodeIndex == roadPoint.GetPointNodes()[4].NodeIndex)
            this.PathInside.Add(roadPoint1);
          if (this.HavePoint(roadPoint.Point + new Vector2(-this.CellWidth, 0.0f)) && nodeIndex == roadPoint.GetPointNodes()[1].NodeIndex)
            this.PathInside.Add(roadPoint1);
          if (this.HavePoint(roadPoint.Point + new Vector2(this.CellWidth, 0.0f)) && nodeIndex == roadPoint.GetPointNodes()[7].NodeIndex)
            this.PathInside.Add(roadPoint1);
          if (this.HavePoint(roadPoint.Point + new Vector2(0.0f, -this.CellHeight)) && nodeIndex == roadPoint.GetPointNodes()[3].NodeIndex)
            this.PathInside.Add(roadPoint1);
          if (this.HavePoint(roadPoint.Point + new Vector2(0.0f, this.CellHeight)) && nodeIndex == roadPoint.GetPointNodes()[5].NodeIndex)
            this.PathInside.Add(roadPoint1);
          roadPoint1.IsCross = true;
          roadPoint.IsCross = true;
        }
      }
      Path.Instance.Delete((IEnumerable<RoadPoint>) this.PathInside.ToArray());
    }

    /// <summary>
    /// Type becomes a neighbour sum: +1 right, +2 left, +4 at -y, +8 at +y. CrossRailway tiles are
    /// skipped. On crossing tiles, LineLR, Left, Right and None become CrossLR, and LineUD, Bottom
    /// and Top become CrossTB; all other sums stay as they are.
    /// </summary>
    protected override void ReCalPointTypes()
    {
      foreach (RoadPoint roadPoint in this.Points.Values)
      {
        if (roadPoint.Type != RoadPointType.CrossRailway)
        {
          roadPoint.Type = RoadPointType.None;
          if (this.HavePoint(roadPoint.Point + new Vector2(this.CellWidth, 0.0f)))
            roadPoint.Type += (byte) 1;
          if (this.HavePoint(roadPoint.Point + new Vector2(-this.CellWidth, 0.0f)))
            roadPoint.Type += (byte) 2;
          if (this.HavePoint(roadPoint.Point + new Vector2(0.0f, -this.CellHeight)))
            roadPoint.Type += (byte) 4;
          if (this.HavePoint(roadPoint.Point + new Vector2(0.0f, this.CellHeight)))
            roadPoint.Type += (byte) 8;
          if (roadPoint.IsCross)
          {
            if (roadPoint.Type == RoadPointType.LineLR || roadPoint.Type == RoadPointType.Left || (roadPoint.Type == RoadPointType.Right || roadPoint.Type == RoadPointType.None))
              roadPoint.Type = RoadPointType.CrossLR;
            if (roadPoint.Type == RoadPointType.LineUD || roadPoint.Type == RoadPointType.Bottom || roadPoint.Type == RoadPointType.Top)
              roadPoint.Type = RoadPointType.CrossTB;
          }
        }
      }
    }

    /// <summary>
    /// Nodes tagged 3, the value DeleteTags gives path nodes, keep that tag but still join the
    /// sidewalk list, which holds each node once.
    /// </summary>
    private void AddToSidewalk(GraphNode node)
    {
      if (node.Tag != (uint) 3)
        node.Tag = (uint) NodeTag.OF_TIER1;
      if (this.SidewalkNodes.Contains(node))
        return;
      this.SidewalkNodes.Add(node);
    }

    /// <summary>
    /// Only tiles with nine nodes are tagged, and the corners 0, 2, 6 and 8 are always sidewalk. On
    /// a crossing, CrossTB puts tag 4 on nodes 1 and 7 and tag 1 on 3 and 5, CrossLR does the
    /// reverse, and other crossing types change only the centre. Off a crossing, each edge node
    /// gets tag 1 if road continues on that side and becomes sidewalk if not: a tile with road only
    /// to its right gets tag 1 on node 7, with 1, 3 and 5 as sidewalk.
    /// </summary>
    public override void SetTags(RoadPoint pPoint)
    {
      List<GraphNode> pointNodes = pPoint.GetPointNodes();
      if (pointNodes.Count != 9)
        return;
      this.AddToSidewalk(pointNodes[0]);
      this.AddToSidewalk(pointNodes[2]);
      this.AddToSidewalk(pointNodes[6]);
      this.AddToSidewalk(pointNodes[8]);
      if (pPoint.IsCross)
      {
        pointNodes[4].Tag = (uint) 4;
        if (pPoint.Type == RoadPointType.CrossTB)
        {
          pointNodes[1].Tag = (uint) 4;
          pointNodes[7].Tag = (uint) 4;
          pointNodes[3].Tag = (uint) 1;
          pointNodes[5].Tag = (uint) 1;
        }
        if (pPoint.Type != RoadPointType.CrossLR)
          return;
        pointNodes[1].Tag = (uint) 1;
        pointNodes[7].Tag = (uint) 1;
        pointNodes[3].Tag = (uint) 4;
        pointNodes[5].Tag = (uint) 4;
      }
      else
      {
        pointNodes[4].Tag = (uint) 1;
        if (this.HavePoint(pPoint.Point + new Vector2(-this.CellWidth, 0.0f)))
          pointNodes[1].Tag = (uint) 1;
        else
          this.AddToSidewalk(pointNodes[1]);
        if (this.HavePoint(pPoint.Point + new Vector2(this.CellWidth, 0.0f)))
          pointNodes[7].Tag = (uint) 1;
        else
          this.AddToSidewalk(pointNodes[7]);
        if (this.HavePoint(pPoint.Point + new Vector2(0.0f, -this.CellHeight)))
          pointNodes[3].Tag = (uint) 1;
        else
          this.AddToSidewalk(pointNodes[3]);
        if (this.HavePoint(pPoint.Point + new Vector2(0.0f, this.CellHeight)))
          pointNodes[5].Tag = (uint) 1;
        else
          this.AddToSidewalk(pointNodes[5]);
      }
    }

    /// <summary>
    /// All nine nodes go back to tag 0. Any path tile whose first node was under this tile gets tag
    /// 3 again, so the path stays marked once the road is gone.
    /// </summary>
    protected override void DeleteTags(RoadPoint roadPoint)
    {
      List<GraphNode> pointNodes = roadPoint.GetPointNodes();
      foreach (GraphNode pointNode in pointNodes)
      {
        if (this.SidewalkNodes.Contains(pointNode))
          this.SidewalkNodes.Remove(pointNode);
        pointNode.Tag = 0U;
      }
      if (Path.Instance != null)
      foreach (RoadPoint pathPoint in Path.Instance.Points.Values)
      {
        if (roadPoint.NodesContainPoint(pathPoint))
          pathPoint.GetPointNodes().First<GraphNode>((GraphNode) null).Tag = 3U;
      }
    }

    /// <summary>
    /// Only clears IsCross on road tiles that no longer cover a path tile, never sets it; every
    /// tile is then re-tagged after ReBuild.
    /// </summary>
    public void RefreshCrosses()
    {
      if (Path.Instance != null)
      {
        foreach (RoadPoint roadPoint in this.Points.Values)
        {
          if (roadPoint.IsCross)
          {
            bool flag = false;
            foreach (RoadPoint p in Path.Instance.Points.Values)
            {
              if (roadPoint.NodesContainPoint(p))
              {
                flag = true;
                break;
              }
            }
            roadPoint.IsCross = flag;
          }
        }
      }
      this.ReBuild(true, null);
      foreach (RoadPoint roadPoint in this.Points.Values)
        this.SetTags(roadPoint);
    }

    public override void ConfirmChanges(bool forced = false)
    {
      // When TakeMoney returns false, nothing happens here; the callbacks it receives either
      // re-enter with forced = true or cancel the edit.
      if (!forced && !RoadBuilder.TakeMoney(this.UnconfirmedPoints.Count, (Payment.EventHandler) (() => this.ConfirmChanges(true)), (Payment.EventHandler) (() => this.CancelChanges())))
        return;
      base.ConfirmChanges(false);
      this.EditModeOff();
    }

    /// <summary>
    /// PathInside is read before EditModeOff empties it. Each returned path tile is marked as
    /// crossing again if some road tile that remains still covers it.
    /// </summary>
    public override void CancelChanges()
    {
      base.CancelChanges();
      foreach (RoadPoint pathInside in this.PathInside)
      {
        ((RoadBase) Path.Instance).AddPoint(pathInside);
        foreach (RoadPoint roadPoint in this.Points.Values)
        {
          if (roadPoint.NodesContainPoint(pathInside))
          {
            pathInside.IsCross = true;
            break;
          }
        }
      }
      if (Path.Instance != null)
        Path.Instance.ReBuild(true, null);
      this.EditModeOff();
      this.ReBuild(true, null);
    }

    /// <summary>
    /// Unconfirmed tiles are left out of a copy of the points, so a save made during an edit holds
    /// only the confirmed road.
    /// </summary>
    public JsonObject Serialize(Player player)
    {
      List<RoadPoint> list = this.Points.Values.ToList<RoadPoint>();
      foreach (RoadPoint unconfirmedPoint in this.UnconfirmedPoints)
        list.Remove(unconfirmedPoint);
      return this.Serialize(list.ToArray(), "roadPoints");
    }

    /// <summary>
    /// After loading, each tile is tagged and the path tiles under it are marked as crossing. Path
    /// is rebuilt last so those flags take effect, and any delete bubble is hidden.
    /// </summary>
    public void Deserialize(Player player, JsonObject _data)
    {
      this.Deserialize(_data, "roadPoints");
      this.ReBuild(true, null);
      foreach (RoadPoint roadPoint in this.Points.Values)
      {
        this.SetTags(roadPoint);
        if (Path.Instance != null)
        {
          foreach (RoadPoint p in Path.Instance.Points.Values)
          {
            if (roadPoint.NodesContainPoint(p))
              p.IsCross = true;
          }
        }
      }
      this.DeleteButton.gameObject.SetActive(false);
      if (Path.Instance == null)
        return;
      Path.Instance.ReBuild(true, null);
    }
  }
}
