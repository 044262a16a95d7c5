/*
 * Runs the add-in's ribbon callbacks on an Excel application each test creates and checks the
 * sheets they leave: names, cell values, fonts and colours. One test instead runs ExcelHost in a
 * child process with an edited config. Press plays the user from a background task, using xdotool
 * on the display to type a path into the Open dialog and close message boxes with Return while the
 * callback runs. Tests run one at a time, as they share the display.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CRMDocumentation.Tests
{
    // The add-in's jobs as Excel runs them: ThisAddIn started in an Excel application, its ribbon's buttons
    // pressed, and the Open dialog answered as a user does, with xdotool on the display.
    public class AddInTests
    {
        /// <summary>
        /// The output folder; it must hold customizations.xml, ExcelHost.exe with its config, and
        /// the DLLs.
        /// </summary>
        static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string Export = Path.Combine(Folder, "customizations.xml");
        /// <summary>
        /// Ids of Open windows already seen by any test; static so a later test never types into a
        /// window an earlier test answered.
        /// </summary>
        static readonly HashSet<string> Dialogs = new HashSet<string>();
        readonly Excel.Application excel = new Excel.Application();
        readonly Ribbon ribbon;

        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own Excel application and
        /// ribbon, and Globals.ThisAddIn points at this test's add-in.
        /// </summary>
        public AddInTests()
        {
            var addIn = new ThisAddIn();
            addIn.Startup(excel);
            ribbon = (Ribbon)addIn.CreateRibbonExtensibilityObject();
        }

        [Fact]
        public void LoadCustomizationsTakesAnExportZipAndEveryEntityWithAFormSorted()
        {
            string zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            using (ZipFile file = ZipFile.Create(zip))
            {
                file.BeginUpdate();
                file.Add(Export, "customizations.xml");
                file.CommitUpdate();
            }
            Run(ribbon.LoadCustomizations, zip);
            Run(ribbon.DocumentScripts);
            Assert.Equal(new[] { "Sheet1", "Account-Script", "Contact-Script" },
                         excel.Worksheets.Cast<Excel.Worksheet>().Select(sheet => sheet.Name));
        }

        [Fact]
        public void DocumentFormsWritesEachFieldWithItsTypeAndRequiredLevel()
        {
            Run(ribbon.LoadCustomizations, Export);
            Run(ribbon.DocumentForms);
            Assert.Equal("Entity: Account \"Customer\" (1)", Cell("Account-Form", "A1").Value2);
            Assert.Equal("Section: Account Information", Cell("Account-Form", "A3").Value2);
            Assert.Equal(new object[] { "name", "Company", "Account Name", "Type the company name", "nvarchar text (160)" },
                         Row("Account-Form", 5, 5));
            Assert.Equal(-16776961, Cell("Account-Form", "A5").Font.Color);
            Assert.Equal("int (0, 1000000)", Cell("Account-Form", "E6").Value2);
            Assert.Equal(-4165632, Cell("Account-Form", "A6").Font.Color);
            Assert.Null(Cell("Account-Form", "A7").Font.Color);
            Assert.Equal("Section: Name (hidden)", Cell("Contact-Form", "A3").Value2);
            Assert.Equal("nvarchar text (50)", Cell("Contact-Form", "E5").Value2);
            Assert.Equal(new object[] { "parentcustomerid", "Parent Customer", "Parent Customer", "The account the contact works for", "Lookup" },
                         Row("Contact-Form", 6, 5));
            Assert.Equal(-4165632, Cell("Contact-Form", "A6").Font.Color);
            Assert.Equal(true, Cell("Contact-Form", "A8").Font.Bold);
        }

        [Fact]
        public void DocumentPicklistsListsEachOptionWithTheDefaultInBold()
        {
            Run(ribbon.LoadCustomizations, Export);
            Run(ribbon.DocumentPicklists);
            // A1 holds the picklist's label with B1 empty, A2 its name in parentheses, and rows 3
            // onward one option each, value in A and label in B.
            Assert.Equal(new object[] { "Industry", null }, Row("Account-Picklst", 1, 2));
            Assert.Equal("(IndustryCode)", Cell("Account-Picklst", "A2").Value2);
            Assert.Equal(new object[] { "1", "Accounting" }, Row("Account-Picklst", 3, 2));
            Assert.Equal(new object[] { "3", "Retail" }, Row("Account-Picklst", 5, 2));
            // Bold reads null where no bold was set, so only B4, the middle option, is bold.
            Assert.Equal(new object[] { null, true, null }, new[] { 3, 4, 5 }.Select(row => Cell("Account-Picklst", "B" + row).Font.Bold));
        }

        [Fact]
        public void DocumentScriptsWritesFormAndFieldEventsLineByLine()
        {
            Run(ribbon.LoadCustomizations, Export);
            Run(ribbon.DocumentScripts);
            // Row 2 is the form's onload event, with - in the two columns a field row fills with
            // label and name; the script's later lines go on down column F.
            Assert.Equal(new object[] { "Form", "-", "-", "onload", "true", "if (crmForm.FormType == 1)" }, Row("Account-Script", 2, 6));
            Assert.Equal("   crmForm.all.name.DataValue = \"A & B\";", Cell("Account-Script", "F4").Value2);
            Assert.Equal(new object[] { "Field", "Industry", "industrycode", "onchange", "false", "alert(crmForm.all.industrycode.SelectedText);" },
                         Row("Account-Script", 7, 6));
            Assert.Null(Cell("Contact-Script", "A2").Value2);
        }

        [Theory]
        [InlineData("version=\"3.0.0.0\"", 5)]
        [InlineData("", 1)]
        public void LoadWarnsOfAnotherVersionAndRefusesAFileThatIsNoExport(string version, int sheets)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(file, File.ReadAllText(Export).Replace("version=\"4.0.0.0\"", version));
            // Both files bring one message box and the document buttons must show none; the other
            // version still documents, 1 default sheet plus 2 entities times 2 jobs making 5,
            // while the refused file leaves Sheet1 alone.
            Run(ribbon.LoadCustomizations, file, 1);
            Run(ribbon.DocumentForms);
            Run(ribbon.DocumentPicklists);
            Assert.Equal(sheets, excel.Worksheets.Count);
        }

        [Fact]
        public void PressingADocumentButtonAgainAddsNoSecondSheet()
        {
            Run(ribbon.LoadCustomizations, Export);
            Run(ribbon.DocumentPicklists);
            Run(ribbon.DocumentPicklists);
            Assert.Equal(3, excel.Worksheets.Count);
        }

        // Excel's host, with AllEntitites off and Entities naming Campaign, which the export lacks, and Contact.
        [Fact]
        public void WithoutAllEntititesTheEntitiesSettingNamesTheEntitiesThatTheExportHolds()
        {
            // The host runs from a fresh copy of the output folder, so its edited config leaves
            // the shared ExcelHost.exe.config untouched.
            string host = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            foreach (string file in Directory.GetFiles(Folder, "*.dll").Concat(new[] { Path.Combine(Folder, "ExcelHost.exe") }))
            {
                File.Copy(file, Path.Combine(host, Path.GetFileName(file)));
            }
            File.WriteAllText(Path.Combine(host, "ExcelHost.exe.config"),
                              File.ReadAllText(Path.Combine(Folder, "ExcelHost.exe.config"))
                                  .Replace("<value>True</value>", "<value>False</value>").Replace("<string>Account</string>", "<string>Campaign</string>"));
            string output = null;
            Press(() =>
            {
                // The host presses the labelled buttons in order, and Press answers its Open
                // dialog with the export, as xdotool finds windows of any process on the display.
                var start = new ProcessStartInfo("mono", "\"" + Path.Combine(host, "ExcelHost.exe") + "\" \"Load Customizations\" \"Document Picklists\" \"Document Scripts\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                using (Process process = Process.Start(start))
                {
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }
            }, Export);
            Assert.Contains("Sheet Contact-Picklst", output);
            Assert.Contains("Sheet Contact-Script", output);
            Assert.DoesNotContain("Sheet Account-", output);
            Assert.DoesNotContain("Sheet Campaign-", output);
        }

        Excel.Range Cell(string sheet, string address)
        {
            return excel.Worksheets.Cast<Excel.Worksheet>().Single(s => s.Name == sheet).get_Range(address, address);
        }

        object[] Row(string sheet, int row, int columns)
        {
            // Reads a row's first columns left to right; ColumnName gives the letters, so
            // Row(sheet, 5, 3) reads A5, B5 and C5.
            return Enumerable.Range(1, columns).Select(column => Cell(sheet, Excel.Range.ColumnName(column) + row).Value2).ToArray();
        }

        // Presses a ribbon button; asserts how many message boxes came up.
        void Run(Action<Office.IRibbonControl> button, string file = null, int boxes = 0)
        {
            // The callbacks get null for the control, which none of them reads; with boxes left at
            // 0, any message box fails the test.
            Assert.Equal(boxes, Press(() => button(null), file));
        }

        // Runs press as a user would: answers the Open dialog with file, where given, and closes with Return
        // each message box that comes up; returns how many did.
        static int Press(Action press, string file = null)
        {
            int boxes = 0;
            var done = new ManualResetEventSlim();
            Task user = Task.Run(() =>
            {
                if (file != null)
                {
                    // A new Open window: one that ShowDialog closed stays on the display until its process next calls X.
                    while (Xdotool("search --sync --onlyvisible --name ^Open$").Split('\n').Count(Dialogs.Add) == 0)
                    {
                        // Count(Dialogs.Add) records every id found and counts the new ones, so
                        // the loop ends once an unseen Open window is visible.
                        Thread.Sleep(100);
                    }
                    Thread.Sleep(500);
                    Xdotool("type --delay 10 \"" + file + "\"");
                    Xdotool("key Return");
                }
                // Until done is set, every half second a visible window named exactly OK is
                // counted and closed with Return.
                while (!done.Wait(500))
                {
                    if (Xdotool("search --onlyvisible --name ^OK$") != "")
                    {
                        boxes++;
                        Xdotool("key Return");
                    }
                }
            });
            try
            {
                press();
            }
            finally
            {
                // Runs even when press throws, so the task stops before the next test and boxes is
                // read only after the task has ended.
                done.Set();
                user.Wait();
            }
            return boxes;
        }

        static string Xdotool(string arguments)
        {
            // timeout kills xdotool after 30 seconds, so a --sync search with no match returns
            // nothing; Trim drops the trailing newline, so no match reads as an empty string.
            var start = new ProcessStartInfo("timeout", "30 xdotool " + arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }
    }
}
