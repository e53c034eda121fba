using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Pathfinding;
using UnityEngine;

namespace Mimenia.SDK.Fences {
    /// <summary>
    /// Базовый класс для забора, добавляется к каждой ячейке забора при редактировании через редактор.
    /// Ссылается на портретаж забора.
    /// </summary>
    public class FenceTile {
        /// <summary>
        /// Each tile links back to the fence it belongs to, so a tile found on a graph node can
        /// reach the whole fence and its house.
        /// </summary>
        public HouseFence Fence;
        /// <summary>
        /// The pathfinding graph node this tile sits on, together with the side of the node given
        /// by Direction.
        /// </summary>
        public GraphNode Node { get; set; }
        public Direction Direction { get; set; }
        public GameObject go { get; set; }
        /// <summary>
        /// View component on the tile's game object; go holds that object itself.
        /// </summary>
        public FenceView View { get; set; }
    }

    /// <summary>
    /// Портретаж забора лежит в узле дома в списке Houses. В процессе игры он получает все данные по забору 
    /// и поддерживает приходящие эвенты по обновлению забора по разным причинам.
    /// </summary>
    [Serializable]
    public class HouseFence {
        /// <summary>
        /// ID дома.
        /// </summary>
        public ushort HouseId;
        /// <summary>
        /// ID забора.
        /// </summary>
        public int FenceID;
        /// <summary>
        /// Портретажи ячеек забора.
        /// </summary>
        [HideInInspector]
        public List<FenceTile> FenceTiles = new List<FenceTile>();
    }
}
