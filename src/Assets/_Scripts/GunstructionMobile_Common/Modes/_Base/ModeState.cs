/// <summary>
/// Where a mode is in its life: created, running, suspended under another mode, or leaving
/// </summary>
public enum ModeState
{
  Created,
  Active,
  Suspended,
  Exitting,
}
