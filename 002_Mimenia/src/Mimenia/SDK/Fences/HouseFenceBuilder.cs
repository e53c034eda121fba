/*
 * Keeps one fence record per house and turns each record into a ring of fence tile objects on the
 * pathfinding grid around that house. Fences are added, replaced, deleted, highlighted on click,
 * moved while their house is dragged, and priced or valued through entity data. Only the house and
 * fence entity IDs are saved to player data under "fence". After loading, the tiles are rebuilt
 * once all map colliders report active. A separate coroutine path watches moving agents and plays
 * a gate animation when one crosses an entrance tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Pathfinding;
using UnityEngine;
using UnityEngine.Events;
using Mimenia.SDK.Items;
using Node = Pathfinding.GraphNode;


namespace Mimenia.SDK.Fences
{
	/// <summary>
	/// Single scene instance reached through Instance; event subscriptions are made only in
	/// Deserialize, so the rebuild hook exists only after player data has been loaded.
	/// </summary>
	public class HouseFenceBuilder : MonoBehaviour
	{
		/// <summary>
		/// Tag passed to the confirm dialog opened from the delete bubble.
		/// </summary>
		private const string DeleteTag = "delete_fence";

		/// <summary>
		/// Set in Awake; the last builder to wake replaces any earlier one.
		/// </summary>
		public static HouseFenceBuilder Instance;

		/// <summary>
		/// Its first bubble carries the BubbleButton that starts deletion.
		/// </summary>
		public BubbleGroup DeleteButton;

		/// <summary>
		/// One entry per house is expected; lookups return the first match by HouseId.
		/// </summary>
		private List<HouseFence> fences = new List<HouseFence>();
		/// <summary>
		/// Target of the private DeleteFence; set by OnClick or by DeleteFence(houseID).
		/// </summary>
		private HouseFence SelectedFence;

		/// <summary>
		/// Fallback records used by Deserialize when the saved data has no "fence" array.
		/// </summary>
		public List<HouseFence> InitFences = null;

		/// <summary>
		/// DragFence keeps the house position from its previous and current call here to move tiles
		/// by the difference; ReBuild zeroes currentPosition.
		/// </summary>
		private Vector3 prevPosition = new Vector3();
		private Vector3 currentPosition = new Vector3();

		//0-up, 1 left, 2 - down;, 3- right;, 
		private static readonly bool[] directionsShift = new bool[4];

		/// <summary>
		/// Reads the "coins" local filter value of the house's fence entity as hundredths, so a
		/// stored 25 gives 0.25; no fence or no value gives 0.
		/// </summary>
		public float GetCoinBonus(ushort houseID)
		{
			var fence = GetFenceByHouseID(houseID);
			if (fence == null)
			{
				return 0;
			}
			var entity = EntityDatabase.instance[fence.FenceID];
			var fv = Filter<FilterValuesGlobalData,FilterValuesLocalData>.GetLocals(entity);
			var coinsValue = fv.GetValue<short>("coins",0) / 100f;
			return coinsValue;
		}

		// Use this for initialization
		private void Awake()
		{
			Instance = this;
			// Serialize and Deserialize are keyed by "fence" and are removed again in OnDestroy.
			PlayerData.SerializationSubscribe<JsonObject>("fence", Serialize, Deserialize);
		}
		
		/// <summary>
		/// InitReBuild removes itself after one run, so this hook fires a rebuild only once per
		/// subscription.
		/// </summary>
		private void Suscribe()
		{
			MapObject.OnAllCollidersActivated += InitReBuild;
			GameCamera.OnEmptyClick += OnEmptyClick;
		}
		
		private void UnSuscribe()
		{
			MapObject.OnAllCollidersActivated -= InitReBuild;
			GameCamera.OnEmptyClick -= OnEmptyClick;
		}

		private void OnDestroy()
		{
			UnSuscribe();
			PlayerData.SerializationUnsubscribe("fence");
		}



		private void OnEmptyClick()
		{
			DeselectFence();
		}


		/// <summary>
		/// Selecting a fence shows a highlight around all of its tiles and places the delete bubble
		/// beside it; a click on a non-fence view deselects unless the confirm dialog is open.
		/// </summary>
		public void OnClick(FenceView target)
		{
			HouseFence hFence = GetHouseFenceByTile(target);
			if (hFence != null)
			{
				// Confirm deletes SelectedFence and cancel only deselects; the bubble is hidden as
				// soon as the dialog opens.
				DeleteButton.bubbles[0].GetComponent<BubbleButton>().onClick += () =>
				{
					UIConfirmAction.Instance.Open();
					UIConfirmAction.Instance.Init(() => DeleteFence(), DeselectFence, DeleteTag);
					DeleteButton.gameObject.SetActive(false);
				};
				// Bounding box in world x/z over every tile position of the fence.
				float minX = float.MaxValue;
				float minZ = float.MaxValue;
				float maxX = float.MinValue;
				float maxZ = float.MinValue;
				foreach (FenceTile t in hFence.FenceTiles)
				{
					if (t.go.transform.position.x < minX)
					{
						minX = t.go.transform.position.x;
					}
					if (t.go.transform.position.z < minZ)
					{
						minZ = t.go.transform.position.z;
					}
					if (t.go.transform.position.x > maxX)
					{
						maxX = t.go.transform.position.x;
					}
					if (t.go.transform.position.z > maxZ)
					{
						maxZ = t.go.transform.position.z;
					}

				}
				// Tiles spanning x 2..6 and z 3..7 give a centre of (4, y, 5) and a highlight of 5
				// by 5, since +1 covers the tile width at both ends.
				Vector3 pos = new Vector3((maxX + minX) / 2f, hFence.FenceTiles.First().go.transform.position.y, (maxZ + minZ) / 2f);
				SelectionHighlight.instance.ShowHighlight(pos, new Vector2(maxX - minX + 1, maxZ - minZ + 1));
				SelectedFence = hFence;
				// Offsets the bubble by two units on every axis from the centre of the fence.
				DeleteButton.transform.position = pos + 2 * Vector3.one;
				DeleteButton.gameObject.SetActive(true);
			}
			else
			{
				// Keeps the selection while a confirmation is pending, so the dialog still deletes
				// the right fence.
				if (!UIConfirmAction.Instance.IsOpened)
				{
					Instance.DeselectFence();
				}
			}
		}

		/// <summary>
		/// Counts the player's houses whose fence record has at least one built tile.
		/// </summary>
		public int GetFenceCount()
		{
			int count = 0;
			var houses = Player.Current.Entities.GetEntities(EntityCategory.House);
			foreach (var house in houses)
			{
				if (FenceExists(house.ID))
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Returns the price of the first fence registered for the house, or null when the house
		/// has none; -1 marks the not-found case.
		/// </summary>
		public Item GetFencePrice(int houseId)
		{
			int fenceId = -1;
			foreach (var fence in fences)
			{
				if (fence.HouseId == houseId)
				{
					fenceId = fence.FenceID;
					break;
				}
			}
			if (fenceId == -1)
			{
				return null;
			}
			var entity = EntityDatabase.instance[fenceId];
			return EntityHelper.Price(entity);
		}

		/// <summary>
		/// Linear search over every tile of every fence; houseId is written only on a hit and keeps
		/// its passed value otherwise.
		/// </summary>
		public bool CheckNodeHasFence(Node node, ref ushort houseId)
		{
			foreach (HouseFence fence in fences)
			{
				foreach (FenceTile tile in fence.FenceTiles)
				{
					if (tile.Node == node)
					{
						houseId = fence.HouseId;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// True when the object's bounding box covers some nodes that count as fenced but not all
		/// of them. For example, 2 of 6 nodes gives true, while 0 or 6 of 6 gives false, and so
		/// does an empty area.
		/// </summary>
		public bool CheckCrossFence(MapObject mo)
		{
			int overlappedNodesCount = 0;
			ushort id = 0;
			GridGraph graph = AstarPath.active.astarData.gridGraph;
			List<Node> checkedNodes = graph.GetNodesInArea(mo.BoundingBox);
			foreach (Node node in checkedNodes)
			{
				MapObject nodeMapObject = node.GetMapObjectBySafetyNode();
				// A node also counts when its map object belongs to the house whose fence was last
				// matched in this loop, since id carries over between iterations.
				if (CheckNodeHasFence(node, ref id) || nodeMapObject != null && nodeMapObject.data.Entity.ID == id)
				{
					overlappedNodesCount++;
				}

			}
			return (overlappedNodesCount != 0 && overlappedNodesCount != checkedNodes.Count);
		}


		public void DeselectFence()
		{
			SelectedFence = null;
			DeleteButton.gameObject.SetActive(false);
		}

		/// <summary>
		/// Called repeatedly while a house is dragged. The first call after a rebuild only lifts
		/// the tiles by 0.64. Later calls add the house's movement since the previous call, so a
		/// move from (3,0,4) to (4,0,4) shifts every tile by +1 on x.
		/// </summary>
		public void DragFence(ushort houseId)
		{
			HouseFence fence = GetFenceByHouseID(houseId);
			if (fence == null)
			{
				return;
			}
			Entities.EntityBase house = Player.Current.Entities.GetEntityByID(houseId);
			prevPosition = currentPosition;
			currentPosition = house.ViewObjectPosition;
			foreach (FenceTile t in fence.FenceTiles)
			{
				// prevPosition is zero only when currentPosition was just reset by ReBuild, which
				// marks the start of a drag.
				if (prevPosition == Vector3.zero)
				{
					t.go.transform.position += new Vector3(0, 0.64f, 0);
				}
				else
				{
					t.go.transform.position += (currentPosition - prevPosition);
				}

			}
		}

		/// <summary>
		/// One-shot handler: builds every fence once the map objects' colliders exist, then
		/// unsubscribes.
		/// </summary>
		private void InitReBuild()
		{
			ReBuild();
			MapObject.OnAllCollidersActivated -= InitReBuild;
		}

		/// <summary>
		/// -1 rebuilds every fence; any other value rebuilds only that house's fence. Old tile
		/// objects are destroyed and the tiles are recomputed from the current map.
		/// </summary>
		public void ReBuild(int houseId = -1)
		{
			for (int i = 0; i < fences.Count; i++)
			{
				if (houseId == -1 || fences[i].HouseId == houseId)
				{
					if (fences[i].FenceTiles != null)
					{
						foreach (FenceTile t in fences[i].FenceTiles)
						{
							GameObject.Destroy(t.go);
						}
						fences[i].FenceTiles.Clear();
						// A list element cannot be passed by ref, so the record goes through a
						// local and is written back.
						var htmp = fences[i];
						BuildFence(ref htmp);
						fences[i] = htmp;
						// Makes the next DragFence call begin with the lift step, because rebuilt
						// tiles sit at ground height.
						currentPosition = Vector3.zero;
					}
				}
			}
		}

		/// <summary>
		/// Builds a new fence of the given type around the house and adds it to the list. A
		/// previous fence with tiles on the same house is deleted first.
		/// </summary>
		public void AddFence(EntityData fenceEntity, ushort houseId)
		{
			HouseFence tmp = new HouseFence
			{
				FenceID = fenceEntity.id,
				HouseId = houseId,
			};
			// FenceExists ignores records without tiles, so only a built fence triggers the
			// replacement.
			if (FenceExists(tmp.HouseId))
			{
				DeleteFence(houseId);
			}
			BuildFence(ref tmp);
			fences.Add(tmp);
		}

		private HouseFence GetFenceByHouseID(ushort houseID)
		{
			foreach (HouseFence fence in fences)
			{
				if (fence.HouseId == houseID)
				{
					return fence;
				}
			}
			return null;
		}

		/// <summary>
		/// Selects the house's fence (or null) and deletes it; with no fence only the highlight is
		/// hidden.
		/// </summary>
		public void DeleteFence(ushort houseID)
		{
			HouseFence fence = GetFenceByHouseID(houseID);
			SelectedFence = fence;
			DeleteFence();
		}

		/// <summary>
		/// Destroys the tile objects of SelectedFence and drops its record; the highlight is hidden
		/// in every case.
		/// </summary>
		private void DeleteFence()
		{
			SelectionHighlight.instance.Hide();
			if (SelectedFence != null)
			{
				foreach (FenceTile t in SelectedFence.FenceTiles)
				{
					GameObject.Destroy(t.go);
				}
				fences.Remove(SelectedFence);
			}
		}

		/// <summary>
		/// fenceId -1 matches any fence type; a record only counts once it has at least one tile.
		/// </summary>
		public bool FenceExists(ushort houseID, int fenceId = -1)
		{
			foreach (HouseFence fence in fences)
			{
				if (fence.HouseId == houseID)
				{
					if (fenceId == -1 || fence.FenceID == fenceId)
					{
						if (fence.FenceTiles.Count > 0)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Builds the tiles for one record. It takes a one-node ring around the house and tags each
		/// side's tiles with the direction they face. Sides that hit blocked nodes are moved one
		/// node over, up to three times, with corner tiles trimmed each time. Then one prefab is
		/// placed per tile. Any missing graph, house, map data or settings leaves the record
		/// without tiles.
		/// </summary>
		private void BuildFence(ref HouseFence houseFence)
		{
			if (houseFence == null)
			{
				return;
			}
			GridGraph graph = AstarPath.active.astarData.gridGraph;
			if (graph == null)
			{
				return;
			}
			Entities.EntityBase house = Player.Current.Entities.GetEntityByID(houseFence.HouseId);
			if (house == null)
			{
				return;
			}
			var mapData = house.GetData<ComponentMapObjectData>();
			if (mapData == null)
			{
				return;
			}
			MapObject mo = mapData.mapObject;
			if (mo == null)
			{
				return;
			}

			// MapSize is rounded to whole nodes, so a 2.0 by 3.0 house gives sizeX 2 and sizeZ 3.
			int sizeX = (int)System.Math.Round(mo.MapSize.x);
			int sizeZ = (int)System.Math.Round(mo.MapSize.z);

			var settings = house.GetSettings<ComponentMapObjectSettings>();
			if (settings == null)
			{
				return;
			}

			Vector3 doorLocalPosition = settings.EntrancePosition;
			// The grid node nearest the entrance point becomes a door tile if a fence tile lands
			// on it.
			NNInfo gateNode = graph.GetNearest(mo.transform.position + doorLocalPosition);
			Node gate = gateNode.node;

			List<FenceTile> fenceTiles = new List<FenceTile>();
			// directionsShift is static and shared by all builds; it is indexed by the Direction
			// value cast to byte and must start cleared.
			for (int i = directionsShift.Length - 1; i >= 0; i--)
			{
				directionsShift[i] = false;
			}

			List<Node> nodesToFill = new List<Node>();

			// Nodes inside a box 4 larger than the house but outside one 2 larger form a
			// one-node-wide ring with a one-node gap; a 2x2 house gives a 6x6 outer box and a 4x4
			// hole.
			foreach (Node n in graph.GetNodesInArea(new Bounds(mo.transform.position, new Vector3(sizeX + 4, 1, sizeZ + 4))))
			{

				if (!graph.GetNodesInArea(new Bounds(mo.transform.position, new Vector3(sizeX + 2, 1, sizeZ + 2))).Contains(n))
				{
					nodesToFill.Add(n);
				}
			}

			foreach (Node n in nodesToFill)
			{
				// A ring node with a ring neighbour up or down lies on a side running along z; its
				// x relative to the house centre picks the side. Corner nodes match both this and
				// the z test below, so they get two tiles.
				if (nodesToFill.Contains(n.GetNeighboor(Direction.DOWN)) || nodesToFill.Contains(n.GetNeighboor(Direction.UP)))
				{
					if (((Vector3)n.position).x < mo.transform.position.x)
					{
						FenceTile t = new FenceTile()
						{
							Node = n,
							Direction = Direction.RIGHT,
						};
						fenceTiles.Add(t);
					}
				}

				if (nodesToFill.Contains(n.GetNeighboor(Direction.DOWN)) || nodesToFill.Contains(n.GetNeighboor(Direction.UP)))
				{
					if (((Vector3)n.position).x > mo.transform.position.x)
					{
						FenceTile t = new FenceTile()
						{
							Node = n,
							Direction = Direction.LEFT,
						};
						fenceTiles.Add(t);
					}
				}

				// Same split for sides running along x, decided by z relative to the house centre.
				if (nodesToFill.Contains(n.GetNeighboor(Direction.LEFT)) || nodesToFill.Contains(n.GetNeighboor(Direction.RIGHT)))
				{
					if (((Vector3)n.position).z < mo.transform.position.z)
					{
						FenceTile t = new FenceTile()
						{
							Node = n,
							Direction = Direction.UP,
						};
						fenceTiles.Add(t);
					}
				}
				if (nodesToFill.Contains(n.GetNeighboor(Direction.LEFT)) || nodesToFill.Contains(n.GetNeighboor(Direction.RIGHT)))
				{
					if (((Vector3)n.position).z > mo.transform.position.z)
					{
						FenceTile t = new FenceTile()
						{
							Node = n,
							Direction = Direction.DOWN,
						};
						fenceTiles.Add(t);
					}
				}
			}
			// Any non-corner tile on a blocked or occupied node flags its whole side for shifting;
			// corners alone never flag a side.
			foreach (FenceTile fence in fenceTiles)
			{
				if (!FenceAvailible(fence.Node, house.ID) || fence.Node.GetMapObjectBySafetyNode() != null)
				{
					if (!IsCornerNode(fence.Node, nodesToFill))
					{
						directionsShift[(byte)fence.Direction] = true;
					}
				}
			}
			// Trims the ends of the perpendicular sides next to each flagged side before that side
			// is moved, so stray corner tiles are not left behind.
			RemoveCornerNodes(fenceTiles, directionsShift, nodesToFill);
			// Each tile of a flagged side moves to the neighbour named opposite its direction, for
			// example an UP tile to its DOWN neighbour.
			for (int i = 0; i < fenceTiles.Count; i++)
			{
				if (directionsShift[(byte)fenceTiles[i].Direction])
				{
					switch (fenceTiles[i].Direction)
					{
						case Direction.UP:
							fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.DOWN);
							break;
						case Direction.LEFT:
							fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.RIGHT);
							break;
						case Direction.DOWN:
							fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.UP);
							break;
						case Direction.RIGHT:
							fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.LEFT);
							break;
						default:
							break;
					}
				}
			}
			// The node set and flags are rebuilt from the moved tiles so the next corner and
			// blocking tests use the new outline.
			nodesToFill.Clear();
			foreach (FenceTile fence in fenceTiles)
			{
				nodesToFill.Add(fence.Node);
			}
			for (int i = directionsShift.Length - 1; i >= 0; i--)
			{
				directionsShift[i] = false;
			}

			// Second pass; this time the house's own map object does not count as blocking.
			for (int i = 0; i < fenceTiles.Count; i++)
			{
				if (!FenceAvailible(fenceTiles[i].Node, house.ID) || (fenceTiles[i].Node.GetMapObjectBySafetyNode() != null && fenceTiles[i].Node.GetMapObjectBySafetyNode() != mo))
				{
					if (!IsCornerNode(fenceTiles[i].Node, nodesToFill))
					{
						directionsShift[(byte)fenceTiles[i].Direction] = true;
					}
				}
			}
			// A blocked corner flags its side only when the other tile on the same node belongs to
			// a side that is not already flagged.
			for (int i = 0; i < fenceTiles.Count; i++)
			{
				if (!FenceAvailible(fenceTiles[i].Node, house.ID) || (fenceTiles[i].Node.GetMapObjectBySafetyNode() != null && fenceTiles[i].Node.GetMapObjectBySafetyNode() != mo))
				{
					if (IsCornerNode(fenceTiles[i].Node, nodesToFill))
					{
						foreach (FenceTile t in fenceTiles)
						{
							if (t.Node.NodeIndex == fenceTiles[i].Node.NodeIndex && t != fenceTiles[i])
							{
								if (!directionsShift[(byte)t.Direction])
								{
									directionsShift[(byte)fenceTiles[i].Direction] = true;
								}
							}
						}
					}
				}
			}
			// Trims and moves again using the second pass flags.
			RemoveCornerNodes(fenceTiles, directionsShift, nodesToFill);

			for (int i = 0; i < fenceTiles.Count; i++)
			{
				if (directionsShift[(byte)fenceTiles[i].Direction])
				{
					switch (fenceTiles[i].Direction)
					{
						case Direction.UP:
							fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.DOWN);
							break;
						case Direction.LEFT:
							fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.RIGHT);
							break;
						case Direction.DOWN:
							fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.UP);
							break;
						case Direction.RIGHT:
							fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.LEFT);
							break;
						default:
							break;
					}
				}
			}
			nodesToFill.Clear();
			foreach (FenceTile fence in fenceTiles)
			{
				nodesToFill.Add(fence.Node);
			}
			for (int i = directionsShift.Length - 1; i >= 0; i--)
			{
				directionsShift[i] = false;
			}

			// Third pass: a decoration under a tile flags that side when it also covers nodes that
			// are neither fence tiles nor the house's safety nodes.
			foreach (FenceTile fence in fenceTiles)
			{
				if (fence.Node == null)
				{
					continue;
				}
				if (fence.Node.mapObject != null && fence.Node.mapObject.data.Entity.EntityData.Category == EntityCategory.Decoration
					&& fence.Node.mapObject)
				{

					foreach (Node decorNode in fence.Node.mapObject.Nodes)
					{
						if ((fenceTiles.Find(x => x.Node.NodeIndex == decorNode.NodeIndex) == null) && (!mo.SafetyNodes.Contains(decorNode)))
						{
							directionsShift[(byte)fence.Direction] = true;
						}
					}
				}
			}

			// Flags from the decoration pass are not applied by GetNeighboor; the placement loop
			// below moves those tiles through the grid offset table instead.
			RemoveCornerNodes(fenceTiles, directionsShift, nodesToFill);
			// An unknown fence entity ID stops the build after the layout work, leaving the record
			// without tiles.
			EntityData GettedEntityData = EntityDatabase.instance[houseFence.FenceID];
			if (GettedEntityData == null)
			{
				return;
			}
			for (int i = 0; i < fenceTiles.Count; i++)
			{
				FenceTile t = fenceTiles[i];
				t.Fence = houseFence;
				Vector3 shiftPos = new Vector3();
				Vector3 addRot = new Vector3();
				Vector3 scale = new Vector3();
				switch (t.Direction)
				{
					case Direction.UP:
						// Moves the tile by the grid graph's neighbour offset for this direction,
						// indexing graph.nodes directly from the node's grid index.
						if (directionsShift[(byte)t.Direction])
						{
							t.Node = graph.nodes[((GridNode)t.Node).NodeInGridIndex + graph.neighbourOffsets[2]];
						}
						// Places the piece half a node from the node centre on the axis of the
						// side; sides along x turn 180 degrees and sides along z turn 90.
						shiftPos = (Vector3)t.Node.position + new Vector3(0, 0, -0.5f);
						addRot = new Vector3(0, 180, 0);
						break;
					case Direction.LEFT:
						if (directionsShift[(byte)t.Direction])
						{
							t.Node = graph.nodes[((GridNode)t.Node).NodeInGridIndex + graph.neighbourOffsets[3]];
						}
						shiftPos = (Vector3)t.Node.position + new Vector3(0.5f, 0, 0);
						addRot = new Vector3(0, 90, 0);
						break;
					case Direction.DOWN:
						if (directionsShift[(byte)t.Direction])
						{
							t.Node = graph.nodes[((GridNode)t.Node).NodeInGridIndex + graph.neighbourOffsets[0]];
						}
						shiftPos = (Vector3)t.Node.position + new Vector3(0, 0, 0.5f);
						addRot = new Vector3(0, 180, 0);
						break;
					case Direction.RIGHT:
						if (directionsShift[(byte)t.Direction])
						{
							t.Node = graph.nodes[((GridNode)t.Node).NodeInGridIndex + graph.neighbourOffsets[1]];
						}
						shiftPos = (Vector3)t.Node.position + new Vector3(-0.5f, 0, 0);
						addRot = new Vector3(0, 90, 0);
						break;
				}
				// Each prefab keeps its own position offset, gets the tile offset added and is
				// parented under this builder.
				var go = GameObject.Instantiate(GettedEntityData.prefab);
				go.transform.position += shiftPos;
				go.transform.localScale += scale;
				go.transform.Rotate(addRot);
				go.transform.SetParent(transform);
				var view = go.GetComponent<FenceView>();
				view.Tile = t;
				t.View = view;
				t.go = view.gameObject;
				houseFence.FenceTiles.Add(t);
				// The tile becomes a door on the entrance node or on an entrance by tag. If
				// SetDoor returns false the sprite is hidden; otherwise the animator is enabled
				// for OpenGate.
				if (t.Node.NodeIndex == gate.NodeIndex || IsEntrace(t))
				{
					if (!view.SetDoor())
					{
						var sp = go.GetComponent<SpriteRenderer>();
						sp.enabled = false;
					}
					else
					{
						go.GetComponent<Animator>().enabled = true;
					}
				}
				else
				{
					view.SetFence();
				}

			}
			// Runs only after every tile has its view and has been added to the record.
			foreach (FenceTile ft in fenceTiles)
			{
				ft.View.Set();
			}
		}

		/// <summary>
		/// For each flagged direction (index order up, left, down, right), removes the tiles of the
		/// perpendicular sides that have no node from fenceNodes as their neighbour in that
		/// direction. Those are the end tiles of a side where it meets the flagged side.
		/// </summary>
		private void RemoveCornerNodes(List<FenceTile> fenceTiles, bool[] shiftingDirections, List<Node> fenceNodes)
		{
			List<FenceTile> tmpShared = new List<FenceTile>();
			if (shiftingDirections[0])
			{
				for (int i = 0; i < fenceTiles.Count; i++)
				{
					if (fenceTiles[i].Direction == Direction.LEFT || fenceTiles[i].Direction == Direction.RIGHT)
					{
						if (!fenceNodes.Contains(fenceTiles[i].Node.GetNeighboor(Direction.UP)))
						{
							tmpShared.Add(fenceTiles[i]);
						}
					}
				}
			}
			if (shiftingDirections[1])
			{
				for (int i = 0; i < fenceTiles.Count; i++)
				{
					if (fenceTiles[i].Direction == Direction.UP || fenceTiles[i].Direction == Direction.DOWN)
					{
						if (!fenceNodes.Contains(fenceTiles[i].Node.GetNeighboor(Direction.LEFT)))
						{
							tmpShared.Add(fenceTiles[i]);
						}
					}
				}
			}
			if (shiftingDirections[2])
			{
				for (int i = 0; i < fenceTiles.Count; i++)
				{
					if (fenceTiles[i].Direction == Direction.LEFT || fenceTiles[i].Direction == Direction.RIGHT)
					{
						if (!fenceNodes.Contains(fenceTiles[i].Node.GetNeighboor(Direction.DOWN)))
						{
							tmpShared.Add(fenceTiles[i]);
						}
					}
				}
			}
			if (shiftingDirections[3])
			{
				for (int i = 0; i < fenceTiles.Count; i++)
				{
					if (fenceTiles[i].Direction == Direction.UP || fenceTiles[i].Direction == Direction.DOWN)
					{
						if (!fenceNodes.Contains(fenceTiles[i].Node.GetNeighboor(Direction.RIGHT)))
						{
							tmpShared.Add(fenceTiles[i]);
						}
					}
				}
			}
			// Removal happens after all checks so the tests all see the same list.
			foreach (FenceTile t in tmpShared)
			{
				fenceTiles.Remove(t);
			}
		}

		/// <summary>
		/// A node is not a corner when both of its vertical or both of its horizontal neighbours
		/// are in the zone. An end node, a turning node or a node with no zone neighbours counts as
		/// a corner, and null is never a corner.
		/// </summary>
		private bool IsCornerNode(Node node, List<Node> zone)
		{
			if (node == null)
			{
				return false;
			}
			if ((zone.Contains(node.GetNeighboor(Direction.UP)) && zone.Contains(node.GetNeighboor(Direction.DOWN))) || (zone.Contains(node.GetNeighboor(Direction.LEFT)) && zone.Contains(node.GetNeighboor(Direction.RIGHT))))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// A node can hold a fence when it is tagged Base or BaseExpandBlock, has an unlocked area
		/// that is not -1, and has no map object except this house or a decoration. A node that
		/// already carries a fence and holds another entity's object also fails.
		/// </summary>
		private bool FenceAvailible(Node node, ushort houseId)
		{
			if (node == null || (node.Tag != (uint)(int)TagManager.TagTypes.Base && node.Tag != (uint)(int)TagManager.TagTypes.BaseExpandBlock) || node.area == -1 || !AreaManager.GetUnlocked(node.area) || (node.mapObject != null && node.mapObject.data.Entity.ID != houseId && node.mapObject.data.Entity.EntityData.Category != EntityCategory.Decoration) || (CheckNodeHasFence(node, ref houseId) && node.mapObject != null && node.mapObject.data.Entity.ID != houseId))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// A tile is an entrance when it stands on a BaseExpandBlock node and its neighbour in the
		/// tile's own direction is BaseExpandBlock or Routes.
		/// </summary>
		private bool IsEntrace(FenceTile fence)
		{
			switch (fence.Direction)
			{
				case Direction.DOWN:
					Node down = fence.Node.GetNeighboor(Direction.DOWN);
					if (fence.Node.Tag == (uint)TagManager.TagTypes.BaseExpandBlock)
					{
						if (down.Tag == (uint)TagManager.TagTypes.BaseExpandBlock || down.Tag == (uint)TagManager.TagTypes.Routes)
						{
							return true;
						}
					}
					break;
				case Direction.RIGHT:
					Node right = fence.Node.GetNeighboor(Direction.RIGHT);
					if (fence.Node.Tag == (uint)TagManager.TagTypes.BaseExpandBlock)
					{
						if (right.Tag == (uint)TagManager.TagTypes.BaseExpandBlock || right.Tag == (uint)TagManager.TagTypes.Routes)
						{
							return true;
						}
					}
					break;
				case Direction.UP:
					Node up = fence.Node.GetNeighboor(Direction.UP);
					if (fence.Node.Tag == (uint)TagManager.TagTypes.BaseExpandBlock)
					{
						if (up.Tag == (uint)TagManager.TagTypes.BaseExpandBlock || up.Tag == (uint)TagManager.TagTypes.Routes)
						{
							return true;
						}
					}
					break;
				case Direction.LEFT:
					Node left = fence.Node.GetNeighboor(Direction.LEFT);
					if (fence.Node.Tag == (uint)TagManager.TagTypes.BaseExpandBlock)
					{
						if (left.Tag == (uint)TagManager.TagTypes.BaseExpandBlock || left.Tag == (uint)TagManager.TagTypes.Routes)
						{
							return true;
						}
					}
					break;
			}
			return false;
		}


		//-----------------GATE-CHECKER-------------------

		System.Collections.IEnumerator CheckGate(NavAgent target, Vector3 curPoint, Vector3 nextPoint)
		{
			// Waits one second, then maps both path points to the first grid node within a unit
			// box around each.
			yield return new WaitForSeconds(1);
			GridGraph graph = AstarPath.active.astarData.gridGraph;
			var curNode = graph.GetNodesInArea(new Bounds(curPoint, Vector3.one)).First();
			var nextNode = graph.GetNodesInArea(new Bounds(nextPoint, Vector3.one)).First();

			bool isGate = false;
			ushort id = 0;
			// Gate when leaving: the current node is an entrance tile and the next node is its
			// neighbour in the tile's direction.
			if (CheckNodeHasFence(curNode, ref id))
			{
				foreach (var item in GetFenceByHouseID(id).FenceTiles)
				{
					if (item.Node == curNode)
					{
						if (IsEntrace(item))
						{
							switch (item.Direction)
							{
								case Direction.DOWN:
									isGate = curNode.GetNeighboor(Direction.DOWN) == nextNode;
									break;
								case Direction.UP:
									isGate = curNode.GetNeighboor(Direction.UP) == nextNode;
									break;
								case Direction.LEFT:
									isGate = curNode.GetNeighboor(Direction.LEFT) == nextNode;
									break;
								case Direction.RIGHT:
									isGate = curNode.GetNeighboor(Direction.RIGHT) == nextNode;
									break;
							}
							// Ends the tile search once the entrance tile on this node has been
							// checked.
							break;

						}
					}
				}
			}

			if (isGate)
			{
				StartCoroutine(OpenGate(id, nextNode));
			}

			// Gate when entering: the next node is an entrance tile whose neighbour in its
			// direction is the current node.
			isGate = false;
			if (CheckNodeHasFence(nextNode, ref id))
			{
				foreach (var item in GetFenceByHouseID(id).FenceTiles)
				{
					if (item.Node == nextNode)
					{
						if (IsEntrace(item))
						{
							switch (item.Direction)
							{
								case Direction.DOWN:
									isGate = nextNode.GetNeighboor(Direction.DOWN) == curNode;
									break;
								case Direction.UP:
									isGate = nextNode.GetNeighboor(Direction.UP) == curNode;
									break;
								case Direction.LEFT:
									isGate = nextNode.GetNeighboor(Direction.LEFT) == curNode;
									break;
								case Direction.RIGHT:
									isGate = nextNode.GetNeighboor(Direction.RIGHT) == curNode;
									break;
							}
							break;
						}
					}
				}
			}

			if (isGate)
			{
				StartCoroutine(OpenGate(id, nextNode));
			}

			// Lets OnMobMove start a new check for this agent.
			target.WaitForGateCheck = false;
		}

		/// <summary>
		/// Allows at most one pending gate check per agent; moves reported while one is running are
		/// ignored.
		/// </summary>
		public void OnMobMove(NavAgent target, Vector3 curPoint, Vector3 nextPoint)
		{
			if (!target.WaitForGateCheck)
			{
				StartCoroutine(CheckGate(target, curPoint, nextPoint));
				target.WaitForGateCheck = true;
			}
		}
		//-----------------END-GATE-CHECKER----------------------


		System.Collections.IEnumerator OpenGate(ushort houseID, Node gateNode)
		{
			// Finds the view of the tile standing on gateNode.
			HouseFence fence = GetFenceByHouseID(houseID);
			FenceView gate = null;
			foreach (FenceTile t in fence.FenceTiles)
			{
				if (t.Node.NodeIndex == gateNode.NodeIndex)
				{
					gate = t.View;
					break;
				}
			}
			if (gate != null)
			{
				// Only tiles whose animator was enabled as a door in BuildFence play the gate
				// animation.
				if (gate.GetComponent<Animator>() && gate.GetComponent<Animator>().enabled)
				{
					gate.GetComponent<Animator>().CrossFade("openGate", 0);
					// The gate stays open for two seconds; the null check skips closing if the
					// tile was destroyed by a rebuild or deletion meanwhile.
					yield return new WaitForSeconds(2);
					if (gate != null)
					{
						gate.GetComponent<Animator>().CrossFade("closedGate", 0);
					}
				}
			}
		}

		/// <summary>
		/// Returns the fence record behind a clicked tile view, or null for a missing view or tile.
		/// </summary>
		public HouseFence GetHouseFenceByTile(FenceView go)
		{
			return (go != null && go.Tile != null) ? go.Tile.Fence : null;
		}

		/// <summary>
		/// Saves only the fence entity ID and house ID of each record, wrapped under "fence"; tiles
		/// are rebuilt from the map on load.
		/// </summary>
		public JsonObject Serialize(Player player)
		{
			JsonArray jo = new JsonArray(fences.Count);

			int index = 0;

			foreach (var fence in fences)
			{

				var eId = fence.FenceID;

                var fObj = new JsonObject();
                fObj.Add("eId", eId);
                fObj.Add("houseID", fence.HouseId);
                jo.Add(fObj);

				index++;
			}


            var result = new JsonObject();
            result.Add("fence", jo);
            return result;
		}

		/// <summary>
		/// Destroys every tile object and empties the record list.
		/// </summary>
		private void Clear()
		{
			foreach (var fence in fences)
			{
				foreach (var tile in fence.FenceTiles)
				{
					Destroy(tile.go);
				}
			}
			fences.Clear();
		}

		/// <summary>
		/// Replaces all fences with the saved records, which have no tiles yet.
		/// </summary>
		public void Deserialize(Player player, JsonObject _data)
		{
			Clear();
			DeleteButton.gameObject.SetActive(false);

			// A missing "fence" array falls back to the InitFences records.
			var ja = JSONHelper.Get<JsonArray>(_data, "fence");
			if (ja != null)
			{
				foreach (JsonObject jo in ja)
				{
					ushort houseId = JSONHelper.Get<ushort>(jo, "houseID");
					int fenceID = JSONHelper.Get<int>(jo, "eId");
					var fence = new HouseFence
					{
						FenceID = fenceID,
						HouseId = houseId
					};
					fences.Add(fence);

				}
			}
			else
			{
				// The same HouseFence objects from InitFences are added to the list.
				fences.AddRange(InitFences);
			}

			// Unsubscribing first keeps repeated loads from stacking handlers; the one-shot
			// InitReBuild then builds the tiles once colliders are active.
			UnSuscribe();
			Suscribe();

		}
	}
}
