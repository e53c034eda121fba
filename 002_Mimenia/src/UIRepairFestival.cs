// Repairing the festival grounds.
public class UIRepairFestival : UIRepairWindow<UIRepairFestival>
{
}
