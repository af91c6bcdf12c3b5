/// <summary>
/// Which theme value a widget takes. Compared as numbers: colours lie between none and gradient1.
/// </summary>
public enum ThemeUpdateFlag
{
    None = 0,
    none = None,
    color1,
    color2,
    color3,
    gradient1,
}
