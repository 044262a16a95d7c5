/*
 * Gives Excel the ribbon markup embedded in the assembly and turns each button press into a call
 * on one ExcelInteractionHelper; three callbacks pass it the application that ThisAddIn.Startup
 * put in Globals, so Startup must run first.
 */
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Office = Microsoft.Office.Core;

namespace CRMDocumentation
{
    [ComVisible(true)]
    public class Ribbon : Office.IRibbonExtensibility
    {
        readonly ExcelInteractionHelper helper = new ExcelInteractionHelper();

        public string GetCustomUI(string ribbonID)
        {
            // ribbonID is ignored; if no resource has this name, the stream is null and the
            // StreamReader constructor throws.
            using (var reader = new StreamReader(
                Assembly.GetExecutingAssembly().GetManifestResourceStream("CRMDocumentation.Ribbon.xml")))
            {
                return reader.ReadToEnd();
            }
        }

        //Ribbon callbacks, named by onAction in Ribbon.xml
        public void LoadCustomizations(Office.IRibbonControl control)
        {
            helper.LoadXml();
        }

        public void DocumentForms(Office.IRibbonControl control)
        {
            helper.DocForms(Globals.ThisAddIn.Application);
        }

        public void DocumentPicklists(Office.IRibbonControl control)
        {
            helper.DocPicklists(Globals.ThisAddIn.Application);
        }

        public void DocumentScripts(Office.IRibbonControl control)
        {
            helper.DocScripts(Globals.ThisAddIn.Application);
        }
    }
}
