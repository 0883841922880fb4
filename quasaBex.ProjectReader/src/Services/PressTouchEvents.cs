using quasaBex.ProjectReader.Interfaces;

namespace quasaBex.ProjectReader.Services;

/// <summary>
/// Remembers when the user last pressed a button or touched the reader, so a step change made by the
/// user can be told from one reported by the machine.
/// </summary>
public class PressTouchEvents : IPressTouchEvents
{
	// 0 until the first touch or press.
	long _lastEventTicks;

	public double? GetSecondsSinceLastTouchOrPressEvent()
	{
		var ticks = Interlocked.Read(ref _lastEventTicks);
		return ticks == 0 ? null : TimeSpan.FromTicks(DateTime.UtcNow.Ticks - ticks).TotalSeconds;
	}

	public void Pressed() => Interlocked.Exchange(ref _lastEventTicks, DateTime.UtcNow.Ticks);

	public void Touched() => Interlocked.Exchange(ref _lastEventTicks, DateTime.UtcNow.Ticks);
}
