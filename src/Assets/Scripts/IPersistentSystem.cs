/// <summary>
/// A system that brings its state forward by a span of elapsed time.
/// </summary>
public interface IPersistentSystem
{
	void ResolvePassedTime(float _deltaTime);
}
