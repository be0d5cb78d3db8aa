/// <summary>
/// What a navigator action does with its page name parameter.
/// </summary>
public enum NavigatorCommand
{
    None,
    ChangePage,
    OpenPage,
    ClosePage
}
