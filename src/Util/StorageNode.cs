namespace Dravario.Util
{
    /// <summary>
    /// Storage node of a virtual environment, kept in VERuntimeInfo's saved JSON.
    /// </summary>
    public class StorageNode
    {
    }
}
