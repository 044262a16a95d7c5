/*
 * Reads a CRM configuration export, a customizations.xml file or a zip holding one, into an
 * XmlDocument, then writes Excel worksheets that document each chosen entity's forms, picklist
 * options and form and field event scripts. LoadXml has to run first, since it sets the document,
 * the language code and the entity list that DocForms, DocPicklists and DocScripts all read. Each
 * Doc method makes one sheet per entity and skips entities whose sheet already exists. It writes
 * by moving Excel's active cell, and the header helpers leave the active cell on the row after
 * what they wrote. Most errors end in catch blocks that show a message box; those in the
 * Excel-writing methods also switch screen updating back on.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Collections;
using System.Xml;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Specialized;

namespace CRMDocumentation
{
    /// <summary>
    /// Holds the loaded export and the entity list between calls; on an instance whose LoadXml has
    /// not filled them, the Doc methods find an empty entity list and write nothing.
    /// </summary>
    class ExcelInteractionHelper
    {
        /// <summary>
        /// The parsed export. It stays null until LoadXml accepts a document with a version
        /// attribute on ImportExportXml; DocPicklists and DocScripts test it for null, while
        /// DocForms reaches it only through entities in scEntities.
        /// </summary>
        XmlDocument xdCustomizations;

        /// <summary>
        /// Entity names to document, in the order sheets are created. LoadXml sorts it
        /// alphabetically in place; in all-entities mode it appends to this collection without
        /// clearing it first, so a second load adds the names again.
        /// </summary>
        public StringCollection scEntities = new StringCollection();

        //just missing parameter object for excel VSTO
        static object missing = Type.Missing;

        /// <summary>
        /// Sets nothing; all state comes from LoadXml.
        /// </summary>
        public ExcelInteractionHelper()
        {
            //empty constructor
        }

        /// <summary>
        /// Overwritten by DocForms for each entity it documents and passed to the form header;
        /// DocPicklists uses a local of the same name instead.
        /// </summary>
        public string strEntityLocalizedName;
        /// <summary>
        /// Taken from the export's root languagecode attribute; every language-filtered label and
        /// description lookup compares against it, so text stored only in other languages is not
        /// found.
        /// </summary>
        public string strLanguageCode;

        //Load the customizations.xml file from the export
        public void LoadXml()
        {
            // Any failure from here on, from the file dialog through the XPath reads, ends in the
            // single catch below, which only shows the message; fields set before the failure keep
            // their values.
            try
            {
                // With XmlResolver set to null the parser does not fetch external resources, such
                // as DTDs, that the file refers to.
                var xmlDoc = new XmlDocument { XmlResolver = null };
                // Only one existing .xml or .zip file can be picked.
                var openFileDialog1 = new OpenFileDialog
                                          {
                                              Filter =
                                                  "CRM 4.0 Configuration Export (*.xml,*.zip)|*.xml;*.zip",
                                              CheckFileExists = true,
                                              CheckPathExists = true,
                                              Multiselect = false
                                          };
                // The dialog result is not checked: if the user cancels, FileName stays empty, the
                // name fails the .xml test, and opening it as a zip throws into the catch.
                openFileDialog1.ShowDialog();

                // The extension test ignores case (the true argument), so .XML matches too;
                // anything else is read as a zip archive.
                if (openFileDialog1.FileName.EndsWith(".xml", true, null))
                {
                    // A plain XML file is parsed straight from disk.
                    xmlDoc.Load(openFileDialog1.FileName);
                }
                else
                {
                    // Collects the bytes of the matching zip entry so they can be parsed as a
                    // standalone stream.
                    var zipStream = new MemoryStream();

                    // ZipInputStream walks the archive entry by entry; after GetNextEntry, Read
                    // returns only that entry's decompressed bytes and 0 at its end.
                    var s = new ZipInputStream(File.OpenRead(openFileDialog1.FileName));

                    ZipEntry theEntry;
                    // Every entry is visited; only those named customizations.xml are copied, the
                    // others are passed over unread.
                    while ((theEntry = s.GetNextEntry()) != null)
                    {

                        // Path.GetFileName drops any folder part, so customizations.xml is found
                        // at any depth in the archive.
                        string fileName = Path.GetFileName(theEntry.Name);
                        if (fileName == "customizations.xml")
                        {
                            // Copies the entry in 2048-byte chunks; size holds how many bytes the
                            // last Read returned, so a final partial chunk of, say, 700 bytes
                            // writes just those 700.
                            int size = 2048;
                            var data = new byte[2048];
                            while (true)
                            {
                                size = s.Read(data, 0, data.Length);

                                if (size > 0)
                                {
                                    zipStream.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            // Rewinds the memory stream, which the writes left at its end; without
                            // this Load would see no data.
                            zipStream.Position = 0;
                            xmlDoc.Load(zipStream);
                        }
                    }
                }


                if (xmlDoc != null)
                {
                    // A root ImportExportXml with a version attribute is the minimum accepted; a
                    // file without it is refused and xdCustomizations keeps whatever it held
                    // before.
                    if (xmlDoc.SelectSingleNode("/ImportExportXml/@version") != null)
                    {
                        if (xmlDoc.SelectSingleNode("/ImportExportXml/@version").InnerText == "4.0.0.0")
                        {
                            xdCustomizations = xmlDoc;
                        }
                        else
                        {
                            MessageBox.Show(
                                "This does not appear to be a CRM 4.0.0.0 Export, your results may vary.");
                        }
                        xdCustomizations = xmlDoc;
                    }
                    else
                    {
                        MessageBox.Show(
                            "This does not appear to be a valid CRM Export, please try another file.");
                    }
                }

                // Also runs on a previously loaded document when this load was refused.
                if (xdCustomizations != null)
                {
                    var settings = new Properties.Settings();

                    // Throws if the root has no languagecode attribute, which the catch turns into
                    // a message.
                    strLanguageCode =
                        xdCustomizations.SelectSingleNode("/ImportExportXml/@languagecode").
                            InnerText;

                    // The setting, spelled as it stands, chooses between documenting every entity
                    // that has form XML and a fixed list kept in the settings.
                    if (settings.AllEntitites)
                    {
                        string stMyEntity;

                        // FormXml[../Name] picks FormXml elements whose parent entity has a Name
                        // child, so each hit yields that entity's name through ../Name.
                        XmlNodeList xlEntities =
                            xdCustomizations.SelectNodes(
                                "ImportExportXml/Entities/Entity/FormXml[../Name]");

                        foreach (XmlNode xnSingleEntity in xlEntities)
                        {
                            stMyEntity =
                                xnSingleEntity.SelectSingleNode(
                                    "../Name").InnerText;

                            scEntities.Add(stMyEntity);
                        }
                    }
                    else
                    {
                        // Replaces the collection with the settings list rather than adding to it.
                        scEntities = settings.Entities;
                    }
                }
                // ArrayList.Adapter wraps the StringCollection without copying, so Sort reorders
                // scEntities itself; sheets are later created in that alphabetical order, e.g.
                // contact before lead.
                ArrayList aSortedList = ArrayList.Adapter(scEntities);
                aSortedList.Sort();
            }
            catch (Exception ex)
            {
                // One catch covers every failure in the method, so the user sees the error text
                // but not which step failed.
                MessageBox.Show("An error occurred " + ex.Message);
            }

        }

        /// <summary>
        /// Process standard entity forms
        /// </summary>
        /// <param name="thisApp"></param>
        public void DocForms(Microsoft.Office.Interop.Excel.Application thisApp)
        {
            //Loop through all entities
            try
            {


                // The try surrounds the entity loop, so an exception on one entity, such as a
                // missing label in the chosen language, stops all entities after it.
                foreach (string stEntityName in scEntities)
                {
                    // The name is placed inside single quotes in the XPath and must match the Name
                    // element exactly, including case.
                    XmlNode xnEntity =
                        xdCustomizations.SelectSingleNode(
                            "ImportExportXml/Entities/Entity[Name='" + stEntityName + "']");

                    // Sheet names keep the first 20 characters plus -Form, staying within Excel's
                    // 31-character limit; e.g. new_customerfeedbackrecord becomes
                    // new_customerfeedback-Form. Two entities whose names share the first 20
                    // characters map to the same sheet, so only the first is written.
                    String strSheetName = stEntityName;
                    strSheetName = Left(strSheetName, 20) + "-Form";


                    // Skips entities absent from the export and entities whose sheet is already in
                    // the workbook, so running the command again only adds sheets for entities not
                    // yet documented.
                    if (xnEntity != null && !SheetExists(thisApp, strSheetName))
                    {
                        // ObjectTypeCode and the localized entity name must exist; a missing node
                        // throws on InnerText.
                        string strObjectTypeCode =
                            xnEntity.SelectSingleNode("ObjectTypeCode").InnerText;

                        // Stored in the field so the form header below can use it for every form
                        // of this entity.
                        strEntityLocalizedName =
                            xnEntity.SelectSingleNode(
                                "EntityInfo/entity/LocalizedNames/LocalizedName[@languagecode='" + strLanguageCode +
                                "']/@description").InnerText;

                        // CreateSheet adds and activates the sheet, so every following write
                        // through ActiveCell lands on it.
                        CreateSheet(Globals.ThisAddIn.Application, strSheetName);

                        //Grab each form for this entity
                        foreach (
                            XmlNode xnFormName in
                                xnEntity.SelectNodes(
                                    "FormXml/forms/entity[form/@type='main']/form"))
                        {
                            String strFormType = xnFormName.Attributes["type"].Value;

                            // The form query selects every form element under an entity element
                            // that has at least one form of type main, and each selected form gets
                            // its own header, tab list and footer.
                            WriteFormFormHeader(thisApp, strEntityLocalizedName, stEntityName,
                                                strObjectTypeCode);

                            //Grab each tab
                            foreach (XmlNode xnTabName in xnFormName.SelectNodes("tabs/tab"))
                            {
                                //Feed it languagecode for Preferred Lanaguage reason
                                string strTabLabel =
                                    xnTabName.SelectSingleNode(
                                        "labels/label[@languagecode='" + strLanguageCode + "']/@description")
                                        .InnerText;
                                // Tab labels are looked up for strLanguageCode only; a tab without
                                // a label in that language throws before this header is written.
                                WriteFormTabHeader(thisApp, strTabLabel);

                                //Grab sections
                                foreach (XmlNode xnSectionName in xnTabName.SelectNodes("sections/section"))
                                {
                                    // Same language rule as the tab label; a missing label throws
                                    // and ends the run.
                                    string strSectionLabel =
                                        xnSectionName.SelectSingleNode(
                                            "labels/label[@languagecode='" + strLanguageCode + "']/@description")
                                            .InnerText;

                                    // showlabel must be present on every section; its text is
                                    // passed on so hidden sections get marked.
                                    string strSectionShowLabel =
                                        xnSectionName.SelectSingleNode("@showlabel").InnerText;

                                    WriteFormSectionHeader(thisApp, strSectionLabel, strSectionShowLabel);

                                    // Turning updating on and off again lets Excel repaint once
                                    // per section, then suspends repainting while the rows are
                                    // written.
                                    thisApp.ScreenUpdating = true;
                                    thisApp.ScreenUpdating = false;

                                    // Writes the five column captions once per section, directly
                                    // under the section header.
                                    WriteFormRowHeader(thisApp);

                                    //Grab each row
                                    foreach (XmlNode xnRow in xnSectionName.SelectNodes("rows/row[cell]"))
                                    {
                                        //Grab each Cell with a control - Ignore iframes for now
                                        foreach (
                                            XmlNode xnCell in xnRow.SelectNodes("cell[control]"))
                                        {
                                            #region "DeclareVariables"

                                            // Every value starts empty, so a cell whose attribute
                                            // or relationship is not found writes blank text
                                            // instead of values left from the previous cell.
                                            string stAttributePhysicalName = "";
                                            string strAttributeLocalizedName = "";
                                            string strAttributeDisplayName = "";
                                            string strAttributeDescription = "";
                                            string strAttributeType = "";
                                            string strAttributeLength = "";
                                            string strMaxLength = "";
                                            string strAttributeFormat = "";
                                            string strAttributeMinValue = "";
                                            string strAttributeMaxValue = "";
                                            string strAttributeAccuracy = "";
                                            string strAttributeDefaultValue = ""; //Default Value of string attributes
                                            string strAttributeDisabled = "";
                                            string strAttributeRequiredLevel = "";

                                            #endregion


                                            // datafieldname binds the control to an attribute;
                                            // controls without it keep an empty physical name.
                                            if (xnCell.SelectSingleNode("control/@datafieldname") != null)
                                            {
                                                stAttributePhysicalName =
                                                    xnCell.SelectSingleNode(
                                                        "control/@datafieldname").InnerText;
                                                //getting field name
                                            }

                                            // The label shown on the form, in the chosen language;
                                            // left empty when the cell has none.
                                            if (
                                                xnCell.SelectSingleNode(
                                                    "labels/label[@languagecode='" + strLanguageCode + "']/@description") !=
                                                null)
                                            {
                                                //    Get the default full name
                                                strAttributeLocalizedName =
                                                    xnCell.SelectSingleNode(
                                                        "labels/label[@languagecode='" + strLanguageCode +
                                                        "']/@description").InnerText;
                                            }

                                            if (xnCell.SelectSingleNode("control/@disabled") != null)
                                            {
                                                //attribute is disabled
                                                strAttributeDisabled =
                                                    xnCell.SelectSingleNode(
                                                        "control/@disabled").InnerText;
                                            }

                                            // XPath 1.0 has no lower-case function, so translate
                                            // maps A-Z to a-z on PhysicalName while ToLower does
                                            // the same to the form's name, giving a
                                            // case-insensitive match; e.g. a control bound to
                                            // AccountNumber finds an attribute stored as
                                            // accountnumber.
                                            if (xnEntity.SelectSingleNode("EntityInfo/entity/attributes/attribute[translate(@PhysicalName, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz') = '" + stAttributePhysicalName.ToLower() + "']") != null)
                                            {
                                                //Non-Lookup
                                                XmlNode xnAttribute =
                                                    xnEntity.SelectSingleNode(
                                                        "EntityInfo/entity/attributes/attribute[translate(@PhysicalName, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz') = '" + stAttributePhysicalName.ToLower() + "']");

                                                // The display name fills the Advanced Find label
                                                // column; each property below is read only if its
                                                // node exists, otherwise it stays empty.
                                                if (xnAttribute.SelectSingleNode("displaynames/displayname[@languagecode='" + strLanguageCode + "']/@description") != null)
                                                {
                                                    strAttributeDisplayName =
                                                        xnAttribute.SelectSingleNode("displaynames/displayname[@languagecode='" + strLanguageCode + "']/@description").InnerText;
                                                }
                                                if (xnAttribute.SelectSingleNode("Descriptions/Description[@languagecode='" + strLanguageCode + "']/@description") != null)
                                                {
                                                    //getting descriptions
                                                    strAttributeDescription =
                                                        xnAttribute.SelectSingleNode("Descriptions/Description[@languagecode='" + strLanguageCode + "']/@description").InnerText;

                                                }

                                                // RequiredLevel decides the font colour of the
                                                // physical-name cell further down.
                                                if (xnAttribute.SelectSingleNode("RequiredLevel") != null)
                                                {
                                                    //Get RequiredLevel
                                                    strAttributeRequiredLevel =
                                                        xnAttribute.SelectSingleNode("RequiredLevel").InnerText;
                                                }
                                                // Type, Length, MaxLength, Format, MinValue and
                                                // MaxValue feed the type text built in the switch
                                                // below.
                                                if (xnAttribute.SelectSingleNode("Type") != null)
                                                {
                                                    strAttributeType =
                                                        xnAttribute.SelectSingleNode("Type").InnerText;
                                                }

                                                if (xnAttribute.SelectSingleNode("Length") != null)
                                                {
                                                    strAttributeLength =
                                                        xnAttribute.SelectSingleNode("Length").InnerText;
                                                }
                                                if (xnAttribute.SelectSingleNode("MaxLength") != null)
                                                {
                                                    strMaxLength =
                                                        xnAttribute.SelectSingleNode("MaxLength").InnerText;
                                                }
                                                if (xnAttribute.SelectSingleNode("Format") != null)
                                                {
                                                    strAttributeFormat =
                                                        xnAttribute.SelectSingleNode("Format").InnerText;
                                                }
                                                if (xnAttribute.SelectSingleNode("MinValue") != null)
                                                {
                                                    strAttributeMinValue =
                                                        xnAttribute.SelectSingleNode("MinValue").InnerText;
                                                }
                                                if (xnAttribute.SelectSingleNode("MaxValue") != null)
                                                {
                                                    strAttributeMaxValue =
                                                        xnAttribute.SelectSingleNode("MaxValue").InnerText;
                                                }
                                                if (xnAttribute.SelectSingleNode("Accuracy") != null)
                                                {
                                                    strAttributeAccuracy =
                                                        xnAttribute.SelectSingleNode("Accuracy").InnerText;
                                                }
                                                if (xnAttribute.SelectSingleNode("DefaultValue") != null)
                                                {
                                                    strAttributeDefaultValue =
                                                        xnAttribute.SelectSingleNode("DefaultValue").InnerText;
                                                }
                                            }

                                            // A relationship whose ReferencingAttributeName
                                            // matches the field, compared case-insensitively the
                                            // same way, marks the field as a lookup. The search
                                            // covers relationships of the whole export, not only
                                            // this entity's, and the first match wins.
                                            if (
                                                xdCustomizations.SelectSingleNode(
                                                    "ImportExportXml/EntityRelationships/EntityRelationship[translate(ReferencingAttributeName, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz') ='" + stAttributePhysicalName.ToLower() + "']") != null)
                                            {
                                                //This is a Lookup

                                                XmlNode xnLookUp =
                                                    xdCustomizations.SelectSingleNode(
                                                        "ImportExportXml/EntityRelationships/EntityRelationship[translate(ReferencingAttributeName, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz') ='" + stAttributePhysicalName.ToLower() + "']");


                                                // These run after the attribute block, so when both
                                                // match, the relationship's display name,
                                                // description and required level replace the
                                                // attribute's, but only where the relationship has a
                                                // value.
                                                if (
                                                    xnLookUp.SelectSingleNode(
                                                        "field/displaynames/displayname[@languagecode='" + strLanguageCode + "']/@description") != null)
                                                {
                                                    strAttributeDisplayName =
                                                        xnLookUp.SelectSingleNode(
                                                            "field/displaynames/displayname[@languagecode='" + strLanguageCode + "']/@description").InnerText;
                                                }

                                                if (
                                                    xnLookUp.SelectSingleNode(
                                                        "RelationshipDescription/Descriptions/Description[@languagecode='" + strLanguageCode + "']/@description") != null)
                                                {
                                                    //getting descriptions
                                                    strAttributeDescription =
                                                        xnLookUp.SelectSingleNode("RelationshipDescription/Descriptions/Description[@languagecode='" + strLanguageCode + "']/@description").InnerText;
                                                }

                                                if (xnLookUp.SelectSingleNode("field/@requiredlevel") != null)
                                                {
                                                    //field requiredlevel
                                                    strAttributeRequiredLevel =
                                                        xnLookUp.SelectSingleNode("field/@requiredlevel").InnerText;
                                                }

                                                // Lookup is not a case in the switch below, so it is
                                                // written as is.
                                                strAttributeType = "Lookup";
                                            }

                                            // Each field fills one row of five columns starting at
                                            // the active cell: physical name, form label, Advanced
                                            // Find label, description and type.
                                            Excel.Range rBoxTop =
                                                thisApp.ActiveCell;

                                            // A field with no physical name leaves the first cell
                                            // blank; the dash only goes into the local variable.
                                            if (stAttributePhysicalName == "")
                                            {
                                                stAttributePhysicalName = "-";

                                            }
                                            else
                                            {

                                                rBoxTop.Value2 =
                                                    stAttributePhysicalName;
                                            }

                                            // Thin left borders on each of the five cells, plus a
                                            // right border on the last, draw the row's grid lines.
                                            rBoxTop.Borders[Excel.XlBordersIndex.xlEdgeLeft
                                            ].LineStyle = Excel.XlLineStyle.xlContinuous;
                                            rBoxTop.Borders[Excel.XlBordersIndex.xlEdgeLeft
                                            ].Weight = Excel.XlBorderWeight.xlThin;
                                            // Only the physical-name cell is coloured; any
                                            // required level other than these two values keeps the
                                            // default font colour.
                                            if (strAttributeRequiredLevel == "required")
                                            {
                                                //Required
                                                rBoxTop.Font.Color = -16776961;
                                                //FONT COLOR Red
                                            }
                                            if (strAttributeRequiredLevel == "recommended")
                                            {
                                                //Recommended
                                                rBoxTop.Font.Color = -4165632;
                                                //FONT COLOR Blue
                                            }


                                            // Offsets are relative to rBoxTop, so the active cell
                                            // does not need to move until the whole row is
                                            // written.
                                            rBoxTop.get_Offset(0, 1).Value2 = strAttributeLocalizedName;
                                            rBoxTop.get_Offset(0, 1).Borders[Excel.XlBordersIndex.xlEdgeLeft
                                                                      ].LineStyle = Excel.XlLineStyle.xlContinuous;
                                            rBoxTop.get_Offset(0, 1).Borders[Excel.XlBordersIndex.xlEdgeLeft
                                                                      ].Weight = Excel.XlBorderWeight.xlThin;

                                            rBoxTop.get_Offset(0, 2).Value2 = strAttributeDisplayName;
                                            //Set The Display Name 
                                            rBoxTop.get_Offset(0, 2).Borders[Excel.XlBordersIndex.xlEdgeLeft
                                                                      ].LineStyle = Excel.XlLineStyle.xlContinuous;
                                            rBoxTop.get_Offset(0, 2).Borders[Excel.XlBordersIndex.xlEdgeLeft
                                            ].Weight = Excel.XlBorderWeight.xlThin;

                                            rBoxTop.get_Offset(0, 3).Value2 = strAttributeDescription;
                                            //Set The Description. 
                                            rBoxTop.get_Offset(0, 3).Borders[Excel.XlBordersIndex.xlEdgeLeft
                                            ].LineStyle = Excel.XlLineStyle.xlContinuous;
                                            rBoxTop.get_Offset(0, 3).Borders[Excel.XlBordersIndex.xlEdgeLeft
                                            ].Weight = Excel.XlBorderWeight.xlThin;

                                            // Builds the type text. nvarchar uses MaxLength,
                                            // falling back to Length: Format text, MaxLength empty
                                            // and Length 100 give nvarchar text (100). int appends
                                            // its range: MinValue 0 and MaxValue 100 give int (0,
                                            // 100). Other types pass through unchanged.
                                            switch (strAttributeType)
                                            {
                                                case "nvarchar":
                                                    if (strMaxLength == "")
                                                    {
                                                        strMaxLength = strAttributeLength;
                                                    }
                                                    strAttributeType = strAttributeType + " " + strAttributeFormat + " (" + strMaxLength + ")";
                                                    break;
                                                case "int":
                                                    strAttributeType = strAttributeType + " (" + strAttributeMinValue + ", " + strAttributeMaxValue + ")";
                                                    break;

                                            }

                                            rBoxTop.get_Offset(0, 4).Value2 = strAttributeType;
                                            //Set The Control Type. 
                                            rBoxTop.get_Offset(0, 4).Borders[Excel.XlBordersIndex.xlEdgeRight
                                            ].LineStyle = Excel.XlLineStyle.xlContinuous;
                                            rBoxTop.get_Offset(0, 4).Borders[Excel.XlBordersIndex.xlEdgeRight
                                            ].Weight = Excel.XlBorderWeight.xlThin;
                                            rBoxTop.get_Offset(0, 4).Borders[Excel.XlBordersIndex.xlEdgeLeft
                                            ].LineStyle = Excel.XlLineStyle.xlContinuous;
                                            rBoxTop.get_Offset(0, 4).Borders[Excel.XlBordersIndex.xlEdgeLeft
                                            ].Weight = Excel.XlBorderWeight.xlThin;

                                            // Moving down one row after each field keeps the next
                                            // field, or the next section header, below this one.
                                            rBoxTop.get_Offset(1, 0).Activate();
                                        } //end foreach shared control/row/cell
                                    } //end foreach row

                                } //end foreach section
                            } //end foreach tab

                            // Closes each form with a shaded band matching the form header.
                            WriteFormFormFooter(thisApp);

                        } //end foreach form

                        // Autofits the columns once the entity's forms are written; it has no
                        // catch of its own, so its failures land in the catch below.
                        FormatColumnWidth(thisApp);
                    }
                    // Runs for every entity in the list, skipped ones included, applying page
                    // setup to whichever sheet is active.
                    FormatSheetLandscape(thisApp);

                    //Next sheet - entity
                } //end for each entity
                // Restores screen updating after the loop, since each section turned it off.
                thisApp.ScreenUpdating = true;

            }
            catch (Exception ex)
            {

                // On failure updating is restored here too, so Excel repaints again after a
                // partial run.
                MessageBox.Show("An error occurred- " + ex.Message);
                thisApp.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// Process standard picklists
        /// </summary>
        /// <param name="thisApp"></param>
        public void DocPicklists(Microsoft.Office.Interop.Excel.Application thisApp)
        {
            // As in DocForms, one try covers all entities, so a failure stops the rest.
            try
            {
                // Without a loaded document the method does nothing and shows no message.
                if (xdCustomizations != null)
                {
                    //Loop through all entities
                    foreach (string stEntityName in scEntities)
                    {
                        // The -Picklst suffix keeps the 20-character prefix plus suffix at 28
                        // characters, within Excel's sheet-name limit.
                        string strSheetName = stEntityName;
                        strSheetName = Left(strSheetName, 20) + "-Picklst";

                        XmlNode xnEntity =
                            xdCustomizations.SelectSingleNode(
                                "ImportExportXml/Entities/Entity[Name='" + stEntityName + "']");

                        // Same skip rule as DocForms: missing entities and existing sheets are
                        // passed over.
                        if (xnEntity != null && !SheetExists(thisApp, strSheetName))
                        {
                            string strObjectTypeCode =
                                   xnEntity.SelectSingleNode("ObjectTypeCode").InnerText;

                            // Must resolve for the chosen language or it throws; this local hides
                            // the field of the same name.
                            string strEntityLocalizedName =
                                xnEntity.SelectSingleNode(
                                    "EntityInfo/entity/LocalizedNames/LocalizedName[@languagecode='" + strLanguageCode + "']/@description").InnerText;

                            CreateSheet(Globals.ThisAddIn.Application, strSheetName);

                            // Starts one column to the right because option values are written one
                            // column left of the active cell; on a fresh sheet with A1 active the
                            // first block starts in B1 and uses columns A and B.
                            Excel.Range rStart = (Excel.Range)thisApp.Cells[
                                thisApp.ActiveCell.Row,
                                thisApp.ActiveCell.Column + 1];
                            rStart.Activate();

                            //Grab each form for this entity
                            foreach (
                                XmlNode xnFormName in
                                    xnEntity.SelectNodes(
                                        "FormXml/forms/entity[form/@type='main']/form"))
                            {
                                //Grab each tab
                                foreach (XmlNode xnTabName in xnFormName.SelectNodes("tabs/tab"))
                                {
                                    //Grab sections
                                    foreach (XmlNode xnSectionName in xnTabName.SelectNodes("sections/section"))
                                    {
                                        //Grab each row
                                        foreach (XmlNode xnRow in xnSectionName.SelectNodes("rows/row"))
                                        {
                                            //Grab each Cell with a control - Ignore iframes for now
                                            foreach (
                                                XmlNode xnCell in xnRow.SelectNodes("cell[control]"))
                                            {
                                                // Both are reset for each form cell.
                                                String stAttributePhysicalName = "";
                                                String stAppDefaultValue = "";


                                                // Only the bound attribute name is used to find the
                                                // picklist.
                                                if (xnCell.SelectSingleNode("control/@datafieldname") != null)
                                                {
                                                    stAttributePhysicalName =
                                                        xnCell.SelectSingleNode(
                                                            "control/@datafieldname").InnerText;
                                                    //getting ColumnName
                                                }
                                                //Get the default full label on the form

                                                if (
                                                    xnCell.SelectSingleNode("labels/label/@description") !=
                                                    null)
                                                {
                                                    // Get the default full name
                                                    //This can also be obtained from the entity picklist definition
                                                    var stFindLabel =
                                                        xnCell.SelectSingleNode(
                                                            "labels/label/@description").InnerText;

                                                }


                                                // find the attribute and see if it is a picklist
                                                XmlNodeList xlAttributeList;

                                                // Selects attributes whose PhysicalName matches the
                                                // control's, ignoring case, and that have an options
                                                // child.
                                                xlAttributeList =
                                                    xnEntity.SelectNodes(
                                                        "EntityInfo/entity/attributes/attribute[translate(@PhysicalName, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz') = '" + stAttributePhysicalName.ToLower() + "'][options]");


                                                //loop through the attributes
                                                foreach (
                                                    XmlNode xnAttribute in xlAttributeList)
                                                {

                                                    //Add the ones that are real picklist attributes
                                                    if (xnAttribute.SelectSingleNode("@PhysicalName") != null
                                                        &&
                                                        xnAttribute.SelectSingleNode("Type") != null
                                                        &&
                                                        xnAttribute.SelectSingleNode(
                                                            "@PhysicalName").InnerText.ToLower() ==
                                                            stAttributePhysicalName.ToLower()
                                                          &&
                                                        xnAttribute.SelectSingleNode("Type").InnerText.ToLower()
                                                            ==
                                                            "picklist")
                                                    {
                                                        //This is a Picklist
                                                        var strAttributeType =
                                                            xnAttribute.SelectSingleNode("Type").InnerText;

                                                        // Only attributes whose Type reads picklist in any
                                                        // letter case get here; others with options are
                                                        // skipped. A picklist placed on several forms or
                                                        // cells is drawn once for each placement.
                                                        string strAttributePhysicalName =
                                                            xnAttribute.SelectSingleNode("@PhysicalName").InnerText;

                                                        #region DefaultValue
                                                        // The application default decides which option label
                                                        // is bolded below.
                                                        if (xnAttribute.SelectSingleNode("@AppDefaultValue") != null)
                                                        {
                                                            stAppDefaultValue =
                                                                xnAttribute.SelectSingleNode("@AppDefaultValue").InnerText;
                                                        }
                                                        #endregion

                                                            //Start Row 1,Column 2 for display - hence (-1)
                                                            Excel.Range rBoxTop =
                                                                thisApp.ActiveCell;

                                                            // Sets up the corners of two blocks: the
                                                            // display-name row and the physical-name row each
                                                            // span the active column and the one to its left,
                                                            // and are merged once the options are written.
                                                            Excel.Range rMergeCell = rBoxTop.get_Offset(0, -1);
                                                            //Merge 2+-1 
                                                            Excel.Range rLeftBottom = thisApp.ActiveCell;
                                                            Excel.Range rMergeRight = rMergeCell.get_Offset(1, 0);
                                                            Excel.Range rRightBottom = rLeftBottom.get_Offset(1, 0);

                                                            // Display name in the chosen language; it must exist
                                                            // or the call throws.
                                                            thisApp.ActiveCell.Value2 = xnAttribute.SelectSingleNode("displaynames/displayname[@languagecode='" + strLanguageCode + "']/@description").InnerText;
                                                            //Set The Display Name

                                                            thisApp.ActiveCell.Font.Size = 12;
                                                            thisApp.ActiveCell.Font.Bold = true;
                                                            //absolute row 1 cell 2 = setup for cell 2+-1
                                                            thisApp.ActiveCell.Borders[Excel.XlBordersIndex.xlEdgeLeft
                                                            ].LineStyle = Excel.XlLineStyle.xlContinuous;
                                                            thisApp.ActiveCell.Borders[Excel.XlBordersIndex.xlEdgeLeft
                                                            ].Weight = Excel.XlBorderWeight.xlThin;

                                                            thisApp.ActiveCell.Borders[Excel.XlBordersIndex.xlEdgeTop
                                                            ].LineStyle = Excel.XlLineStyle.xlContinuous;
                                                            thisApp.ActiveCell.Borders[Excel.XlBordersIndex.xlEdgeTop
                                                            ].Weight = Excel.XlBorderWeight.xlThin;

                                                            thisApp.ActiveCell.Borders[Excel.XlBordersIndex.xlEdgeBottom
                                                            ].LineStyle = Excel.XlLineStyle.xlContinuous;
                                                            thisApp.ActiveCell.Borders[Excel.XlBordersIndex.xlEdgeBottom
                                                            ].Weight = Excel.XlBorderWeight.xlThin;

                                                            thisApp.ActiveCell.Borders[Excel.XlBordersIndex.xlEdgeRight
                                                            ].LineStyle = Excel.XlLineStyle.xlContinuous;
                                                            thisApp.ActiveCell.Borders[Excel.XlBordersIndex.xlEdgeRight
                                                            ].Weight = Excel.XlBorderWeight.xlThin;

                                                            // The same solid, tinted fill as the form headers
                                                            // marks the picklist title.
                                                            thisApp.ActiveCell.Interior.Pattern =
                                                                Excel.XlPattern.xlPatternSolid;
                                                            thisApp.ActiveCell.Interior.PatternColorIndex =
                                                                Excel.XlColorIndex.xlColorIndexAutomatic;
                                                            thisApp.ActiveCell.Interior.ThemeColor =
                                                                Excel.XlThemeColor.xlThemeColorLight1;
                                                            thisApp.ActiveCell.Interior.TintAndShade = 0.599993896298105;
                                                            thisApp.ActiveCell.Interior.PatternTintAndShade = 0;


                                                            // The second title row holds the physical name in
                                                            // parentheses, e.g. (customertypecode).
                                                            thisApp.ActiveCell.get_Offset(1, 0).Activate();
                                                            thisApp.ActiveCell.Value2 = "(" +
                                                                                        strAttributePhysicalName +
                                                                                        ")";
                                                            // Set The Physical Name below The Display Name

                                                            thisApp.ActiveCell.Font.Size = 10;

                                                            thisApp.ActiveCell.Borders[Excel.XlBordersIndex.xlEdgeLeft
                                                            ].LineStyle = Excel.XlLineStyle.xlContinuous;
                                                            thisApp.ActiveCell.Borders[Excel.XlBordersIndex.xlEdgeLeft
                                                            ].Weight = Excel.XlBorderWeight.xlThin;

                                                            thisApp.ActiveCell.Borders[Excel.XlBordersIndex.xlEdgeTop
                                                            ].LineStyle = Excel.XlLineStyle.xlContinuous;
                                                            thisApp.ActiveCell.Borders[Excel.XlBordersIndex.xlEdgeTop
                                                            ].Weight = Excel.XlBorderWeight.xlThin;

                                                            thisApp.ActiveCell.Borders[Excel.XlBordersIndex.xlEdgeBottom
                                                            ].LineStyle = Excel.XlLineStyle.xlContinuous;
                                                            thisApp.ActiveCell.Borders[Excel.XlBordersIndex.xlEdgeBottom
                                                            ].Weight = Excel.XlBorderWeight.xlThin;

                                                            thisApp.ActiveCell.Borders[Excel.XlBordersIndex.xlEdgeRight
                                                            ].LineStyle = Excel.XlLineStyle.xlContinuous;
                                                            thisApp.ActiveCell.Borders[Excel.XlBordersIndex.xlEdgeRight
                                                            ].Weight = Excel.XlBorderWeight.xlThin;


                                                            // Moves to the first option row.
                                                            thisApp.ActiveCell.get_Offset(1, 0).Activate();

                                                            //Get each Value and LABEL for picklists

                                                            foreach (
                                                                XmlNode xnOption in
                                                                    xnAttribute.SelectNodes("options/option"))
                                                            {
                                                                // Each option fills one row: its value in the left
                                                                // column, its label in the active column.
                                                                string stOptionValue = "";

                                                                if (xnOption.SelectSingleNode("@value") !=
                                                                    null)
                                                                {
                                                                    //Option Value
                                                                    stOptionValue =
                                                                        xnOption.SelectSingleNode("@value")
                                                                            .InnerText;
                                                                }

                                                                //Insert Values
                                                                Excel.Range rValue =
                                                                    (Excel.Range)thisApp.Cells[
                                                                        thisApp.ActiveCell.Row,
                                                                        thisApp.ActiveCell.Column - 1];

                                                                // The value goes in the column left of the active
                                                                // cell, which is why the block started one column to
                                                                // the right. The label comes from the first label's
                                                                // description, not filtered by language, and throws
                                                                // if an option has none.
                                                                rValue.Value2 = stOptionValue;

                                                                //Insert Labels 
                                                                thisApp.ActiveCell.Value2 = xnOption.SelectSingleNode(
                                                                                        "labels/label/@description[1]")
                                                                                    .InnerText;

                                                                //Bold Picklist Default
                                                                if (stOptionValue == stAppDefaultValue)
                                                                {
                                                                    // Plain string comparison: with no AppDefaultValue
                                                                    // both sides can be empty, so an option without a
                                                                    // value attribute would be bolded.
                                                                    thisApp.ActiveCell.Font.Bold = true;
                                                                }

                                                                thisApp.ActiveCell.get_Offset(1, 0).Activate();
                                                            }

                                                            //absolute row x cell 2
                                                            Excel.Worksheet MyWorksheet2 =
                                                              (Excel.Worksheet)
                                                              thisApp.ActiveSheet;
                                                            // The range covers the value and label columns on
                                                            // the row after the last option; AutoFit on its
                                                            // entire columns sizes both to their widest entry.
                                                            Excel.Range rBoxLeftOptions = MyWorksheet2.get_Range(
                                                                thisApp.ActiveCell.get_Offset(0, -1), thisApp.ActiveCell);

                                                            rBoxLeftOptions.EntireColumn.AutoFit();


                                                            //Merge the display name and physical name across both columns
                                                            Excel.Range rMerge1 = thisApp.get_Range(rLeftBottom, rMergeCell); 
                                                            // Merge(true) merges each row of the range
                                                            // separately, so the display-name and physical-name
                                                            // rows each become one cell across the two columns.
                                                            rMerge1.Merge(true);

                                                            Excel.Range rMerge2 = thisApp.get_Range(rRightBottom, rMergeRight);
                                                            rMerge2.Merge(true);

                                                            // Jumps back to row 1, three columns right of the
                                                            // label column: after a block in A and B the next
                                                            // starts at E and uses D and E, leaving C empty
                                                            // between blocks.
                                                            rBoxTop = (Excel.Range)thisApp.Cells[1,
                                                                thisApp.ActiveCell.Column + 3];
                                                            rBoxTop.Activate();


                                                        
                                                    }
                                                }
                                            } //end foreach shared control/row/cell
                                        } //end foreach row
                                    } //end foreach section
                                } //end foreach tab
                            } //end foreach form
                        }
                        // As in DocForms, page setup runs for every listed entity, on whatever
                        // sheet is active.
                        FormatSheetLandscape(thisApp);
                    }

                }
            }
            catch (Exception ex)
            {
                // Restores updating before the message box; this method itself never turns it off.
                thisApp.ScreenUpdating = true;
                MessageBox.Show("An error occurred " + ex.Message);
            }
        }
        /// <summary>
        /// Process form scripts and control event scripts
        /// </summary>
        /// <param name="thisApp"></param>
        public void DocScripts(Microsoft.Office.Interop.Excel.Application thisApp)
        {
            // Without a loaded document nothing is done; unlike the other two methods, the try
            // sits inside this test.
            if (xdCustomizations != null)
            {
                try
                {

                    //Loop through all entities
                    foreach (string stEntityName in scEntities)
                    {
                        // The -Script suffix keeps names at 27 characters or fewer.
                        string strSheetName = stEntityName;
                        strSheetName = Left(strSheetName, 20) + "-Script";

                        // The sheet check comes before the entity lookup here; an entity missing
                        // from the export is skipped with continue and gets no sheet.
                        if (!SheetExists(thisApp, strSheetName))
                        {

                            XmlNode xnEntity =
                                xdCustomizations.SelectSingleNode(
                                    "ImportExportXml/Entities/Entity[Name='" + stEntityName + "']");

                            if (xnEntity == null)
                            {
                                continue;
                            }

                            CreateSheet(Globals.ThisAddIn.Application, strSheetName);

                            // Header row with six column captions; every event below fills the
                            // same six columns starting at the active cell.
                            var edrBoxTop = thisApp.ActiveCell;
                            edrBoxTop.Value2 = "Level";
                            edrBoxTop.get_Offset(0, 1).Value2 = "Label";
                            edrBoxTop.get_Offset(0, 2).Value2 = "Attribute";
                            edrBoxTop.get_Offset(0, 3).Value2 = "Event";
                            edrBoxTop.get_Offset(0, 4).Value2 = "Enabled";
                            edrBoxTop.get_Offset(0, 5).Value2 = "Script";

                            //Format First Row
                            edrBoxTop = thisApp.get_Range(thisApp.ActiveCell,
                                                          thisApp.ActiveCell.get_Offset(0, 5));

                            // The fill applies to the whole six-cell header range.
                            edrBoxTop.Interior.Pattern =
                                Excel.XlPattern.xlPatternSolid;
                            edrBoxTop.Interior.PatternColorIndex =
                                Excel.XlColorIndex.xlColorIndexAutomatic;
                            edrBoxTop.Interior.ThemeColor =
                                Excel.XlThemeColor.xlThemeColorLight1;
                            edrBoxTop.Interior.TintAndShade =
                                0.599993896298105;
                            edrBoxTop.Interior.PatternTintAndShade = 0;
                            edrBoxTop.Font.Bold = true;

                            // The first event row goes under the header.
                            thisApp.ActiveCell.get_Offset(1, 0).Activate();

                            #region LoopSection
                            // Iterates entity elements under forms that have a form with a type
                            // attribute; the event query below then collects events of every form
                            // in them, of any type.
                            foreach (XmlNode xnFormName in
                                        xnEntity.SelectNodes(
                                            "FormXml/forms/entity[form/@type]"))
                            {
                                string strFormType =
                                    xnFormName.SelectSingleNode("form/@type").InnerText;

                                foreach (XmlNode xnEvent in
                                    xnFormName.SelectNodes(
                                        "form/events/event"))
                                {
                                    // Form-level events have no label or attribute, so those
                                    // columns get a dash.
                                    string strLevel = "Form";
                                    string strLabel = "-";
                                    string strAttribute = "-";
                                    // name, active and script must all be present on a form event;
                                    // a missing one throws and ends every remaining entity.
                                    string strEventName = xnEvent.SelectSingleNode("@name").InnerText;
                                    string strEventActive = xnEvent.SelectSingleNode("@active").InnerText;
                                    string strEventScript = xnEvent.SelectSingleNode("script").InnerText;

                                    edrBoxTop = thisApp.ActiveCell;
                                    edrBoxTop.Value2 = strLevel;

                                    edrBoxTop.get_Offset(0, 1).Value2 = strLabel;

                                    edrBoxTop.get_Offset(0, 2).Value2 = strAttribute;

                                    edrBoxTop.get_Offset(0, 3).Value2 = strEventName;

                                    edrBoxTop.get_Offset(0, 4).Value2 = strEventActive;

                                    // InnerText has already undone one level of XML escaping, so
                                    // any &#38; left in the text was escaped twice in the file and
                                    // is turned into & here. Tabs become three spaces.
                                    Regex myRegexTab = new Regex("\t");
                                    Regex tmpHTMLData = new Regex("&#38;");
                                    // Splits the script into lines; each line goes in the Script
                                    // column on its own row, starting on the event's own row.
                                    StringReader strReader =
                                        new StringReader(strEventScript);
                                    while (true)
                                    {
                                        string strEventScriptLine =
                                            strReader.ReadLine();
                                        if (strEventScriptLine != null)
                                        {
                                            //replace tabs with 3 spaces
                                            strEventScriptLine = myRegexTab.Replace(strEventScriptLine, "   ");

                                            //replace HTML encoded characters like &
                                            strEventScriptLine = tmpHTMLData.Replace(strEventScriptLine, "&");

                                            // Script lines go in column F; the active cell stays
                                            // in column A so the offsets stay fixed.
                                            thisApp.ActiveCell.get_Offset(0, 5).Value2 = strEventScriptLine;
                                            thisApp.ActiveCell.get_Offset(1, 0).Activate();
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    // Moves one more row down to leave a blank row after the
                                    // script. For an event on row 2 with a 3-line script, lines
                                    // fill rows 2 to 4, this step leaves the active cell on row 6,
                                    // and the border below goes under row 5; an empty script puts
                                    // the border under row 2.
                                    thisApp.ActiveCell.get_Offset(1, 0).Activate();


                                    //add a border
                                    edrBoxTop = thisApp.get_Range(thisApp.ActiveCell.get_Offset(-1, 0),
                                                                  thisApp.ActiveCell.get_Offset(-1, 5));
                                    // Thick rule for form events, medium for field events, so the
                                    // two kinds can be told apart.
                                    edrBoxTop.Borders[Excel.XlBordersIndex.xlEdgeBottom].LineStyle =
                                        Excel.XlLineStyle.xlContinuous;
                                    edrBoxTop.Borders[Excel.XlBordersIndex.xlEdgeBottom].Weight =
                                        Excel.XlBorderWeight.xlThick;
                                }


                                // Field events are reached through the cells of every tab, section
                                // and row; ../.. from an event leads back to its cell.
                                foreach (XmlNode xnFieldEvent in
                                    xnFormName.SelectNodes(
                                        "form/tabs/tab/sections/section/rows/row/cell/events/event"))
                                {
                                    string strLevel2 = "Field";
                                    string strLabel2 = "";
                                    string strAttribute2 = "";
                                    string strEnabled2 = "";
                                    // The Event column is always written as onchange; the event
                                    // element's own name attribute is not read.
                                    string strEventWhen2 = "onchange";
                                    string strScript2 = "";

                                    //grab label
                                    if (xnFieldEvent.SelectSingleNode("../../labels/label/@description") != null)
                                    {
                                        // The check accepts any label, but the text comes from the
                                        // first label, whatever its language.
                                        strLabel2 =
                                            xnFieldEvent.SelectSingleNode(
                                                "../../labels/label[1]/@description").InnerText;
                                    }

                                    //grab physical name of attribute that is attached to event
                                    if (xnFieldEvent.SelectSingleNode(
                                                "../../control/@datafieldname") != null)
                                    {
                                        // Cells without a bound control leave the Attribute column
                                        // empty rather than a dash.
                                        strAttribute2 =
                                            xnFieldEvent.SelectSingleNode(
                                                "../../control/@datafieldname").InnerText;
                                    }

                                    //grab event Enabled boolean
                                    if (xnFieldEvent.SelectSingleNode("@active") != null)
                                    {
                                        // Unlike form events, a missing active attribute or script
                                        // leaves the column empty instead of throwing.
                                        strEnabled2 = xnFieldEvent.SelectSingleNode("@active").InnerText;
                                    }

                                    ////grab SCRIPT
                                    if (xnFieldEvent.SelectSingleNode("script") != null)
                                    {
                                        strScript2 = xnFieldEvent.SelectSingleNode("script").InnerText;
                                    }

                                    // Writes the event's row at the current active cell; the
                                    // script lines then continue downward from it.
                                    edrBoxTop = thisApp.ActiveCell;
                                    edrBoxTop.Value2 = strLevel2;
                                    edrBoxTop.get_Offset(0, 1).Value2 = strLabel2;

                                    edrBoxTop.get_Offset(0, 2).Value2 = strAttribute2;

                                    edrBoxTop.get_Offset(0, 3).Value2 = strEventWhen2;

                                    edrBoxTop.get_Offset(0, 4).Value2 = strEnabled2;

                                    // Same line splitting and clean-up as for form events.
                                    Regex myRegexTab2 = new Regex("\t");
                                    Regex tmpHTMLData = new Regex("&#38;");
                                    StringReader strReader3 =
                                        new StringReader(strScript2);
                                    while (true)
                                    {
                                        string strEventScriptLine2 =
                                            strReader3.ReadLine();
                                        if (strEventScriptLine2 != null)
                                        {
                                            //replace tabs with 3 spaces
                                            strEventScriptLine2 = myRegexTab2.Replace(strEventScriptLine2, "   ");
                                            //replace HTML encoded characters like &
                                            strEventScriptLine2 = tmpHTMLData.Replace(strEventScriptLine2, "&");

                                            thisApp.ActiveCell.get_Offset(0, 5).Value2 = strEventScriptLine2;
                                            thisApp.ActiveCell.get_Offset(1, 0).Activate();
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    thisApp.ActiveCell.get_Offset(1, 0).Activate();

                                    //add a border
                                    edrBoxTop = thisApp.get_Range(thisApp.ActiveCell.get_Offset(-1, 0),
                                                                  thisApp.ActiveCell.get_Offset(-1, 5));
                                    edrBoxTop.Borders[Excel.XlBordersIndex.xlEdgeBottom].LineStyle =
                                        Excel.XlLineStyle.xlContinuous;
                                    edrBoxTop.Borders[Excel.XlBordersIndex.xlEdgeBottom].Weight =
                                        Excel.XlBorderWeight.xlMedium;
                                }

                            }

                            #endregion

                            #region FooterAndLayout
                            // Autofits columns A to F, one for each written column, after all
                            // events are placed.
                            Microsoft.Office.Interop.Excel.Worksheet MyWorksheet2 =
                                (Microsoft.Office.Interop.Excel.Worksheet)
                                thisApp.ActiveSheet;

                            edrBoxTop = MyWorksheet2.get_Range("A1", "A1");
                            edrBoxTop.EntireColumn.AutoFit();

                            edrBoxTop = MyWorksheet2.get_Range("B1", "B1");
                            edrBoxTop.EntireColumn.AutoFit();

                            edrBoxTop = MyWorksheet2.get_Range("C1", "C1");
                            edrBoxTop.EntireColumn.AutoFit();

                            edrBoxTop = MyWorksheet2.get_Range("D1", "D1");
                            edrBoxTop.EntireColumn.AutoFit();

                            edrBoxTop = MyWorksheet2.get_Range("E1", "E1");
                            edrBoxTop.EntireColumn.AutoFit();

                            edrBoxTop = MyWorksheet2.get_Range("F1", "F1");
                            edrBoxTop.EntireColumn.AutoFit();

                            // Page setup runs only for sheets written here, unlike the other two
                            // methods.
                            FormatSheetLandscape(thisApp);

                            #endregion

                        }

                    }
                }
                catch (Exception ex)
                {
                    // Restores updating before showing the error; the remaining entities are not
                    // processed.
                    thisApp.ScreenUpdating = true;
                    MessageBox.Show("An error occurred " + ex.Message);
                }
            }
        }

        #region HelperFunctions

        /// <summary>
        /// Sets landscape printing, one page wide, on the active sheet and activates it.
        /// </summary>
        void FormatSheetLandscape(Microsoft.Office.Interop.Excel.Application thisApp)
        {
            try
            {
                //Format the cells on the spreadsheet
                Excel.Worksheet MyWorksheet =
                    (Excel.Worksheet)
                    thisApp.ActiveSheet;

                //Make LANDSCAPE
                try
                {
                    // Zoom must be false for the FitToPages settings to take effect;
                    // FitToPagesTall false lets the height run to as many pages as needed while
                    // the width is held to one page.
                    MyWorksheet.PageSetup.Orientation =
                        Excel.XlPageOrientation.xlLandscape;

                    MyWorksheet.PageSetup.Zoom = false;
                    MyWorksheet.PageSetup.FitToPagesTall = false;
                    MyWorksheet.PageSetup.FitToPagesWide = 1;
                }
                catch (Exception)
                {
                    
                }

                // Reached even when page setup failed, because the inner catch swallows its
                // errors.
                MyWorksheet.Activate();
            }
            catch (Exception ex)
            {

                MessageBox.Show("An error occurred in CreateSheet() FormatSheetLandscape " + ex.Message);
                thisApp.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// Has no try-catch, so errors go to the caller's handler.
        /// </summary>
        void FormatColumnWidth(Microsoft.Office.Interop.Excel.Application thisApp)
        {
            //Format the cells on the spreadsheet
            Excel.Worksheet MyWorksheet =
                (Excel.Worksheet)
                thisApp.ActiveSheet;

            // A1:XFD1048576 spans every column of a current-format sheet, so AutoFit sizes all of
            // them to their contents.
            Excel.Range edrBoxTop = MyWorksheet.get_Range("A1", "XFD1048576");
            edrBoxTop.EntireColumn.AutoFit();

            // Selects A1 so the finished sheet opens at its top.
            edrBoxTop = MyWorksheet.get_Range("A1", "A1");

            edrBoxTop.Activate();

        }

        /// <summary>
        /// Looks through the worksheets of the active workbook for an exact, case-sensitive name
        /// match; on an error it shows a message and returns false.
        /// </summary>
        bool SheetExists(Microsoft.Office.Interop.Excel.Application thisApp, string strName)
        {
            bool blSheetExists = false;
            try
            {
                foreach (Excel.Worksheet wsWorkSheet in thisApp.Worksheets)
                {
                    if (wsWorkSheet.Name == strName)
                    {
                        blSheetExists = true;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred in CreateSheet() SheetExists" + ex.Message);
                thisApp.ScreenUpdating = true;
            }
            return blSheetExists;
        }

        /// <summary>
        /// Activates the sheet with this name if it exists, otherwise adds one after the last sheet
        /// of the active workbook, names it and activates it; callers then write to the active
        /// sheet.
        /// </summary>
        void CreateSheet(Excel.Application thisApp, string strName)
        {
            //Format the sheet on the workbook
            try
            {

                //Check if there is already a worksheet named this, and if so activate it
                Excel.Worksheet wsSheetExists = null;
                // Compared exactly as in SheetExists; a match is activated so writes go to it, and
                // the loop stops at the first one.
                foreach (Excel.Worksheet wsWorkSheet in thisApp.Worksheets)
                {
                    if (wsWorkSheet.Name == strName)
                    {
                        wsSheetExists = wsWorkSheet;
                        wsWorkSheet.Activate();
                        break;
                    }
                }

                if (wsSheetExists == null)
                {
                    // Worksheets.Add takes Before, After, Count and Type; passing the last sheet
                    // as After places the new sheet at the end.
                    Excel.Worksheet newsheet =
                        (Excel.Worksheet)
                        thisApp.ActiveWorkbook.Worksheets.Add(missing,
                                                              thisApp.Worksheets[
                                                                  thisApp.Worksheets.
                                                                      Count],
                                                              missing,
                                                              missing);
                    // Excel refuses invalid or duplicate names, including ones differing only in
                    // letter case, and the exception is reported by the catch below.
                    newsheet.Name =
                        strName;

                    newsheet.Activate();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred in CreateSheet() " + ex.Message);
                thisApp.ScreenUpdating = true;
            }

        }

        /// <summary>
        /// Writes the five italic 10-point column captions used by each field row and moves to the
        /// row below.
        /// </summary>
        void WriteFormRowHeader(Microsoft.Office.Interop.Excel.Application thisApp)
        {
            try
            {
                Excel.Range edrBoxTop = thisApp.ActiveCell;
                edrBoxTop.Value2 = "Field";
                edrBoxTop.Font.Italic = true;
                edrBoxTop.Font.Size = 10;
                // Borders on the captions line up with the field-row grid drawn in DocForms.
                edrBoxTop.Borders[Excel.XlBordersIndex.xlEdgeLeft].LineStyle =
                    Excel.XlLineStyle.xlContinuous;
                edrBoxTop.Borders[Excel.XlBordersIndex.xlEdgeLeft].Weight =
                    Excel.XlBorderWeight.xlThin;
                edrBoxTop.Borders[Excel.XlBordersIndex.xlEdgeRight].LineStyle =
                    Excel.XlLineStyle.xlContinuous;
                edrBoxTop.Borders[Excel.XlBordersIndex.xlEdgeRight].Weight =
                    Excel.XlBorderWeight.xlThin;

                edrBoxTop.get_Offset(0, 1).Value2 = "Label on form";
                edrBoxTop.get_Offset(0, 1).Font.Italic = true;
                edrBoxTop.get_Offset(0, 1).Font.Size = 10;
                edrBoxTop.get_Offset(0, 1).Borders[Excel.XlBordersIndex.xlEdgeRight].LineStyle =
                    Excel.XlLineStyle.xlContinuous;
                edrBoxTop.get_Offset(0, 1).Borders[Excel.XlBordersIndex.xlEdgeRight].Weight =
                    Excel.XlBorderWeight.xlThin;

                edrBoxTop.get_Offset(0, 2).Value2 = "Label on Adv. Find";
                edrBoxTop.get_Offset(0, 2).Font.Italic = true;
                edrBoxTop.get_Offset(0, 2).Font.Size = 10;
                edrBoxTop.get_Offset(0, 2).Borders[Excel.XlBordersIndex.xlEdgeRight].LineStyle =
                    Excel.XlLineStyle.xlContinuous;
                edrBoxTop.get_Offset(0, 2).Borders[Excel.XlBordersIndex.xlEdgeRight].Weight =
                    Excel.XlBorderWeight.xlThin;

                edrBoxTop.get_Offset(0, 3).Value2 = "Description";
                edrBoxTop.get_Offset(0, 3).Font.Italic = true;
                edrBoxTop.get_Offset(0, 3).Font.Size = 10;
                edrBoxTop.get_Offset(0, 3).Borders[Excel.XlBordersIndex.xlEdgeRight].LineStyle =
                    Excel.XlLineStyle.xlContinuous;
                edrBoxTop.get_Offset(0, 3).Borders[Excel.XlBordersIndex.xlEdgeRight].Weight =
                    Excel.XlBorderWeight.xlThin;

                edrBoxTop.get_Offset(0, 4).Value2 = "Type";
                edrBoxTop.get_Offset(0, 4).Font.Italic = true;
                edrBoxTop.get_Offset(0, 4).Font.Size = 10;
                edrBoxTop.get_Offset(0, 4).Borders[Excel.XlBordersIndex.xlEdgeRight].LineStyle =
                    Excel.XlLineStyle.xlContinuous;
                edrBoxTop.get_Offset(0, 4).Borders[Excel.XlBordersIndex.xlEdgeRight].Weight =
                    Excel.XlBorderWeight.xlThin;

                //Next line
                edrBoxTop.get_Offset(1, 0).Activate();
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred in WriteFormRowHeader() " + ex.Message);
                thisApp.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// Writes a 14-point bold, shaded title merged across five columns, e.g. Entity:
        /// new_project "Project" (10001), then moves down a row.
        /// </summary>
        void WriteFormFormHeader(Microsoft.Office.Interop.Excel.Application thisApp, string strEntityLocalizedName, string strEntityName, string strObjectTypeCode)
        {
            try
            {
                Excel.Range edrBoxTop = thisApp.ActiveCell;
                edrBoxTop.Value2 = "Entity: " + strEntityName + " \"" +
                                    strEntityLocalizedName + "\" (" + strObjectTypeCode + ")";
                edrBoxTop.Font.Size = 14;

                Excel.Range edrBoxLabels = thisApp.get_Range(thisApp.ActiveCell,
                                                            thisApp.ActiveCell.
                                                                get_Offset(0, 4));

                // Merge keeps only the top-left value, so the title has to sit in the first cell,
                // which it does.
                edrBoxLabels.Merge(missing);

                edrBoxTop.Font.Bold = true;
                edrBoxTop.Interior.Pattern =
                    Excel.XlPattern.xlPatternSolid;
                edrBoxTop.Interior.PatternColorIndex =
                    Excel.XlColorIndex.xlColorIndexAutomatic;
                edrBoxTop.Interior.ThemeColor =
                    Excel.XlThemeColor.xlThemeColorLight1;
                edrBoxTop.Interior.TintAndShade =
                    0.599993896298105;
                edrBoxTop.Interior.PatternTintAndShade = 0;

                // Borders go on the whole five-cell range so the box outlines the merged title.
                edrBoxLabels.Borders[Excel.XlBordersIndex.xlEdgeRight].LineStyle = Excel.XlLineStyle.xlContinuous;

                edrBoxLabels.Borders[Excel.XlBordersIndex.xlEdgeBottom].LineStyle = Excel.XlLineStyle.xlContinuous;

                edrBoxLabels.Borders[Excel.XlBordersIndex.xlEdgeLeft].LineStyle = Excel.XlLineStyle.xlContinuous;

                edrBoxLabels.Borders[Excel.XlBordersIndex.xlEdgeTop].LineStyle = Excel.XlLineStyle.xlContinuous;

                //Next line
                edrBoxTop.get_Offset(1, 0).Activate();
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred in WriteFormFormHeader() " + ex.Message);
                thisApp.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// Writes the section title merged across five columns and boxed, then moves down a row.
        /// </summary>
        void WriteFormSectionHeader(Microsoft.Office.Interop.Excel.Application thisApp, string strSectionName, string strSectionShowLabel)
        {
            try
            {
                Excel.Range edrBoxTop = thisApp.ActiveCell;
                edrBoxTop.Value2 = "Section: " + strSectionName;

                // Only the exact text false marks the section: a section named General becomes
                // Section: General (hidden).
                if (strSectionShowLabel == "false")
                {
                    edrBoxTop.Value2 = edrBoxTop.Value2 + " (hidden)";
                }

                //Add a box that highlights the section
                Excel.Range edrBoxSection = thisApp.get_Range(thisApp.ActiveCell,
                                                             thisApp.ActiveCell.
                                                                 get_Offset(0, 4));

                //Merge the rightside labels into cell 1
                edrBoxSection.Merge(missing);

                edrBoxSection.Borders[Excel.XlBordersIndex.xlEdgeRight].LineStyle =
                    Excel.XlLineStyle.xlContinuous;

                edrBoxSection.Borders[Excel.XlBordersIndex.xlEdgeBottom].LineStyle =
                    Excel.XlLineStyle.xlContinuous;

                edrBoxSection.Borders[Excel.XlBordersIndex.xlEdgeLeft].LineStyle =
                    Excel.XlLineStyle.xlContinuous;

                edrBoxSection.Borders[Excel.XlBordersIndex.xlEdgeTop].LineStyle =
                    Excel.XlLineStyle.xlContinuous;

                //Next line
                edrBoxTop.get_Offset(1, 0).Activate();
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred in WriteFormSectionHeader() " + ex.Message);
                thisApp.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// Same layout as the section header, but bold and without a hidden marker.
        /// </summary>
        void WriteFormTabHeader(Microsoft.Office.Interop.Excel.Application thisApp, string strTabName)
        {
            try
            {
                Excel.Range edrBoxTop = thisApp.ActiveCell;
                edrBoxTop.Value2 = "Tab: " + strTabName;

                edrBoxTop.Font.Bold = true;
                //Add a box that highlights the tab
                Excel.Range edrBoxLabels = thisApp.get_Range(thisApp.ActiveCell,
                                                             thisApp.ActiveCell.
                                                                 get_Offset(0, 4));

                //Merge the rightside labels into cell 1
                edrBoxLabels.Merge(missing);

                edrBoxLabels.Borders[Excel.XlBordersIndex.xlEdgeRight].LineStyle =
                    Excel.XlLineStyle.xlContinuous;

                edrBoxLabels.Borders[Excel.XlBordersIndex.xlEdgeBottom].LineStyle =
                    Excel.XlLineStyle.xlContinuous;

                edrBoxLabels.Borders[Excel.XlBordersIndex.xlEdgeLeft].LineStyle =
                    Excel.XlLineStyle.xlContinuous;

                edrBoxLabels.Borders[Excel.XlBordersIndex.xlEdgeTop].LineStyle =
                    Excel.XlLineStyle.xlContinuous;

                //Next line
                edrBoxTop.get_Offset(1, 0).Activate();
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred in WriteFormTabHeader() " + ex.Message);
                thisApp.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// Writes a blank, shaded band matching the form header to close each form, then moves down
        /// a row.
        /// </summary>
        void WriteFormFormFooter(Microsoft.Office.Interop.Excel.Application thisApp)
        {
            try
            {
                Excel.Range edrBoxTop = thisApp.ActiveCell;
                edrBoxTop.Value2 = " ";
                edrBoxTop.Font.Size = 14;

                Excel.Range edrBoxLabels = thisApp.get_Range(thisApp.ActiveCell,
                                                            thisApp.ActiveCell.
                                                                get_Offset(0, 4));

                edrBoxLabels.Merge(missing);

                edrBoxTop.Font.Bold = true;
                edrBoxTop.Interior.Pattern =
                    Excel.XlPattern.xlPatternSolid;
                edrBoxTop.Interior.PatternColorIndex =
                    Excel.XlColorIndex.xlColorIndexAutomatic;
                edrBoxTop.Interior.ThemeColor =
                    Excel.XlThemeColor.xlThemeColorLight1;
                edrBoxTop.Interior.TintAndShade =
                    0.599993896298105;
                edrBoxTop.Interior.PatternTintAndShade = 0;

                edrBoxLabels.Borders[Excel.XlBordersIndex.xlEdgeRight].LineStyle = Excel.XlLineStyle.xlContinuous;

                edrBoxLabels.Borders[Excel.XlBordersIndex.xlEdgeBottom].LineStyle = Excel.XlLineStyle.xlContinuous;

                edrBoxLabels.Borders[Excel.XlBordersIndex.xlEdgeLeft].LineStyle = Excel.XlLineStyle.xlContinuous;

                edrBoxLabels.Borders[Excel.XlBordersIndex.xlEdgeTop].LineStyle = Excel.XlLineStyle.xlContinuous;

                //Next line
                edrBoxTop.get_Offset(1, 0).Activate();
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred in WriteFormFormFooter() " + ex.Message);
                thisApp.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// Returns at most the first length characters: Left(new_customerfeedbackrecord, 20) gives
        /// new_customerfeedback, Left(contact, 20) returns contact unchanged, and a length of 0
        /// gives an empty string. A negative length throws.
        /// </summary>
        public static string Left(string text, int length)
        {
            // Check for valid param.
            if (length < 0)
            {
                throw new
                    ArgumentOutOfRangeException("length", length,
                                                "length must be > 0");
            }
            // Check for zero text.
            if (length == 0 || text.Length == 0)
            {
                // Length 0 returns before text is touched, so even a null text gives an empty
                // string here; otherwise a null text throws on text.Length.
                return "";
            }
            // Check if too long.
            if (text.Length <= length)
            {
                return text;
            }
            else
            {
                // Get chars.
                return text.Substring(0, length);
            }
        }
        #endregion
    }
}
