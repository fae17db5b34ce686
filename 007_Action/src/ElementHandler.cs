/// <summary>
/// Reads one XML element.
/// </summary>
internal delegate void ElementHandler();
