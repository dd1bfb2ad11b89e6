/// <summary>
/// Two progress bar kinds: HORIZONTAL and HORIZONTAL_REVERS.
/// </summary>
public enum ProgressBarType
{
  HORIZONTAL,
  HORIZONTAL_REVERS
}
