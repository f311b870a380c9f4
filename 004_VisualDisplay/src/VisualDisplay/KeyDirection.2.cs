namespace Zenlavik.VisualDisplay;

public enum KeyDirection
{
    Right, Left
}
