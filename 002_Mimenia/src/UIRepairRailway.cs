// Repairing the railway.
public class UIRepairRailway : UIRepairWindow<UIRepairRailway>
{
}
