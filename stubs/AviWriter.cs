/// <summary>
/// Stand-in for the outside Windows video writer that ucImages holds (ucImages.cs:50). The
/// program only creates one; no member of it is called, so it has none.
/// </summary>
public class AviWriter
{
}
