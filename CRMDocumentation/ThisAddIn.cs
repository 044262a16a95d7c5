using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace CRMDocumentation
{
    public class ThisAddIn
    {
        internal Excel.Application Application;

        //Excel's add-in loader starts the add-in in the application it runs
        public void Startup(Excel.Application application)
        {
            Application = application;
            // Ribbon callbacks reach Application only through Globals, so this must be set before
            // any button is pressed.
            Globals.ThisAddIn = this;
        }

        //Excel asks the add-in for its ribbon
        public Office.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new Ribbon();
        }
    }

    internal static class Globals
    {
        internal static ThisAddIn ThisAddIn;
    }
}
