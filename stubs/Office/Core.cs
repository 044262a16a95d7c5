// Stand-in for Office's ribbon interfaces (Microsoft.Office.Core), with only what the add-in's ribbon
// and the host call.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }
}
