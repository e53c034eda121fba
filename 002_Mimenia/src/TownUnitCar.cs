using UnityEngine;using Mimenia.SDK;using System.Collections;public class TownUnitCar : TownUnit {protected override float GetHalfSize() {return 3.5F;}}
