// Stand-in for VSTO's Microsoft.Office.Tools.Ribbon: the base class of the add-in's ThisRibbonCollection.
namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Empty here; VSTO's class enumerates the add-in's ribbons.
    /// </summary>
    public abstract class RibbonReadOnlyCollection
    {
    }
}
