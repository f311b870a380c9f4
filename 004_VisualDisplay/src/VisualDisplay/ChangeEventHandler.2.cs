namespace Zenlavik.VisualDisplay;

public delegate void ChangeEventHandler();
