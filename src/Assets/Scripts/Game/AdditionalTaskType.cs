/// <summary>
/// Two kinds of additional task: COLLECT_SUITS and COLLECT_NAMES.
/// </summary>
public enum AdditionalTaskType
{
	COLLECT_SUITS,
	COLLECT_NAMES
}
