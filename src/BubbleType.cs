/// <summary>
/// Three bubble kinds, numbered 0, 1 and 2 in declared order.
/// </summary>
public enum BubbleType
{
	Crush,
	Heat,
	Time
}
