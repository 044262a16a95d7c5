// Plays Excel for the CRM Documentation add-in, which Excel would load: it starts ThisAddIn in a stand-in
// Excel Application, presses the ribbon buttons named on the command line, in order, and prints the workbook.
// As Office runs a VSTO add-in with the add-in's own config, its config file (ExcelHost.exe.config) is the
// add-in's app.config.
using System;
using System.Linq;
using System.Xml.Linq;
using CRMDocumentation;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace ExcelHost
{
    class RibbonControl : Office.IRibbonControl
    {
        public string Id { get; set; }
    }

    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            var application = new Excel.Application();
            var addIn = new ThisAddIn();
            addIn.Startup(application);
            Office.IRibbonExtensibility ribbon = addIn.CreateRibbonExtensibilityObject();
            XNamespace ui = "http://schemas.microsoft.com/office/2006/01/customui";
            // Only button elements in the 2006/01 customUI namespace are found here, whereas Excel
            // also loads ribbon markup written in the later 2009/07 namespace.
            var buttons = XDocument.Parse(ribbon.GetCustomUI("Microsoft.Excel.Workbook")).Descendants(ui + "button").ToList();

            string missing = args.FirstOrDefault(label => buttons.All(b => (string)b.Attribute("label") != label));
            if (missing != null)
            {
                Console.Error.WriteLine("No button \"" + missing + "\" on the ribbon; its buttons are: " +
                                        string.Join(", ", buttons.Select(b => "\"" + (string)b.Attribute("label") + "\"")));
                return 1;
            }
            foreach (string label in args)
            {
                XElement button = buttons.First(b => (string)b.Attribute("label") == label);
                ribbon.GetType().GetMethod((string)button.Attribute("onAction"))
                    .Invoke(ribbon, new object[] { new RibbonControl { Id = (string)button.Attribute("id") } });
            }

            foreach (Excel.Worksheet sheet in application.Worksheets)
            {
                Console.WriteLine("Sheet " + sheet.Name);
                foreach (var cell in sheet.Contents.Where(c => c.Value.TryGetValue("Value2", out object v) && v + "" != ""))
                {
                    string line = "  " + Excel.Range.ColumnName(cell.Key.Item2) + cell.Key.Item1 + "  " + cell.Value["Value2"];
                    if (cell.Value.TryGetValue("Bold", out object bold) && (bool)bold) line += "  [bold]";
                    if (cell.Value.TryGetValue("Italic", out object italic) && (bool)italic) line += "  [italic]";
                    if (cell.Value.TryGetValue("Color", out object color))
                    {
                        int bgr = Convert.ToInt32(color);
                        line += string.Format("  [colour #{0:X2}{1:X2}{2:X2}]", bgr & 0xFF, (bgr >> 8) & 0xFF, (bgr >> 16) & 0xFF);
                    }
                    Console.WriteLine(line);
                }
                foreach (Excel.Range area in sheet.MergedAreas)
                {
                    Console.WriteLine("  merged " + area.Address);
                }
            }
            return 0;
        }
    }
}
