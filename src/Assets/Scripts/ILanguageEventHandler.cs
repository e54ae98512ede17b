/// <summary>
/// Callback that LanguageManager calls on each registered listener after a language change.
/// </summary>
public interface ILanguageEventHandler
{
	void OnLanguageChanged();
}
